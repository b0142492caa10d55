/*
 * The outcome of a call to the backend as the app passes it on to its screens: a code and an
 * optional text to show. The code is either one of the names below (the backend's message types
 * and result names, each constant equal to its own name so a server text can be compared with it)
 * or "Fel" when the app itself could not get an answer.
 */
using Newtonsoft.Json;

namespace DorneNor.Shared
{
    /// <summary>
    /// Screens compare incoming strings with these constants by string equality. For example,
    /// LongTimeAddNewViewModel.SendTicketRequest matches response.messageType against the
    /// RESERVE_FAILED and business-customer constants.
    /// </summary>
    public class InternalResultCode
    {
        /// <summary>
        /// General outcomes, message-type names, and session and charging states.
        /// </summary>
        public const string SUCCESS = "SUCCESS";
        public const string UNKNOWN_ERROR = "UNKNOWN_ERROR";
        public const string INTERNAL_SERVER_ERROR = "INTERNAL_SERVER_ERROR";
        public const string APP_INFO_RESPONSE = "APP_INFO_RESPONSE";
        public const string COMPANY_ACCOUNTS_RESPONSE = "COMPANY_ACCOUNTS_RESPONSE";
        public const string SUBSCRIPTION_CREATE_RESPONSE = "SUBSCRIPTION_CREATE_RESPONSE";
        public const string SESSION_CANCELLED = "SESSION_CANCELLED";
        public const string SESSION_ALREADY_EXISTS = "SESSION_ALREADY_EXISTS";
        public const string VALID_TICKET_ALREADY_EXISTS = "VALID_TICKET_ALREADY_EXISTS";
        public const string PENDING_CHARGE_START = "PENDING_CHARGE_START";
        public const string PENDING_CHARGE_STOP = "PENDING_CHARGE_STOP";

        /// <summary>
        /// Registration outcomes. LongTimeAddNewViewModel checks the bad-checksum case as a literal
        /// status string and raises an exception that carries the response message.
        /// </summary>
        public const string REGISTRATION_REQUIRED = "REGISTRATION_REQUIRED";
        public const string REGISTRATION_COMPLETE_APP = "REGISTRATION_COMPLETE_APP";
        public const string REGISTRATION_COMPLETE_UNKNOWN_USER = "REGISTRATION_COMPLETE_UNKNOWN_USER";
        public const string INVALID_REGISTRATION_BAD_SSN_CHECKSUM = "INVALID_REGISTRATION_BAD_SSN_CHECKSUM";
        public const string INCORRECT_PERSONAL_IDENTITY_NUMBER = "INCORRECT_PERSONAL_IDENTITY_NUMBER";

        /// <summary>
        /// Reservation failures. In LongTimeAddNewViewModel, PERSONAL_IDENTITY_NUMBER_REQUIRED and
        /// CARD_DENIED ask for a payment method when the user has none and throw infoText
        /// otherwise, while plain RESERVE_FAILED always throws infoText.
        /// </summary>
        public const string RESERVE_FAILED = "RESERVE_FAILED";
        public const string RESERVE_FAILED_CARD_DENIED = "RESERVE_FAILED_CARD_DENIED";
        public const string RESERVE_FAILED_CARD_EXPIRED = "RESERVE_FAILED_CARD_EXPIRED";
        public const string RESERVE_FAILED_INSUFFICIENT_FUNDS = "RESERVE_FAILED_INSUFFICIENT_FUNDS";
        public const string RESERVE_FAILED_LIMIT_REACHED = "RESERVE_FAILED_LIMIT_REACHED";
        public const string RESERVE_FAILED_MUST_USE_CARD = "RESERVE_FAILED_MUST_USE_CARD";
        public const string RESERVE_FAILED_PERSONAL_IDENTITY_NUMBER_REQUIRED = "RESERVE_FAILED_PERSONAL_IDENTITY_NUMBER_REQUIRED";
        public const string RESERVE_FAILED_REGISTRATION_REQUIRED = "RESERVE_FAILED_REGISTRATION_REQUIRED";
        public const string RESERVE_FAILED_RESERVED_RESPONSE = "RESERVE_FAILED_RESERVED_RESPONSE";
        public const string RESERVE_FAILED_TOO_LARGE_AMOUNT = "RESERVE_FAILED_TOO_LARGE_AMOUNT";
        public const string RESERVE_FAILED_UNDERAGE = "RESERVE_FAILED_UNDERAGE";

        /// <summary>
        /// Permit and business-customer failures. SendTicketRequest turns the last four into
        /// localized error texts instead of using the server's infoText.
        /// </summary>
        public const string PERMIT_AGE_LIMIT_ERROR = "PERMIT_AGE_LIMIT_ERROR";
        public const string VALID_PERMIT_ALREADY_EXIST = "VALID_PERMIT_ALREADY_EXIST";
        public const string REGISTRATION_NUMBER_NOT_ALLOWED_FOR_BUSINESS_CUSTOMER = "REGISTRATION_NUMBER_NOT_ALLOWED_FOR_BUSINESS_CUSTOMER";
        public const string VALID_UTILITY_PERMIT_MISSING = "VALID_UTILITY_PERMIT_MISSING";
        public const string NO_UTILITY_PERMITS_AVAILABLE_FOR_USE = "NO_UTILITY_PERMITS_AVAILABLE_FOR_USE";
        public const string CUSTOMER_NOT_MEMBER_OF_BUSINESS_CUSTOMER = "CUSTOMER_NOT_MEMBER_OF_BUSINESS_CUSTOMER";

        /// <summary>
        /// Lower-case names so the property names match the JSON field names Newtonsoft reads and
        /// writes.
        /// </summary>
        public string resultCode { get; set; }
        public string infoText { get; set; }

        /// <summary>
        /// For outcomes with nothing to show; infoText stays null.
        /// </summary>
        public InternalResultCode(string resultCode) : this(resultCode, null)
        {
        }

        /// <summary>
        /// With two public constructors and no parameterless one, this attribute tells Newtonsoft
        /// which constructor to use. It fills the parameters from the JSON properties of the same
        /// names.
        /// </summary>
        [JsonConstructor]
        public InternalResultCode(string resultCode, string infoText)
        {
            this.resultCode = resultCode;
            this.infoText = infoText;
        }
    }
}
