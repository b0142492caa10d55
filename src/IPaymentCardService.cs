using System.Threading.Tasks;

namespace DorneNor.Shared
{
    /// <summary>
    /// The user's payment settings at the backend (PaymentCardRestService).
    /// </summary>
    public interface IPaymentCardService
    {
        Task<PaymentInfo> GetCurrent();

        Task<PaymentInfo> Add();

        Task<PaymentInfo> Remove();

        Task<PaymentInfo> AddPaymentMethod(PaymentMethod method, InvoiceDeliveryType type);
    }
}
