/*
 * Declares value sets used across the shared namespace: session result codes, purchase types,
 * session, permit and general statuses, and customer-update and user-id responses. ResultCode and
 * PurchaseTypeEnum set their numbers explicitly, while the others are numbered from zero in
 * declaration order.
 */
namespace DorneNor.Shared
{
    public enum ResultCode
    {
        SESSION_CANCELLED_BY_END_CUSTOMER = 0,
        ONGOING_SESSION = 1,
        NO_ONGOING_SESSION = 2,
        MORE_THAN_ONE_ONGOING_SESSION = 3,
        ERROR = 4
    }

    public enum PurchaseTypeEnum
    {
        UNKNOWN = 0,
        CHARGING = 1,
        PARKING = 2
    }

    /// <summary>
    /// Members are numbered implicitly, so ONGOING is 0 and CANCELLED_BY_END_CUSTOMER is 5;
    /// inserting a member shifts every later value.
    /// </summary>
    public enum SessionStatus
    {
        ONGOING,
        FINISHED,
        PENDING_START,
        PENDING_STOP,
        CANCELLED_START_CHARGE_TIMEOUT,
        CANCELLED_BY_END_CUSTOMER
    }

    public enum UpdateCustomerDetailsStatus
    {
        MSISDN_ALREADY_EXIST, GENERIC_ERROR
    }

    /// <summary>
    /// Response status for user id api call
    /// </summary>
    public enum UserIdResponseStatus
    {
        OK,
        LOG_OUT
    }

    public enum PermitStatus
    {
        /// <summary>
        /// UNKNOWN is 0, so an unassigned PermitStatus reads as UNKNOWN.
        /// </summary>
        UNKNOWN, APPROVED, PAID, AUTO_DENIED, PENDING, DENIED
    }

    public enum STATUS
    {
        ACTIVE_SUBSCRIPTION, VALID_PARKING, ACTIVE_PARKING, PERMIT_EXPIRED, APPROVED, AUTO_DENIED, PENDING, MANUALLY_DENIED, BLOCKED, CHANGE_REGISTRATION, CAN_EXTEND, DEFAULT
    }

}
