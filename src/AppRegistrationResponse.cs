namespace DorneNor.Shared
{
    /// <summary>
    /// The answer to a purchase by a user the backend had to register first. status is one of the
    /// REGISTRATION_* names of InternalResultCode; with REGISTRATION_COMPLETE_APP the new login
    /// comes along.
    /// </summary>
    public class AppRegistrationResponse : AppResponse
    {
        public string status { get; set; }
        public string message { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
    }
}
