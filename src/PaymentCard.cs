namespace DorneNor.Shared
{
    /// <summary>
    /// The payment card attached to the user. The backend only hands out its masked number, which
    /// PaymentInfo carries, so the card itself holds nothing the app reads.
    /// </summary>
    public class PaymentCard
    {
    }
}
