namespace DorneNor.Shared
{
    /// <summary>
    /// The estimated price of a parking, in SEK, with the service fee it includes.
    /// </summary>
    public class AppPriceInfoResponse : AppResponse
    {
        public double price { get; set; }
        public bool showServiceFee { get; set; }
        public double serviceFeeAmount { get; set; }
        public InternalResultCode internalResultCode { get; set; }
    }
}
