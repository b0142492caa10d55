namespace DorneNor.Shared
{
    /// <summary>
    /// How invoices reach the user. The first two follow the order of the delivery picker
    /// (PaymentInfoViewModel.InvoiceDeliveryTypes), whose index is cast to this type.
    /// </summary>
    public enum InvoiceDeliveryType
    {
        ELECTRONIC,
        PAPER,
        ELECTRONIC_AND_PRINTED
    }
}
