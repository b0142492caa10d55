/*
 * Gathers a confirmation code with the user's identity, lockout and active flags, credit limit and
 * credit-check outcome, payment and invoice-fee settings, plus a nested invoice address type.
 */
namespace DorneNor.Shared
{
  public class  ConfirmDeviceResult
  {

    public class InvoiceInfo
    {
        public string address { get; set; }
        public string postalCode { get; set; }
        public string city { get; set; }
    }

    /// <summary>
    /// The parameterless constructor lets an instance start empty and be filled through its
    /// setters.
    /// </summary>
    public  ConfirmDeviceResult()
    {
    }

    public string confirmationCode { get; set; }
    public string userName { get; set; }
    public string msisdn { get; set; }
    public bool isLockedOut { get; set; }
    public bool isActive { get; set; }
    public string country { get; set; }
    public double maximumCreditAmount { get; set; }
    public bool passedCreditCheck { get; set; }
    public string userId { get; set; }
    public PaymentInfo paymentInfo { get; set; }
    public InvoiceFeeConfiguration invoiceFeeConfiguration { get; set; }
    public bool customerHasValidPaymentMethod { get; set; }
  }
}
