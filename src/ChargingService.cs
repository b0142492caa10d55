/*
 * Sends the app's charging requests to the server and turns the replies into result objects. Each
 * public method builds an inner request filled from Settings and lets RequestSender add shared
 * fields. It then gives the request a new GUID requestId, serializes it with enum names into an
 * AuthenticatedMessageRequest, hashes that wrapper with a decrypted key, tags its service and
 * message type, and posts it. The outlet and charger lookups throw an Exception on any unexpected
 * reply, whereas the start and stop methods report outcomes through
 * PurchaseAppChargeSessionResponse.resultCode. Starting a charge takes two round trips: the start
 * request, then a delivery report acknowledging the returned ticket.
 */
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Converters;
using System.Threading.Tasks;
using System.Net.Http;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public class ChargingService : RestServiceBase,IChargingService
    {
        /// <summary>
        /// Looks up charger details by outlet id. A reply of type APP_SEARCH_OUTLET_RESPONSE is
        /// parsed into AppGetChargerDetailsResponse. Every other type, including the named error
        /// types, ends in an Exception whose text is response.message.
        /// </summary>
        public async Task<AppGetChargerDetailsResponse> SearchForOutletNumbers(string outletId)
        {
            AppSearchForOutletNumberRequest internalRequest = new AppSearchForOutletNumberRequest(outletId);
            internalRequest.deviceKey = Settings.ConfirmationCode;
            internalRequest.deviceId = Settings.DeviceId;
            internalRequest.msisdn = Settings.Msisdn;

            // Runs before requestId is assigned, so the fresh GUID below is what gets serialized
            // even if this call also sets requestId.
            RequestSender.SetInformationsForAllRequests(internalRequest);

            internalRequest.requestId = Guid.NewGuid().ToString();

            AuthenticatedMessageRequest parentRequest = new AuthenticatedMessageRequest();
            parentRequest.clientId = RequestSender.CLIENT_ID;
            // The inner request travels as a JSON string inside the wrapper. StringEnumConverter
            // writes enum values as their names rather than as integers.
            parentRequest.message = JsonConvert.SerializeObject(internalRequest, new StringEnumConverter());
            parentRequest.synchronous = true;

            AuthenticationService authenticationService = new AuthenticationServiceImpl();
            // The hash is taken before messageService and messageType are assigned, so those two
            // fields still hold their defaults when createHash sees the wrapper. Moving those
            // assignments above this line changes what is hashed.
            parentRequest.hash = authenticationService.createHash(parentRequest, Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS));
            parentRequest.messageService = MessageService.APP;
            parentRequest.messageType = MessageType.APP_SEARCH_OUTLET_REQUEST;

            var response = await RequestSender.PostAsJson(RequestSender.URL, parentRequest);
            if (MessageType.APP_SEARCH_OUTLET_RESPONSE.Equals(response.messageType))
            {
                // Deserialization runs in a task started by Task.Factory.StartNew, and
                // ContinueWith hands the result back on the captured SynchronizationContext.
                // FromCurrentSynchronizationContext throws InvalidOperationException when there is
                // no current context, so callers need one, such as the UI thread. A JSON error
                // reaches the caller as an AggregateException, because t.Result rethrows it
                // wrapped.
                return await Task.Factory.StartNew(() =>
                {
                    return JsonConvert.DeserializeObject<AppGetChargerDetailsResponse>(response.message);
                }).ContinueWith(t =>
                {
                    return t.Result;
                }, TaskScheduler.FromCurrentSynchronizationContext()).ConfigureAwait(true);
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {   
                // This branch, the two ChargerDetailsError branches and the final throw all raise
                // a plain Exception carrying response.message. Callers cannot tell them apart by
                // exception type, only by text.
                throw new System.Exception(response.message);
            }
            else if (AppGetChargerDetailsResponse.ChargerDetailsError.NO_CHARGER_DETAILS_FOUND.Equals(response.messageType))
            {   
                throw new System.Exception(response.message);
            }
            else if (AppGetChargerDetailsResponse.ChargerDetailsError.NO_OFFERING_FOR_SITE_ID_FOUND.Equals(response.messageType))
            {
                throw new System.Exception(response.message);
            }

            throw new System.Exception(response.message);
        }

        /// <summary>
        /// Asks one provider for one outlet's live status. It uses the same wrapper, hashing and
        /// reply handling as SearchForOutletNumbers, but with the APP_GET_OUTLET_STATUS message
        /// types and an AppGetOutletDetailsResponse result.
        /// </summary>
        public async Task<AppGetOutletDetailsResponse> GetOutletStatus(string outletId,string providerCode)
        {
            var internalRequest = new AppGetOutletStatusRequest(outletId,providerCode);
            // Assigns the constructor's arguments again, so the fields hold them whatever the
            // constructor did with them.
            internalRequest.outletId = outletId;
            internalRequest.providerCode = providerCode;
            internalRequest.deviceKey = Settings.ConfirmationCode;
            internalRequest.deviceId = Settings.DeviceId;
            internalRequest.msisdn = Settings.Msisdn;

            RequestSender.SetInformationsForAllRequests(internalRequest);

            internalRequest.requestId = Guid.NewGuid().ToString();

            AuthenticatedMessageRequest parentRequest = new AuthenticatedMessageRequest();
            parentRequest.clientId = RequestSender.CLIENT_ID;
            parentRequest.message = JsonConvert.SerializeObject(internalRequest, new StringEnumConverter());
            parentRequest.synchronous = true;

            AuthenticationService authenticationService = new AuthenticationServiceImpl();
            parentRequest.hash = authenticationService.createHash(parentRequest, Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS));
            parentRequest.messageService = MessageService.APP;
            parentRequest.messageType = MessageType.APP_GET_OUTLET_STATUS_REQUEST;

            // ConfigureAwait(true) resumes on the caller's context, which the
            // FromCurrentSynchronizationContext call below reads.
            var response = await RequestSender.PostAsJson(RequestSender.URL, parentRequest).ConfigureAwait(true);
            if (MessageType.APP_GET_OUTLET_STATUS_RESPONSE.Equals(response.messageType))
            {
                return await Task.Factory.StartNew(() =>
                {
                    return JsonConvert.DeserializeObject<AppGetOutletDetailsResponse>(response.message);
                }).ContinueWith(t =>
                {
                    return t.Result;
                }, TaskScheduler.FromCurrentSynchronizationContext()).ConfigureAwait(true);
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                throw new System.Exception(response.message);
            }
            else if (AppGetOutletDetailsResponse.ChargerDetailsError.NO_CHARGER_DETAILS_FOUND.Equals(response.messageType))
            {
                throw new System.Exception(response.message);
            }
            else if (AppGetOutletDetailsResponse.ChargerDetailsError.NO_OFFERING_FOR_SITE_ID_FOUND.Equals(response.messageType))
            {
                throw new System.Exception(response.message);
            }

            throw new System.Exception(response.message);
        }

        /// <summary>
        /// Fetches charger details for a site and merchant code. The flow and error handling match
        /// SearchForOutletNumbers, using the APP_GET_CHARGER_STATUS request and response types.
        /// </summary>
        public async Task<AppGetChargerDetailsResponse> GetChargerStatus(string siteId,string merchantCode)
        {
            var internalRequest = new AppGetChargerDetailsRequest(siteId,merchantCode);
            internalRequest.deviceKey = Settings.ConfirmationCode;
            internalRequest.deviceId = Settings.DeviceId;
            internalRequest.msisdn = Settings.Msisdn;

            RequestSender.SetInformationsForAllRequests(internalRequest);

            internalRequest.requestId=Guid.NewGuid().ToString();

            AuthenticatedMessageRequest parentRequest = new AuthenticatedMessageRequest();
            parentRequest.clientId = RequestSender.CLIENT_ID;
            parentRequest.message = JsonConvert.SerializeObject(internalRequest, new StringEnumConverter());
            parentRequest.synchronous = true;

            AuthenticationService authenticationService = new AuthenticationServiceImpl();
            parentRequest.hash = authenticationService.createHash(parentRequest, Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS));
            parentRequest.messageService = MessageService.APP;
            parentRequest.messageType = MessageType.APP_GET_CHARGER_STATUS_REQUEST;

            var response = await RequestSender.PostAsJson(RequestSender.URL, parentRequest);
            if (MessageType.APP_GET_CHARGER_STATUS_RESPONSE.Equals(response.messageType))
            {
                return await Task.Factory.StartNew(() =>
                {
                    return JsonConvert.DeserializeObject<AppGetChargerDetailsResponse>(response.message);
                }).ContinueWith(t =>
                {
                    return t.Result;
                }, TaskScheduler.FromCurrentSynchronizationContext()).ConfigureAwait(true);
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                throw new System.Exception(response.message);
            }
            else if (AppGetChargerDetailsResponse.ChargerDetailsError.NO_CHARGER_DETAILS_FOUND.Equals(response.messageType))
            {
                throw new System.Exception(response.message);
            }
            else if (AppGetChargerDetailsResponse.ChargerDetailsError.NO_OFFERING_FOR_SITE_ID_FOUND.Equals(response.messageType))
            {
                throw new System.Exception(response.message);
            }

            throw new System.Exception(response.message);
        }

        /// <summary>
        /// Asks the server to stop a charge session. It uses APP_CHARGE_SESSION_REQUEST, the same
        /// message type as starting, and session STOP tells the two apart. Reply types are not
        /// turned into exceptions; each one becomes a resultCode. A completed stop also returns the
        /// ticket and the final charger details.
        /// </summary>
        public async Task<PurchaseAppChargeSessionResponse> StopChargeSession(string chargeSessionId)
        {
            AppTicketRequest internalRequest = new AppTicketRequest();
            internalRequest.deviceKey = Settings.ConfirmationCode;
            internalRequest.deviceId = Settings.DeviceId;
            internalRequest.msisdn = Settings.Msisdn;

            RequestSender.SetInformationsForAllRequests(internalRequest);

            internalRequest.requestId = Guid.NewGuid().ToString();
            internalRequest.chargeSessionId = chargeSessionId;
            internalRequest.session = AppTicketRequest.Session.STOP;
            internalRequest.companyDivisionCode = Settings.EMerchantCode;
            internalRequest.orderCode = Settings.EZone;
            internalRequest.orderChannelName = "APP";

            // userId is sent only when Settings holds a non-empty one; otherwise the field keeps
            // whatever value it already had.
            if (!String.IsNullOrEmpty(Settings.UserId))
            {
                internalRequest.userId = Settings.UserId;
            }


            AuthenticatedMessageRequest parentRequest = new AuthenticatedMessageRequest();
            parentRequest.clientId = RequestSender.CLIENT_ID;
            parentRequest.message = JsonConvert.SerializeObject(internalRequest, new StringEnumConverter());
            parentRequest.synchronous = true;

            AuthenticationService authenticationService = new AuthenticationServiceImpl();
            parentRequest.hash = authenticationService.createHash(parentRequest, Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS));
            parentRequest.messageService = MessageService.APP;
            parentRequest.messageType = MessageType.APP_CHARGE_SESSION_REQUEST;

            var response = await RequestSender.PostAsJson(RequestSender.URL, parentRequest).ConfigureAwait(true);

            var appChargeSessionResponse = new PurchaseAppChargeSessionResponse();

            if (response.messageType.Equals(MessageType.APP_TICKET_RESPONSE))
            {
                var ticketResponse = JsonConvert.DeserializeObject<AppTicketResponse>(response.message);

                // This runs for every ticket reply, because it comes before the branch below. A
                // message with no '{' makes LastIndexOf return -1, and Substring then throws
                // ArgumentOutOfRangeException.
                var lastChargerIndex = response.message.LastIndexOf("{");
                var appChargerDetailsString = response.message.Substring(lastChargerIndex);

                AppChargerDetails appChargerDetails;
                // The charger details are cut out of the raw JSON text rather than read from the
                // parsed ticket. Skipping 25 characters passes the 23-letter key, its closing
                // quote and the colon. For ..."appChargeSessionDetails":{"kWhConsumed":"12.3"}...
                // the slice starts at '{' and is cut at the first '}', giving
                // {"kWhConsumed":"12.3"}. This assumes no whitespace after the key and no nested
                // object inside.
                if (response.message.Contains("appChargeSessionDetails") && response.message.Contains("kWhConsumed"))
                {
                    var stripStart = response.message.Substring(response.message.IndexOf("appChargeSessionDetails") + 25);
                    var stripEnd = stripStart.Substring(0, stripStart.IndexOf("}") + 1);

                    appChargerDetails = JsonConvert.DeserializeObject<AppChargerDetails>(stripEnd);
                }
                else
                {
                    // Fallback: takes the text from the last '{' and drops the final character.
                    // For a message ending {"status":"AVAILABLE"}} this yields
                    // {"status":"AVAILABLE"}, so the details object must be the last object and be
                    // followed only by the closing brace.
                    appChargerDetails = JsonConvert.DeserializeObject<AppChargerDetails>(appChargerDetailsString.Substring(0, appChargerDetailsString.Length - 1));
                }

                appChargeSessionResponse.appTicketResponse = ticketResponse;
                appChargeSessionResponse.appChargerDetails = appChargerDetails;
                // A completed stop is reported as SESSION_CANCELLED, with the server's infoText as
                // the message.
                appChargeSessionResponse.resultCode = new InternalResultCode(InternalResultCode.SESSION_CANCELLED, ticketResponse.infoText);
            }
            else if (response.messageType.Equals(MessageType.COULD_NOT_STOP_CHARGE_SESSION_AT_CHARGING_PROVIDER))
            {
                ErrorResult errorResult = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                // The provider's refusal to stop passes through with the server's own code and
                // text.
                appChargeSessionResponse.resultCode = new InternalResultCode(errorResult.messageType, errorResult.infoText);
            }
            else if (response.messageType.Equals(MessageType.PENDING_CHARGE_STOP))
            {
                ErrorResult errorResult = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                appChargeSessionResponse.resultCode = new InternalResultCode("PENDING_CHARGE_STOP", "MessageType.PENDING_CHARGE_STOP");
            }
            else if (response.messageType.Equals(MessageType.APP_ERROR_RESPONSE))
            {
                ErrorResult errorResult = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                appChargeSessionResponse.resultCode = new InternalResultCode(errorResult.messageType, errorResult.infoText);
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                // A connection failure and an unrecognised reply type both produce the same fixed
                // Swedish error text under the code Fel.
                appChargeSessionResponse.resultCode = new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen");
            }
            else
            {
               appChargeSessionResponse.resultCode = new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen");
            }

            return appChargeSessionResponse;
        }

        /// <summary>
        /// Polls one session's status. APP_ERROR_RESPONSE and CANCELLED_START_CHARGE_TIMEOUT both
        /// map to status CANCELLED_START_CHARGE_TIMEOUT, with the raw message as errorMessage, so
        /// callers see any server error as a timed-out start. Every other reply, CONNECT_FAILURE
        /// included, is parsed directly as AppOngoingSessionStatusResponse JSON, without the
        /// context hand-off the lookups use.
        /// </summary>
        public async Task<AppOngoingSessionStatusResponse> GetChargeSessionStatus(string chargeSessionId)
        {
            AppChargeSessionStatusRequest internalRequest = new AppChargeSessionStatusRequest();
            internalRequest.chargeSessionId = chargeSessionId;
            internalRequest.deviceKey = Settings.ConfirmationCode;
            internalRequest.deviceId = Settings.DeviceId;
            internalRequest.msisdn = Settings.Msisdn;

            RequestSender.SetInformationsForAllRequests(internalRequest);


            internalRequest.requestId = Guid.NewGuid().ToString();

            AuthenticatedMessageRequest parentRequest = new AuthenticatedMessageRequest();
            parentRequest.clientId = RequestSender.CLIENT_ID;
            parentRequest.message = JsonConvert.SerializeObject(internalRequest, new StringEnumConverter());
            parentRequest.synchronous = true;

            AuthenticationService authenticationService = new AuthenticationServiceImpl();
            parentRequest.hash = authenticationService.createHash(parentRequest, Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS));
            parentRequest.messageService = MessageService.APP;
            parentRequest.messageType = MessageType.CHECK_CHARGE_SESSION_STATUS_REQUEST;

            var response = await RequestSender.PostAsJson(RequestSender.URL, parentRequest);
            if (response.messageType == MessageType.APP_ERROR_RESPONSE)
            {
                var appOngoingSessionStatusResponse = new AppOngoingSessionStatusResponse();
                appOngoingSessionStatusResponse.errorMessage = response.message;
                appOngoingSessionStatusResponse.status = SessionStatus.CANCELLED_START_CHARGE_TIMEOUT;
                return appOngoingSessionStatusResponse;
            }
            else if (response.messageType == MessageType.CANCELLED_START_CHARGE_TIMEOUT)
            {
                var appOngoingSessionStatusResponse = new AppOngoingSessionStatusResponse();
                appOngoingSessionStatusResponse.errorMessage = response.message;
                appOngoingSessionStatusResponse.status = SessionStatus.CANCELLED_START_CHARGE_TIMEOUT;
                return appOngoingSessionStatusResponse;
            }
            else
            {
                return JsonConvert.DeserializeObject<AppOngoingSessionStatusResponse>(response.message);
            }
        }

        /// <summary>
        /// Starts charging at the given charger. The request carries the GPS position, the charger
        /// details, merchant and zone codes, and an optional company account and user. The server
        /// may answer with a start ticket or with one of several other reply types, and each
        /// becomes its own resultCode. Only a start reply triggers the follow-up delivery report.
        /// </summary>
        public async Task<PurchaseAppChargeSessionResponse> GetChargeSession(TicketData ticketData, AppChargerDetails appChargerDetails)
        {
            AppChargeSessionRequest internalRequest = new AppChargeSessionRequest();
            internalRequest.deviceKey = Settings.ConfirmationCode;
            internalRequest.deviceId = Settings.DeviceId;
            internalRequest.msisdn = Settings.Msisdn;

            // The position is read from ElectricView.gpsPosition as it stands when the call is
            // made.
            internalRequest.latitude = ElectricView.gpsPosition.Latitude;
            internalRequest.longitude = ElectricView.gpsPosition.Longitude;
            RequestSender.SetInformationsForAllRequests(internalRequest);

            internalRequest.requestId = Guid.NewGuid().ToString();

            internalRequest.appChargerDetails = appChargerDetails;

            internalRequest.companyDivisionCode = Settings.EMerchantCode;
            internalRequest.orderCode = Settings.EZone;
            internalRequest.orderChannelName = "APP";
            internalRequest.session = AppTicketRequest.Session.START;

            // companyAccountId is sent only when both the account and its id exist, and the uuid
            // inside the id is the value sent.
            if (ticketData.companyAccount != null && ticketData.companyAccount.id!=null)
            {
                internalRequest.companyAccountId = ticketData.companyAccount.id.uuid;
            }

            if (!String.IsNullOrEmpty(Settings.UserId))
            {
                internalRequest.userId = Settings.UserId;
            }


            AuthenticatedMessageRequest parentRequest = new AuthenticatedMessageRequest();
            parentRequest.clientId = RequestSender.CLIENT_ID;
            parentRequest.message = JsonConvert.SerializeObject(internalRequest, new StringEnumConverter());
            parentRequest.synchronous = true;

            AuthenticationService authenticationService = new AuthenticationServiceImpl();
            parentRequest.hash = authenticationService.createHash(parentRequest, Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS));
            parentRequest.messageService = MessageService.APP;
            parentRequest.messageType = MessageType.APP_CHARGE_SESSION_REQUEST;

            var response = await RequestSender.PostAsJson(RequestSender.URL, parentRequest).ConfigureAwait(true);

            var appChargeSessionResponse = new PurchaseAppChargeSessionResponse();

            if (response.messageType.Equals(MessageType.APP_CHARGE_START_RESPONSE))
            {
                var ticketResponse = JsonConvert.DeserializeObject<AppTicketResponse>(response.message);
                appChargeSessionResponse.appTicketResponse = ticketResponse;
            
                // The delivery report acknowledges the ticket by deliveryReportId. It is filled
                // from Settings directly and, unlike the start request, does not go through
                // SetInformationsForAllRequests.
                AppDeliveryReport appDeliveryReport = new AppDeliveryReport();
                appDeliveryReport.deliveryReportId = ticketResponse.deliveryReportId;
                appDeliveryReport.ticketReceived = true;
                appDeliveryReport.deviceKey = Settings.ConfirmationCode;
                appDeliveryReport.deviceId = Settings.DeviceId;
                appDeliveryReport.msisdn = Settings.Msisdn;
                appDeliveryReport.requestId = Guid.NewGuid().ToString();

                // A new wrapper is needed because the previous one already holds the start message
                // and its hash. authenticationService is reused from the start request.
                parentRequest = new AuthenticatedMessageRequest();
                parentRequest.clientId = RequestSender.CLIENT_ID;

                parentRequest.message = JsonConvert.SerializeObject(appDeliveryReport, new StringEnumConverter());

                parentRequest.synchronous = true;
                parentRequest.hash = authenticationService.createHash(parentRequest, Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS));
                parentRequest.messageService = MessageService.APP;
                parentRequest.messageType = MessageType.APP_DELIVERY_REPORT;

                var deliveryReportResponse = await RequestSender.PostAsJson(RequestSender.URL, parentRequest).ConfigureAwait(true);

                // The charge has started; a report that is lost on the way does not undo it.
                if (MessageType.APP_DELIVERY_REPORT_RESPONSE.Equals(deliveryReportResponse.messageType) || MessageType.CONNECT_FAILURE.Equals(deliveryReportResponse.messageType))
                {
                    appChargeSessionResponse.resultCode = new InternalResultCode(InternalResultCode.SUCCESS);
                    return appChargeSessionResponse;
                }
                else
                {
                    // Any other delivery-report reply is parsed as ErrorResult, and its code and
                    // text are returned. appTicketResponse stays set, so the caller still has the
                    // ticket.
                    ErrorResult errorResult = JsonConvert.DeserializeObject<ErrorResult>(deliveryReportResponse.message);
                    appChargeSessionResponse.resultCode = new InternalResultCode(errorResult.messageType, errorResult.infoText);
                    if (errorResult.messageType != null)
                    {
                        return appChargeSessionResponse;
                    }
                    else
                    {
                        return appChargeSessionResponse;
                    }
                }
            }
            else if (MessageType.APP_INFO_RESPONSE.Equals(response.messageType))
            {
                // Info replies carry their code and text in ErrorResult form and are passed
                // through as the result code.
                ErrorResult errorResult = JsonConvert.DeserializeObject<ErrorResult>(response.message);

                if (errorResult.messageType != null)
                {
                    return new PurchaseAppChargeSessionResponse(new InternalResultCode(errorResult.messageType, errorResult.infoText));
                }
                else
                {
                    return new PurchaseAppChargeSessionResponse(new InternalResultCode(errorResult.messageType, errorResult.infoText));
                }
            }
            else if (MessageType.APP_REGISTRATION_RESPONSE.Equals(response.messageType))
            {
                // A registration reply with a status passes that status and message through, and
                // userName and password are copied only for REGISTRATION_COMPLETE_APP. A missing
                // status becomes UNKNOWN_ERROR.
                AppRegistrationResponse registrationResponse =
                     JsonConvert.DeserializeObject<AppRegistrationResponse>(response.message);

                if (registrationResponse.status != null)
                {
                    var registrationPurchaseAppChargeSessionResponse = new PurchaseAppChargeSessionResponse(
                        new InternalResultCode(registrationResponse.status, registrationResponse.message));

                    if (registrationResponse.status == InternalResultCode.REGISTRATION_COMPLETE_APP)
                    {
                        registrationPurchaseAppChargeSessionResponse.password = registrationResponse.password;
                        registrationPurchaseAppChargeSessionResponse.userName = registrationResponse.userName;
                    }
                    return registrationPurchaseAppChargeSessionResponse;
                }
                else
                {
                    return new PurchaseAppChargeSessionResponse(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"));
                }
            }
            else if (MessageType.APP_SESSION_CANCELLED_RESPONSE.Equals(response.messageType))
            {
                // A cancellation with infoText becomes SESSION_CANCELLED carrying that text.
                // Without infoText it is reported as UNKNOWN_ERROR.
                AppSessionCancelledResponse sessionCancelledResponse =
                JsonConvert.DeserializeObject<AppSessionCancelledResponse>(response.message);

                if (sessionCancelledResponse.infoText != null)
                {
                    return new PurchaseAppChargeSessionResponse(
                        new InternalResultCode(InternalResultCode.SESSION_CANCELLED, sessionCancelledResponse.infoText));
                }
                else
                {
                    return new PurchaseAppChargeSessionResponse(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"));
                }
            }
            else if (MessageType.APP_COMPANY_ACCOUNTS_RESPONSE.Equals(response.messageType))
            {
                // Company accounts are returned with COMPANY_ACCOUNTS_RESPONSE only when the list
                // has at least one entry; a null or empty list gives UNKNOWN_ERROR.
                AppCompanyAccountsResponse companyAccountsResponse =
                    JsonConvert.DeserializeObject<AppCompanyAccountsResponse>(response.message);

                if (companyAccountsResponse.companyAccounts != null && companyAccountsResponse.companyAccounts.Count > 0)
                {
                    return new PurchaseAppChargeSessionResponse(new InternalResultCode(InternalResultCode.COMPANY_ACCOUNTS_RESPONSE), companyAccountsResponse.companyAccounts);
                }
                else
                {
                    return new PurchaseAppChargeSessionResponse(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"));
                }
            }
            else if (MessageType.PENDING_CHARGE_START.Equals(response.messageType))
            {
                // The raw message is passed on as the result text without parsing.
                return new PurchaseAppChargeSessionResponse(new InternalResultCode(InternalResultCode.PENDING_CHARGE_START, response.message));
            }
            else if (MessageType.SUBSCRIPTION_CREATE_RESPONSE.Equals(response.messageType))
            {
                // Subscription creation counts as successful only when the parsed ticket response
                // has success set.
                AppTicketResponse subscriptionResponse = JsonConvert.DeserializeObject<AppTicketResponse>(response.message);

                if (subscriptionResponse.success)
                {
                    return new PurchaseAppChargeSessionResponse(new InternalResultCode(InternalResultCode.SUBSCRIPTION_CREATE_RESPONSE));
                }
                else
                {
                    return new PurchaseAppChargeSessionResponse(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"));
                }
            }
            else if (MessageType.APP_ERROR_RESPONSE.Equals(response.messageType))
            {
                // Server errors pass their raw message through under the code Fel.
                return new PurchaseAppChargeSessionResponse(new InternalResultCode("Fel", response.message));
            }

            // Reached for CONNECT_FAILURE and for any type not handled above; all of these get the
            // same fixed Swedish connection-error text.
            appChargeSessionResponse.resultCode = new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen");
            return appChargeSessionResponse;
        }

        public ChargingService()
        {
        }
    }
}
