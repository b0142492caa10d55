/*
 * Tariff as a code paired with a display description.
 */
namespace DorneNor.Shared
{
    public class AppTariff
    {
        public string code { get; set; }
        public string description { get; set; }
    }

}
