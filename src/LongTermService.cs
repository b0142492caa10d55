/*
 * Wraps the app's server calls for long-term parking: permit history, permit applications,
 * cancellation, ticket purchase, registration changes and offerings. Each method builds a request
 * of one message type with CreateRequest, fills the body field by field with ExtendWith, and sends
 * it. A response whose ok flag is false becomes an Exception carrying response.message; otherwise
 * the JSON in response.message is deserialized into the result type. GetCurrent issues one
 * offerings request per permit it returns. SendTicketRequest follows a ticket response with a
 * delivery report. Device identity comes from Settings, and position is read from
 * StartParkingView.gpsPosition at call time.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
namespace DorneNor.Shared
{
    public class LongTermService : RestServiceBase, ILongTermService
    {
        
        /// <summary>
        /// Only SendOfferingsRequest reads this field, for COMPANY_DIVISION_GROUP_CODE; GetCurrent
        /// creates and uses its own local instance instead.
        /// </summary>
        private RequestSender requestSender = new RequestSender();

        /// <summary>
        /// Asks for the user's history limited to the "PARKING-APP" group and not all product
        /// types. It then fetches offerings for each permit entry one after another, so N permit
        /// entries cost N+1 round trips. Any failed offerings call makes the whole method throw.
        /// </summary>
        public async Task<TicketsHistory> GetCurrent()
        {


            var response = await CreateRequest(MessageType.APP_GET_HISTORICAL_SUMMARY_FOR_USER_REQUEST, MessageService.APP)
            .Body(CreateBody()
                .ExtendWith("companyDivisionGroupCode", "PARKING-APP")
                .ExtendWith("allProductTypes", false)
            )
            .Send();

            // When ok is false, the server's message text becomes the exception message, and the
            // caller gets no partial result.
            if (!response.ok)
            {
                throw new Exception(response.message);
            }


            RequestSender requestSender = new RequestSender();
            var res = JsonConvert.DeserializeObject<TicketsHistory>(response.message);

            // Each entry's permitInfo is changed in place, so the returned TicketsHistory carries
            // the offerings without being copied.
            foreach (var p in res.RegistrationNumberPermitInformations)
            {
                // Offerings are looked up by zone code for the LONG_TERM product type. Two permits
                // in the same zone trigger two identical requests.
                var offerings = await requestSender.sendOfferingsRequest(ProductType.LONG_TERM, p.ZoneCode);
                p.permitInfo.AppOfferings = offerings.ticketOfferings;
            }


            return res;
        }

        public async Task<AppResidentialParkingApplicationResponse> SendManualPermit(AppResidentialParkingApplicationRequest appRequest)
        {
            var response = await CreateRequest(MessageType.APP_RESIDENTIAL_PARKING_MANUAL_APPLICATION_REQUEST, MessageService.APP)
            .Body(CreateBody()
                    .ExtendWith("companyDivisionCode", appRequest.companyDivisionCode)
                    .ExtendWith("registrationNumber", appRequest.registrationNumber)
                    .ExtendWith("motivationForApproval", appRequest.motivationForApproval)
                    .ExtendWith("orderCode", appRequest.orderCode))
            .Send();

            if (!response.ok)
            {
                throw new Exception(response.message);
            }

            var msg = JsonConvert.DeserializeObject<AppResidentialParkingApplicationResponse>(response.message);
            return msg;
        }

        /// <summary>
        /// Sends only the permit id and returns the server's result code parsed from the response.
        /// </summary>
        public async Task<InternalResultCode> SendCancelSubscriptionRequest(string permitId)
        {
            var response = await CreateRequest(MessageType.SUBSCRIPTION_CANCEL_REQUEST, MessageService.APP)
            .Body(CreateBody()
                    .ExtendWith("permitId", permitId))
            .Send();

            if (!response.ok)
            {
                throw new Exception(response.message);
            }

            var msg = JsonConvert.DeserializeObject<InternalResultCode>(response.message);
            return msg;
        }

        /// <summary>
        /// isExpanded decides whether the ticket's session and parkingTime are sent. When it is
        /// true, session stays NO and parkingTime stays null whatever the ticket holds.
        /// </summary>
        public async Task<AppTicketResponse> SendTicketRequest(TicketData ticket, bool isExpanded)
        {

            string companyAccountId = null;
            AppTicketRequest.Session session = AppTicketRequest.Session.NO;

            string parkingTime = null;


            // The account id is sent only when both the account and its id exist; otherwise
            // companyAccountId goes as null.
            if (ticket.companyAccount != null && ticket.companyAccount.id != null)
            {
                companyAccountId = ticket.companyAccount.id.uuid;
            }




            if (!isExpanded)
            {
                session = ticket.session;
                parkingTime = ticket.parkingTime;

            }

            // Coordinates come from shared static view state, so they are whatever position that
            // view last stored.
            var lat = StartParkingView.gpsPosition.Latitude;
            var lon = StartParkingView.gpsPosition.Longitude;


            var response = await CreateRequest(MessageType.APP_TICKET_REQUEST, MessageService.APP)
            .Body(CreateBody()

                .ExtendWith("companyDivisionCode", ticket.companyCode)
                .ExtendWith("orderCode", ticket.orderCode)
                .ExtendWith("registrationNumber", ticket.registrationNumber)
                .ExtendWith("reserveMinutes", ticket.reserveMinutes)
                .ExtendWith("startPaymentSubscription", ticket.startPaymentSubscription)
                .ExtendWith("residentialParkingPermitId", ticket.residentialParkingPermitId)
                .ExtendWith("orderChannelName", "APP")
                .ExtendWith("companyAccountId", companyAccountId)
                .ExtendWith("latitude", lat)
                .ExtendWith("longitude", lon)
                .ExtendWith("session", session)
                .ExtendWith("parkingTime", parkingTime)
            )
            .Send();

          
            if (!response.ok)
            {
                throw new Exception(response.message);
            }
            



            var msg = JsonConvert.DeserializeObject<AppTicketResponse>(response.message);
            // The response type comes from the envelope, not from the JSON body, and is copied so
            // callers can tell which kind of reply arrived.
            msg.MsgType = response.messageType;

            // Only APP_TICKET_RESPONSE triggers the delivery report. Its result is discarded, but
            // if it throws, this method throws too, even though the ticket response already
            // arrived.
            if(response.messageType.Equals(MessageType.APP_TICKET_RESPONSE))
            {
                await SendDeliveryRequest(msg);
            }
         



            return msg;
        }

        /// <summary>
        /// Builds an AppDeliveryReport only to collect values. Each field is then copied into the
        /// body separately, and the object itself is never sent. ticketReceived is always true. A
        /// fresh GUID requestId is made on every call, so two reports for one ticket carry
        /// different ids.
        /// </summary>
        public async Task<PurchaseTicketResult> SendDeliveryRequest(AppTicketResponse ticket)
        {
            var req = new AppDeliveryReport();
            req.deliveryReportId = ticket.deliveryReportId;
            req.ticketReceived = true;
            req.deviceKey = Settings.ConfirmationCode;
            req.deviceId = Settings.DeviceId;
            req.msisdn = Settings.Msisdn;
            req.requestId = Guid.NewGuid().ToString();
         

            var response = await CreateRequest(MessageType.APP_DELIVERY_REPORT, MessageService.APP)
            .Body(CreateBody()
                .ExtendWith("deliveryReportId", req.deliveryReportId)
                .ExtendWith("ticketReceived", req.ticketReceived)
                .ExtendWith("deviceKey", req.deviceKey)
                .ExtendWith("deviceId", req.deviceId)
                .ExtendWith("msisdn", req.msisdn)
                .ExtendWith("requestId", req.requestId)
            )
            .Send();

            if (!response.ok)
            {
                throw new Exception(response.message);
            }


            
             var resApp = JsonConvert.DeserializeObject<PurchaseTicketResult>(response.message);
         

            return resApp;
        }

        /// <summary>
        /// The old number comes from the parking record and the zone from its TicketCode. The reply
        /// is wrapped rather than deserialized whole, and ok is always true here because a false
        /// value has already thrown.
        /// </summary>
        public async Task<AuthenticatedMessageInfoResponse> ChangeTicketRegistrationNumber(PaidParking parking, string regNumber)
        {
            var response = await CreateRequest(MessageType.APP_CHANGE_REGISTRATION_NUMBER_ON_TICKET_REQUEST, MessageService.APP)
            .Body(CreateBody()
                .ExtendWith("oldRegistrationNumber", parking.RegNumber)
                .ExtendWith("newRegistrationNumber", regNumber)
                .ExtendWith("zone", parking.TicketCode)
                .ExtendWith("mCodeNumber", parking.MCodeNumber)
            )
            .Send();

            if (!response.ok)
            {
                throw new Exception(response.message);
            }
            var msg = new AuthenticatedMessageInfoResponse();
            msg.ok = response.ok;
            msg.messageType = response.messageType;
            msg.message = JsonConvert.DeserializeObject<AppResponseInfoText>(response.message);
            return msg;
        }

        /// <summary>
        /// Uses the same APP_TICKET_REQUEST type as SendTicketRequest with a different field set.
        /// It sends the whole companyAccount object, no session and no order channel, and sends no
        /// delivery report afterwards.
        /// </summary>
        public async Task<PurchaseTicketResult> SendPurchaseParking(TicketData ticket, bool isRegisterRequest=false)
        {


            var lat = StartParkingView.gpsPosition.Latitude;
            var lon = StartParkingView.gpsPosition.Longitude;

            var response = await CreateRequest(MessageType.APP_TICKET_REQUEST, MessageService.APP)
            .Body(CreateBody()
                .ExtendWith("companyDivisionCode", ticket.companyCode)
                .ExtendWith("registrationNumber", ticket.registrationNumber)
                .ExtendWith("parkingTime", ticket.parkingTime)
                .ExtendWith("latitude", lat)
                .ExtendWith("longitude", lon)
                .ExtendWith("orderCode", ticket.orderCode)
                .ExtendWith("companyAccount", ticket.companyAccount)
                .ExtendWith("startPaymentSubscription", ticket.startPaymentSubscription)
                .ExtendWith("residentialParkingPermitId", ticket.residentialParkingPermitId)
            )
            .Send();

            if (!response.ok)
            {
                throw new Exception(response.message);
            }


            var msg = JsonConvert.DeserializeObject<PurchaseTicketResult>(response.message);




            return msg;
        }

        /// <summary>
        /// The group code in the body comes from the requestSender field rather than from a
        /// parameter.
        /// </summary>
        public async Task<AuthenticatedMessageResponseOfferings> SendOfferingsRequest(string productType, string zoneCode)
        {

            var response = await CreateRequest(MessageType.APP_TICKET_OFFERINGS_REQUEST, MessageService.APP)
            .Body(CreateBody()
                .ExtendWith("productType", productType)
                .ExtendWith("zoneCode", zoneCode)
                 .ExtendWith("companyDivisionGroupCode", requestSender.COMPANY_DIVISION_GROUP_CODE)
            )
            .Send();

            if (!response.ok)
            {
                throw new Exception(response.message);
            }


            var msg = JsonConvert.DeserializeObject<AuthenticatedMessageResponseOfferings>(response.message);
            return msg;
        }

        /// <summary>
        /// The order of the checks matters. The raw response text is searched for the
        /// missing-identity-number marker before the message type is looked at, so that reply is
        /// returned with status set even if it is an error type. The other types then turn into
        /// exceptions, and only the remaining replies are deserialized.
        /// </summary>
        public async Task<AppResidentialParkingApplicationResponse> SendPermitApplicationRequest(
            string registrationNumber,
            string companyDivisionCode
        )
        {
            var response = await CreateRequest(MessageType.APP_RESIDENTIAL_PARKING_APPLICATION_REQUEST, MessageService.APP)
            .Body(CreateBody()
                .ExtendWith("registrationNumber", registrationNumber)
                .ExtendWith("companyDivisionCode", companyDivisionCode)
            )
            .Send();

            if (!response.ok)
            {
                throw new Exception(response.message);
            }

            // The check uses Contains on the whole JSON string, so the marker matches anywhere in
            // the text, not just in a status field.
            if (response.message.Contains(Convert.ToString(MessageType.PERSONAL_IDENTITY_NUMBER_MISSING)))
            {
                var respMsg = JsonConvert.DeserializeObject<AppResidentialParkingApplicationResponse>(response.message);
                respMsg.status = Convert.ToString(MessageType.PERSONAL_IDENTITY_NUMBER_MISSING);
                return respMsg;

            }


            if (MessageType.APP_ERROR_RESPONSE.Equals(response.messageType))
            {
                // The counter goes up on every error response before either exception is thrown.
                Settings.ReviewCounterErrors++;
                if (response.message.Contains(Convert.ToString(MessageType.PERMIT_AGE_LIMIT_ERROR)))
                {
                    throw new Exception("Åldergränsen för att ansöka om tillstånd är 18 år.");
                }
                throw new Exception("Du har redan ett giltigt tillstånd eller en pågående ansökan. Det är endast tillåtet att ha ett giltigt tillstånd per person.");
            }




            if (MessageType.APP_REGISTRATION_RESPONSE.Equals(response.messageType))
            {
                // "REGISTER" and the exception text below are fixed marker messages that callers
                // can match on to tell these replies apart from real errors.
                throw new Exception("REGISTER");
            }



            if (MessageType.APP_TICKET_RESPONSE.Equals(response.messageType))
            {
                throw new Exception("APP_RESIDENTIAL_PARKING_APPLICATION_RESPONSE");
            }



            var msg = JsonConvert.DeserializeObject<AppResidentialParkingApplicationResponse>(response.message);


            return msg;
        }

    }
}
