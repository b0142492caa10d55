/*
 * Declares an app request type that has no members of its own.
 */
namespace DorneNor.Shared
{
    public class AppChargeStartRequest
    {

    }
}
