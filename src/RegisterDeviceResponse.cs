/*
 * Device registration results: one carries success plus a code, the other success alone.
 */
namespace DorneNor.Shared
{
    public class RegisterDeviceResponse
    {
        public bool success { get; set; }
        public string code { get; set; }
    }

    public class RegisterDeviceResult
    {
        public bool success { get; set; }
    }
}
