/*
 * Declares an app response type that has no members of its own.
 */
namespace DorneNor.Shared
{
    public class AppChargeStartResponse
    {

    }
}
