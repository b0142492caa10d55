/*
 * Holds the user's payment preference; its default value is PREFER_CARD (0), not NONE (-1).
 */
namespace DorneNor.Shared
{
    public enum PaymentMethod
    {
        PREFER_CARD, PREFER_INVOICE, NONE = -1
    }
}
