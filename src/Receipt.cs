/*
 * Request and response shapes for fetching a receipt by payment id; the response carries a status,
 * a pdf string and an internal result code.
 */
namespace DorneNor.Shared
{
    public class ReceiptRequest : AppRequest
    {
        public long paymentId { get; set; }
    }

    public class ReceiptResponse : AppResponse
    {
        public string status { get; set; }
        public string pdf { get; set; }
        public InternalResultCode internalResultCode { get; set; }

        public ReceiptResponse(InternalResultCode internalResultCode) : base()
        {
            this.internalResultCode = internalResultCode;
        }
    }
}
