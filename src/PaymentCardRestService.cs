/*
 * Sends payment-detail update messages to the APP service and turns their JSON replies into
 * PaymentInfo objects. Every call uses the APP_UPDATE_PAYMENT_DETAILS_REQUEST message type and
 * differs only in the body's action field. A reply with ok false becomes an Exception carrying the
 * reply's message. GetCurrent reads payment info from the full profile, and Remove calls it first
 * so the current details go back with the request.
 */
using System.Net.Http;
using Xamarin.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
	public class PaymentCardRestService: RestServiceBase, IPaymentCardService
	{
		private const string ACTION_ADD_CARD = "ADD_CARD";
		private const string ACTION_REMOVE_CARD = "REMOVE_CARD";

		public async Task<PaymentInfo> GetCurrent()
		{
			FullProfile profile = await GetFullProfile();
			return profile.PaymentInfo;
		}

		public async Task<PaymentInfo> Add()
		{
			AuthenticatedMessageResponse response = await CreateRequest(MessageType.APP_UPDATE_PAYMENT_DETAILS_REQUEST, MessageService.APP).Body(CreateBody().ExtendWith("action", ACTION_ADD_CARD)).Send();
			if (!response.ok)
			{
				throw new Exception(response.message);
			}

			// The reply's message field holds the payment info as JSON.
			var obj = JsonConvert.DeserializeObject<PaymentInfo>(response.message);

			return obj;
		}

		public async Task<PaymentInfo> Remove()
		{
			PaymentInfo current = await GetCurrent();
			// The current payment info is merged into the body before the action key, so the
			// request carries the details of the card being removed.
			AuthenticatedMessageResponse response = await CreateRequest(MessageType.APP_UPDATE_PAYMENT_DETAILS_REQUEST, MessageService.APP).Body(
					CreateBody().ExtendWith(current)
					.ExtendWith("action", ACTION_REMOVE_CARD)).Send();
			if (!response.ok)
			{
				throw new Exception(response.message);
			}

			var obj = JsonConvert.DeserializeObject<PaymentInfo>(response.message);

			return obj;
		}

		public async Task<PaymentInfo> AddPaymentMethod(PaymentMethod method, InvoiceDeliveryType type)
		{
			var body = CreateBody().ExtendWith("action", method);
			// Only the invoice preference sends a delivery type; for any other method the type
			// argument is ignored.
			if (method == PaymentMethod.PREFER_INVOICE)
			{
				body = body.ExtendWith("invoiceDeliveryType", type);
			}
			AuthenticatedMessageResponse response = await CreateRequest(MessageType.APP_UPDATE_PAYMENT_DETAILS_REQUEST, MessageService.APP).Body(body).Send();
			if (!response.ok)
			{
				throw new Exception(response.message);
			}

			//Check response is response
			if (response.messageType.Equals(MessageType.APP_UPDATE_CUSTOMER_DETAILS_RESPONSE))
			{
				var updateCustomerResponse = JsonConvert.DeserializeObject<AppUpdateCustomerDetailResponse>(response.message);
				Settings.hasPersonnummer = !String.IsNullOrEmpty(updateCustomerResponse.personalIdentityNumber);
				return updateCustomerResponse.paymentInfo;
			}
			throw new Exception(response.message);
		}
	}
}
