/*
 * Holds only a success flag, named in lowercase as declared.
 */
namespace DorneNor.Shared
{
    public class PersonalNumberResponse
    {
        public bool success { get; set; }
    }
}
