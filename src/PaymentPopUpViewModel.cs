/*
 * Backs a payment pop-up: the click methods only raise events for a listener to handle,
 * SavePaymentMethod records invoice as the preferred payment method, and validatePersonnummer
 * sends a personal identity number to the customer-detail service. On success it copies the
 * returned user details into Settings and reports whether a number is now on record.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class PaymentPopUpViewModel: BaseViewModel
    {
        public event EventHandler OnConfirmClick;
        public event EventHandler OnCloseClick;
        public event EventHandler OnGoToPaymentClick;

        public async Task SavePaymentMethod()
        {
            // The service is resolved again on every call rather than held in a field.
            var service = DependencyService.Get<IPaymentCardService>();
            // The choice is fixed to preferring invoice with paper delivery; nothing from the
            // pop-up's state is passed.
            await service.AddPaymentMethod(PaymentMethod.PREFER_INVOICE, InvoiceDeliveryType.PAPER);
        }

        public void ConfirmClick()
        {
            // Each click method raises its event with null EventArgs, and does nothing when no
            // handler is attached.
            OnConfirmClick?.Invoke(this, null);
        }

        public void CloseClick()
        {
            OnCloseClick?.Invoke(this, null);
        }

        public void PaymentOptionsClick()
        {
            OnGoToPaymentClick?.Invoke(this, null);
        }

        /// <summary>
        /// Returns true only when the service answers SUCCESS and its response carries a non-empty
        /// personal identity number; INCORRECT_PERSONAL_IDENTITY_NUMBER, any other result code or
        /// any exception gives false.
        /// </summary>
        public async Task<bool> validatePersonnummer(string personNumber)
        {
            try
            {
                AppUpdateCustomerDetailRequest request = new AppUpdateCustomerDetailRequest();
                request.personalIdentityNumber = personNumber;
                request.userId = Settings.UserId;
                AppUpdateCustomerDetailResponse updateCustomerDetailResponse = await new RestServiceBase().UpdateCustomerDetails(request);

                if (updateCustomerDetailResponse.internalResultCode.resultCode.Equals(InternalResultCode.SUCCESS))
                {
                    // Settings are overwritten only on SUCCESS, so a rejected or failed call
                    // leaves the stored user unchanged.
                    Settings.UserId = updateCustomerDetailResponse.userId;
                    Settings.UserName = updateCustomerDetailResponse.userName;
                    // The flag follows the number the service returns, not the personNumber that
                    // was sent.
                    Settings.hasPersonnummer = !string.IsNullOrEmpty(updateCustomerDetailResponse.personalIdentityNumber);

                    if (Settings.hasPersonnummer)
                    {
                       return true;

                    }
                    else
                    {
                        return false;
                    }
                   
                }
                else if (updateCustomerDetailResponse.internalResultCode.resultCode.Equals(InternalResultCode.INCORRECT_PERSONAL_IDENTITY_NUMBER))
                {
                    return false;
                }


                return false;
            }
            catch (Exception e)
            {
                AppUpdateCustomerDetailResponse updateCustomerDetailServiceResponse = new AppUpdateCustomerDetailResponse();
                updateCustomerDetailServiceResponse.internalResultCode = new InternalResultCode(InternalResultCode.INTERNAL_SERVER_ERROR);
                return false;
            }
        }
    }
}
