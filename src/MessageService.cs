/*
 * The backend service an AuthenticatedMessageRequest is addressed to. The app itself talks to APP;
 * the others are the services AuthenticationServiceImpl maps the remaining message types to.
 */
namespace DorneNor.Shared
{
    public enum MessageService
    {
        APP,
        ALLIANCE,
        M_VALIDATE,
        WHOLESALE,
        M_TICKET,
        M_CODE
    }
}
