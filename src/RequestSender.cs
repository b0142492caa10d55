/*
 * Builds, signs and posts every request the parking app sends to its backend, and turns each reply
 * into a typed result for the caller. Each public method fills an app request from values kept in
 * Settings plus its own arguments, stamps device details through SetInformationsForAllRequests,
 * and serializes the request as JSON into the message of an AuthenticatedMessageRequest envelope.
 * The envelope is hashed with a secret decrypted from SECRET and PASS and posted to URL through
 * PostAsJson. The reply's messageType picks the branch: the expected type is deserialized from the
 * message text, while a connect failure or any other type becomes an error result with a fixed
 * user-facing text. getRegisterDeviceResult writes the phone number and a new device id into
 * Settings, and later requests read those values back. Ticket purchases and session starts make a
 * second round trip that reports delivery of the ticket.
 */
using DorneNor.Shared.Standard;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using VersionAndBuildNumber.DependencyServices;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// Holds shared connection settings as static fields. Every request method builds its own
    /// envelope and AuthenticationServiceImpl, so apart from Settings and the static fields no
    /// state is carried between calls.
    /// </summary>
    public class RequestSender
    {
        /// <summary>
        /// Company code put into the device registration and device confirmation requests; other
        /// requests take their company or division codes from arguments or ticket data instead.
        /// </summary>
        public static readonly string COMPANY_CODE = "MP";
        /// <summary>
        /// Client identifier copied into the clientId of every envelope, including the delivery
        /// reports sent after a ticket purchase.
        /// </summary>
        public static readonly string CLIENT_ID = "YOUR_CLIENT_ID";
        /// <summary>
        /// Kept only in encrypted form; each request decrypts it with PASS through
        /// Encryption.Decrypt and hands the plain value to createHash to sign that envelope.
        /// </summary>
        public static readonly string SECRET = "YOUR_ENCRYPTED_SECRET";
        /// <summary>
        /// Read once when the class is first used: the PARKING_API_URL environment variable wins,
        /// and a built-in address is used only when that variable is unset. Because the field is
        /// static readonly, changing the variable afterwards has no effect for the life of the
        /// process.
        /// </summary>
        public static readonly string URL = Environment.GetEnvironmentVariable("PARKING_API_URL") ?? "https://prod2.parkingapi.example/mspRequest";
        /// <summary>
        /// Key passed to Encryption.Decrypt together with SECRET; it has no other use in this
        /// class.
        /// </summary>
        public static readonly string PASS = "YOUR_PASSPHRASE";

    /// <summary>
    /// Creates a new PostHTTP for each call and returns its task without awaiting it, so any
    /// exception from PostAsync surfaces where the caller awaits. The methods here inspect the
    /// messageType of the returned response, including CONNECT_FAILURE, rather than catching
    /// exceptions.
    /// </summary>
    public static Task<AuthenticatedMessageResponse> PostAsJson(string url, AuthenticatedMessageRequest request)
    {
        PostHTTP post = new PostHTTP();
        return post.PostAsync(url, request);
    }

        /// <summary>
        /// Unlike the static settings, this is an instance field, so only instance methods send it;
        /// it is added to the purchased-tickets, history and offerings requests.
        /// </summary>
        public readonly string COMPANY_DIVISION_GROUP_CODE = "PARKING-APP";

        /// <summary>
        /// Registers this phone number with a freshly generated device id and returns the raw
        /// server envelope without checking its message type. The phone number and device id are
        /// stored in Settings, where every later request picks them up.
        /// </summary>
        public async Task<AuthenticatedMessageResponse> getRegisterDeviceResult(string phoneNumber)
        {
            RegisterDeviceRequest registerDeviceRequest = new RegisterDeviceRequest();
            registerDeviceRequest.msisdn = phoneNumber;

            // Called before serialization so the platform, OS and app version fields end up inside
            // the JSON message; called afterwards they would be set on the object but never sent.
            SetInformationsForAllRequests(registerDeviceRequest);

            // The "N" format gives 32 hexadecimal digits with no hyphens, unlike the request ids
            // elsewhere, which use the default hyphenated form.
            string deviceId = System.Guid.NewGuid().ToString("N");
            registerDeviceRequest.deviceId = deviceId;
            registerDeviceRequest.companyCode = COMPANY_CODE;

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            // Serialized without StringEnumConverter, so any enum fields go out as numbers here
            // and in the confirmation request, while the other requests send enum names.
            httpRequest.message = JsonConvert.SerializeObject(registerDeviceRequest);
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            // The hash is computed from the envelope as it stands at this point, with clientId,
            // message and synchronous set and messageService and messageType still unassigned;
            // every method keeps this same order, so the hash input is built the same way for each
            // request.
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.REGISTER_DEVICE_REQUEST;

            // Both values are saved before the post and kept whatever the server answers; calling
            // this again generates a new device id and overwrites the stored one.
            Settings.Msisdn = phoneNumber;
            Settings.DeviceId = deviceId;

            // ConfigureAwait(false) lets the rest of this method resume off the caller's
            // synchronization context; only this method does so, the others resume on the captured
            // context.
            return await PostAsJson(URL, httpRequest).ConfigureAwait(false);

        }

        /// <summary>
        /// Confirms the device with the code the user received, using the device id stored by
        /// getRegisterDeviceResult; if registration has not run, Settings.DeviceId is whatever
        /// value Settings holds. The raw envelope is returned for the caller to interpret.
        /// </summary>
        public async Task<AuthenticatedMessageResponse> sendConfirmDeviceRequest(string registrationCode)
        {
            ConfirmDeviceRequest confirmDeviceRequest = new ConfirmDeviceRequest();

            confirmDeviceRequest.companyCode = COMPANY_CODE;
            confirmDeviceRequest.deviceId = Settings.DeviceId;
            confirmDeviceRequest.registrationCode = registrationCode;

            // Stamped after the ticket fields and before serialization, so the device details are
            // included in the JSON.
            SetInformationsForAllRequests(confirmDeviceRequest);

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(confirmDeviceRequest);
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.APP_ACTIVATE_AND_LOGIN_REQUEST;
               // No check of messageType is made here; a CONNECT_FAILURE reply is passed back to
               // the caller unchanged.
               var response = await PostAsJson(URL, httpRequest);
              
                return response;
        }

        /// <summary>
        /// Asks for the user's purchased tickets and maps the reply to a
        /// GetPurchasedTicketsResponse carrying an InternalResultCode for success or failure.
        /// </summary>
        public async Task<GetPurchasedTicketsResponse> sendGetPurchasedTicketsRequest()
        {
            GetPurchasedTicketsResponse getPurchasedTicketsResponse;
            GetPurchasedTicketsRequest request = new GetPurchasedTicketsRequest();

            // The stored confirmation code travels as deviceKey together with the device id and
            // phone number; this trio identifies the device in every request after registration.
            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            request.msisdn = Settings.Msisdn;
            SetInformationsForAllRequests(request);
            request.companyDivisionGroupCode = COMPANY_DIVISION_GROUP_CODE;
            // Each call gets a new GUID as requestId, so two identical calls still send different
            // messages and hashes.
            request.requestId = System.Guid.NewGuid().ToString();
            // Restricts the reply to tickets that are still valid for parking.
            request.validParkingTicketsOnly = true;

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.APP_GET_PURCHASED_TICKETS_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);


            // The reply type picks the result: the expected response type is deserialized,
            // CONNECT_FAILURE gets a server-contact message, and any other type gets a generic
            // retrieval-failed message.
            if (MessageType.APP_GET_PURCHASED_TICKETS_RESPONSE.Equals(response.messageType)) {
                // Deserialization runs as a separate task and its continuation is scheduled on the
                // synchronization context current after the post completes;
                // TaskScheduler.FromCurrentSynchronizationContext throws when there is none, so
                // this method has to be awaited from a thread that has one, such as the UI thread.
                // If deserialization throws, t.Result rethrows it wrapped in an
                // AggregateException.
                var castResult = await Task.Factory.StartNew(() =>
                {
                    getPurchasedTicketsResponse = JsonConvert.DeserializeObject<GetPurchasedTicketsResponse>(response.message);
                    // The success code is set here on the client, overwriting whatever resultCode
                    // the JSON carried.
                    getPurchasedTicketsResponse.resultCode = new InternalResultCode(InternalResultCode.SUCCESS);
                    
                    return getPurchasedTicketsResponse;                    
                }).ContinueWith(t =>
                {

                    return t.Result;

                }, TaskScheduler.FromCurrentSynchronizationContext());

                return castResult;
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType)) {
                // Transport failure is reported with its own text so the user is told the server
                // could not be reached.
                return new GetPurchasedTicketsResponse(new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen."));
            }
            // Any other message type, such as an error reply from the server, falls through to
            // this generic text.
            return new GetPurchasedTicketsResponse(new InternalResultCode("Fel", "Kunde inte hämta dina pågående parkeringar. Kontrollera din internetanslutning och försök igen."));
            
        }

        /// <summary>
        /// Fetches a historical summary for the current user and maps the reply to an
        /// AppGetHistoricalSummaryForUserResponse.
        /// </summary>
        public async Task<AppGetHistoricalSummaryForUserResponse> sendGetHistoricalSummaryForUserRequest()
        {
            AppGetHistoricalSummaryForUserResponse appGetHistoricalSummaryForUserResponse;
            AppGetHistoricalSummaryForUserRequest request = new AppGetHistoricalSummaryForUserRequest();

            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            request.msisdn = Settings.Msisdn;
            SetInformationsForAllRequests(request);
            request.companyDivisionGroupCode = COMPANY_DIVISION_GROUP_CODE;
            request.requestId = System.Guid.NewGuid().ToString();

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.APP_GET_HISTORICAL_SUMMARY_FOR_USER_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);


            if (MessageType.APP_GET_HISTORICAL_SUMMARY_FOR_USER_RESPONSE.Equals(response.messageType))
            {
                // Same task and continuation pattern as the purchased-tickets request, with the
                // same need for a synchronization context.
                var castResult = await Task.Factory.StartNew(() =>
                {
                    appGetHistoricalSummaryForUserResponse = JsonConvert.DeserializeObject<AppGetHistoricalSummaryForUserResponse>(response.message);
                    // Success is set only when the reply names a user; with a null userId the
                    // resultCode keeps whatever the JSON held, which may be null, so callers
                    // should check both.
                    if (appGetHistoricalSummaryForUserResponse.userId != null) {
                        appGetHistoricalSummaryForUserResponse.resultCode = new InternalResultCode(InternalResultCode.SUCCESS);
                    }
                    return appGetHistoricalSummaryForUserResponse;
                }).ContinueWith(t =>
                {

                    return t.Result;

                }, TaskScheduler.FromCurrentSynchronizationContext());

                return castResult;
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                // Server unreachable; the other failures below use a separate text.
                return new AppGetHistoricalSummaryForUserResponse(new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen"));
            }
            return new AppGetHistoricalSummaryForUserResponse(new InternalResultCode("Fel", "Kunde inte hämta dina pågående parkeringar. Kontrollera din internetanslutning och försök igen"));

        }

        /// <summary>
        /// Requests the ticket offerings for a product type, optionally narrowed to one zone, and
        /// returns them wrapped with a result code.
        /// </summary>
        public async Task<AppOfferingsResponse> sendOfferingsRequest(string productType, string zoneCode = null)
        {

           
            AppOfferingsRequest request = new AppOfferingsRequest();
            request.productType = productType;
            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            // The current Firebase token goes with the request as fcmToken; it is read at call
            // time, so a token not yet issued is sent as whatever the instance holds then.
            request.fcmToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            request.msisdn = Settings.Msisdn;
            SetInformationsForAllRequests(request);

            // userId is sent only when one has been stored and is not empty, so an anonymous
            // device omits it rather than sending an empty value.
            if (Settings.UserId != null && !Settings.UserId.Equals("")) {
                request.userId = Settings.UserId;
            }            
            // Passed through as given; with the default null the request carries no specific zone.
            request.zoneCode = zoneCode;
            request.companyDivisionGroupCode = COMPANY_DIVISION_GROUP_CODE;
            request.requestId = System.Guid.NewGuid().ToString();

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.APP_TICKET_OFFERINGS_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);


            if (MessageType.APP_TICKET_OFFERINGS_RESPONSE.Equals(response.messageType))
            {

                Stopwatch watch1 = new Stopwatch();
                long totalListSortTime = 0;
                watch1.Start();

                var responseResult = await Task.Factory.StartNew(() =>
                {

                    // The message text is parsed into an offerings wrapper and only its
                    // appOfferings list is handed on.
                    AuthenticatedMessageResponseOfferings data = JsonConvert.DeserializeObject<AuthenticatedMessageResponseOfferings>(response.message);

                   
                        watch1.Stop();
                        totalListSortTime += watch1.ElapsedMilliseconds;
                        
                        // The list is passed through as parsed; if the JSON has no appOfferings,
                        // the success result carries a null list.
                        List<AppOffering> appOfferings = data.appOfferings;
                        return new AppOfferingsResponse(new InternalResultCode(InternalResultCode.SUCCESS), appOfferings);                    
                }).ContinueWith(t =>
                {

                    return t.Result;

                }, TaskScheduler.FromCurrentSynchronizationContext());

                // The offerings result is returned with a success code; no check on list size is
                // made.
                return responseResult;
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                // Server unreachable.
                return new AppOfferingsResponse(new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen"));
            }
            // Any other reply type falls through to this text about failing to load zones.
            return new AppOfferingsResponse(new InternalResultCode("Fel", "Kunde inte hämta zonerna. Kontrollera din internetanslutning och försök igen"));
        }
        /// <summary>
        /// Changes the stop time of the current ticket. It returns the deserialized server reply on
        /// success and null for every other reply type, CONNECT_FAILURE included, so callers must
        /// handle null.
        /// </summary>
        public async Task<UpdateStopTimeResponse> sendChangeTicketRequest(TicketData ticketData, bool isRegisterRequest = false)
        {
            UpdateStopTimeRequest request = new UpdateStopTimeRequest();

            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            request.fcmToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            request.msisdn = Settings.Msisdn;
            SetInformationsForAllRequests(request);

            // As in the offerings request, userId is added only when a non-empty one is stored.
            if (Settings.UserId != null && !Settings.UserId.Equals(""))
            {
                request.userId = Settings.UserId;
            }            
            request.registrationNumber = ticketData.registrationNumber;
            request.reserveMinutes = ticketData.reserveMinutes;
            // The ticket being changed is identified by the id kept in Settings.ticketIdSettings,
            // not by anything in ticketData.
            request.orderId = Settings.ticketIdSettings;
            request.requestId = System.Guid.NewGuid().ToString();


            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            // Uses the update-stop-time message type; sendTicketRequest can send this same type
            // when newTicket is false.
            httpRequest.messageType = MessageType.UPDATE_STOP_TIME_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);

            if (MessageType.UPDATE_STOP_TIME_RESPONSE.Equals(response.messageType))
            {
                // Returned as the server sent it; no result code is added on the client.
                UpdateStopTimeResponse data = JsonConvert.DeserializeObject<UpdateStopTimeResponse>(response.message);

                return data;
            }
            return null;
        }
        /// <summary>
        /// Buys a ticket or starts a parking session. The server can answer with many message
        /// types, and each is mapped to a PurchaseTicketResult; the ticket and session-start
        /// replies trigger a delivery report before the result is returned.
        /// </summary>
        public async Task<PurchaseTicketResult> sendTicketRequest(TicketData ticketData, bool isRegisterRequest = false, bool newTicket = true, int minutesBeforeExpirationToRemind = 15)
        {
            AppTicketRequest request = new AppTicketRequest();

            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            request.fcmToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            request.msisdn = Settings.Msisdn;
            SetInformationsForAllRequests(request);

            if (Settings.UserId != null && !Settings.UserId.Equals(""))
            {
                request.userId = Settings.UserId;
            }

            request.companyDivisionCode = ticketData.companyCode;
            request.orderCode = ticketData.orderCode;
            request.registrationNumber = ticketData.registrationNumber;
            request.reserveMinutes = ticketData.reserveMinutes;
            // Whether a payment subscription starts and which residential permit applies are
            // copied straight from ticketData.
            request.startPaymentSubscription = ticketData.startPaymentSubscription;
            request.residentialParkingPermitId = ticketData.residentialParkingPermitId;
            // onDuty comes from the stored work-related parking flag, not from ticketData.
            request.onDuty = Settings.isWorkRelatedParking;
            // Position comes from the static StartParkingView.gpsPosition, so that position must
            // already be set when this runs.
            request.latitude = StartParkingView.gpsPosition.Latitude;
            request.longitude = StartParkingView.gpsPosition.Longitude;
            request.orderChannelName = "APP";
            // A company account is referenced only when both the account and its id exist;
            // otherwise companyAccountId keeps its default and the purchase is not tied to an
            // account.
            if (ticketData.companyAccount != null && ticketData.companyAccount.id != null)
            {
                request.companyAccountId = ticketData.companyAccount.id.uuid;
            }
            // A note is sent only when it has more than one character: "AB" is sent, while "A", an
            // empty string or null are left out.
            if (ticketData.valueForNoteOnPurchase != null && ticketData.valueForNoteOnPurchase.Length > 1)
            {
                request.note = ticketData.valueForNoteOnPurchase;
            }
            // Session and parking time are added only for a normal purchase; with
            // isRegisterRequest true both are left at their defaults.
            if (!isRegisterRequest)
            {
                request.session = ticketData.session;
                request.parkingTime = ticketData.parkingTime;
            }
            // A fresh requestId is assigned last, after all ticket fields are filled in.
            request.requestId = System.Guid.NewGuid().ToString();       

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            // newTicket selects the message type: a new ticket request, or an update of the stop
            // time for an existing one.
            if (newTicket)
            {
                httpRequest.messageType = MessageType.APP_TICKET_REQUEST;
            }
            else
            {
                httpRequest.messageType = MessageType.UPDATE_STOP_TIME_REQUEST;
            }

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);

            // A delivered ticket: deserialize it, then send a delivery report; the user only gets
            // a success code once the report is acknowledged.
            if (MessageType.APP_TICKET_RESPONSE.Equals(response.messageType))
            {
                Stopwatch watch1 = new Stopwatch();
                long totalListSortTime = 0;
                watch1.Start();

                // Deserialization runs as a separate task with its continuation on the current
                // synchronization context, which must exist for this to work.
                AppTicketResponse appTicketResponse = await Task.Factory.StartNew(() =>
                {

                    AppTicketResponse result = JsonConvert.DeserializeObject<AppTicketResponse>(response.message);

                    
                        watch1.Stop();
                        totalListSortTime += watch1.ElapsedMilliseconds;
                    
                        return result;
                }).ContinueWith(t =>
                {

                    return t.Result;

                }, TaskScheduler.FromCurrentSynchronizationContext());

                // A null ticket after deserialization makes the whole method return null instead
                // of a result object, and no delivery report is sent.
                if (!validateTicket(appTicketResponse, ticketData.orderCode))
                {
                    return null;
                }

                // The delivery report refers to the ticket through the deliveryReportId the server
                // returned and tells the server it was received on this device.
                AppDeliveryReport deliveryReport = new AppDeliveryReport();

                deliveryReport.deliveryReportId = appTicketResponse.deliveryReportId;
                deliveryReport.ticketReceived = true;
                deliveryReport.deviceKey = Settings.ConfirmationCode;
                deliveryReport.deviceId = Settings.DeviceId;
                deliveryReport.msisdn = Settings.Msisdn;
                deliveryReport.requestId = System.Guid.NewGuid().ToString();

                // A new envelope is built for the report; it is hashed the same way, after
                // clientId, message and synchronous are set.
                httpRequest = new AuthenticatedMessageRequest();
                httpRequest.clientId = CLIENT_ID;

                Stopwatch watch2 = new Stopwatch();
                long totalListSortTime2 = 0;
                watch2.Start();

                httpRequest.message = JsonConvert.SerializeObject(deliveryReport, new StringEnumConverter());

                watch2.Stop();
                totalListSortTime2 += watch2.ElapsedMilliseconds;

                httpRequest.synchronous = true;
                // Reuses the AuthenticationServiceImpl created for the ticket request; the secret
                // is decrypted again for this second hash.
                httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
                httpRequest.messageService = MessageService.APP;
                httpRequest.messageType = MessageType.APP_DELIVERY_REPORT;


                // Second round trip; response now holds the reply to the delivery report, not the
                // ticket reply.
                response = await PostAsJson(URL, httpRequest);

                if (MessageType.APP_DELIVERY_REPORT_RESPONSE.Equals(response.messageType))
                {
                    // Both the ticket and its delivery report succeeded, so the ticket is returned
                    // with a success code.
                    return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.SUCCESS), appTicketResponse);
                }
                else
                {
                    // The report was not acknowledged; the ticket is still returned, paired with
                    // the server's error code and info text when they can be parsed.
                    try
                    {
                        ErrorResult result = JsonConvert.DeserializeObject<ErrorResult>(response.message);

                        // A parsed error without a messageType gives the generic unknown-error
                        // code instead.
                        if (result.messageType != null)
                        {
                            String message = result.infoText;
                            return new PurchaseTicketResult(new InternalResultCode(result.messageType, result.infoText), appTicketResponse);
                        }
                        else
                        {
                            return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"), appTicketResponse);
                        }
                    }
                    catch
                    {
                        return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"), appTicketResponse);
                    }
                }
            }
            else if (MessageType.APP_INFO_RESPONSE.Equals(response.messageType))
            {
                // An informational reply carries a messageType and infoText, which become the
                // result code; no ticket is attached.
                ErrorResult result = JsonConvert.DeserializeObject<ErrorResult>(response.message);

                if (result.messageType != null)
                {
                    String message = result.infoText;
                    return new PurchaseTicketResult(new InternalResultCode(result.messageType, result.infoText));
                }
                else
                {
                    return new PurchaseTicketResult(new InternalResultCode(result.messageType, result.infoText));
                }
            }
            else if (MessageType.RESERVE_FAILED_PERSONAL_IDENTITY_NUMBER_REQUIRED.Equals(response.messageType))
            {
                // The purchase needs a personal identity number; the server's code and text are
                // passed through so the caller can react to them.
                ErrorResult result = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                return new PurchaseTicketResult(new InternalResultCode(result.messageType, result.infoText));
            }
            else if (MessageType.RESERVE_FAILED_CARD_DENIED.Equals(response.messageType))
            {
                // The card was refused; the server's code and text are passed through unchanged.
                ErrorResult result = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                return new PurchaseTicketResult(new InternalResultCode(result.messageType, result.infoText));
            }
            else if (MessageType.APP_SESSION_START_RESPONSE.Equals(response.messageType))
            {
                Stopwatch watch1 = new Stopwatch();
                long totalListSortTime = 0;
                watch1.Start();

                // A started session is read as a StartSessionResult, parsed on the current thread
                // unlike the ticket reply.
                StartSessionResult result = JsonConvert.DeserializeObject<StartSessionResult>(response.message);

                
                    watch1.Stop();
                    totalListSortTime += watch1.ElapsedMilliseconds;
                
                // The session is treated as started only when infoText is present; with a null
                // infoText the unknown-error code is returned and no delivery report is sent.
                if (result.infoText != null)
                {
                    String message = result.infoText;
                    // The session reply is copied field by field into an AppTicketResponse so
                    // callers get the same ticket type as for a plain ticket purchase.
                    AppTicketResponse appTicketResponse = new AppTicketResponse();

                    appTicketResponse.priceInCents = result.priceInCents;
                    appTicketResponse.taxInCents = result.taxInCents;
                    appTicketResponse.mCodeNumber = result.mCodeNumber;
                    appTicketResponse.validFrom = result.validFrom;
                    appTicketResponse.validUntil = result.validUntil;
                    appTicketResponse.allowUpdateStopTime = result.allowUpdateStopTime;
                    appTicketResponse.showServiceFee = result.showServiceFee;
                    appTicketResponse.serviceFeeAmount = result.serviceFeeAmount;
                    appTicketResponse.serviceFeeVatAmount = result.serviceFeeVatAmount;

                    string responseMessage = response.message;
                    // Delivery report for the session, built and hashed the same way as the one
                    // for a ticket.
                    AppDeliveryReport deliveryReport = new AppDeliveryReport();
                    deliveryReport.deliveryReportId = result.deliveryReportId;
                    deliveryReport.ticketReceived = true;
                    deliveryReport.deviceKey = Settings.ConfirmationCode;
                    deliveryReport.deviceId = Settings.DeviceId;
                    deliveryReport.msisdn = Settings.Msisdn;
                    deliveryReport.requestId = System.Guid.NewGuid().ToString();

                    httpRequest = new AuthenticatedMessageRequest();
                    httpRequest.clientId = CLIENT_ID;
                    httpRequest.message = JsonConvert.SerializeObject(deliveryReport, new StringEnumConverter());
                    httpRequest.synchronous = true;
                    httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
                    httpRequest.messageService = MessageService.APP;
                    httpRequest.messageType = MessageType.APP_DELIVERY_REPORT;


                    // Second round trip; the result depends on whether this report is
                    // acknowledged.
                    response = await PostAsJson(URL, httpRequest);

                    if (MessageType.APP_DELIVERY_REPORT_RESPONSE.Equals(response.messageType))
                    {
                        // Unlike the ticket path, the success code here carries the session's
                        // infoText so the caller can show it.
                        return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.SUCCESS, result.infoText), appTicketResponse);
                    }
                    else
                    {
                        // Same error handling as for a ticket's delivery report: server code if
                        // parseable, unknown error otherwise, the ticket always attached.
                        try
                        {
                            ErrorResult result2 = JsonConvert.DeserializeObject<ErrorResult>(response.message);

                            if (result2.messageType != null)
                            {
                                return new PurchaseTicketResult(new InternalResultCode(result2.messageType, result2.infoText), appTicketResponse);
                            }
                            else
                            {
                                return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"), appTicketResponse);
                            }
                        }
                        catch
                        {
                            return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"), appTicketResponse);
                        }
                    }
                }
                else
                {
                    return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"));
                }
            }
            else if (MessageType.APP_REGISTRATION_RESPONSE.Equals(response.messageType))
            {
                // The purchase triggered a registration step; its status and message become the
                // result code.
                AppRegistrationResponse result = JsonConvert.DeserializeObject<AppRegistrationResponse>(response.message);

                if (result.status != null)
                {
                    PurchaseTicketResult ptr = new PurchaseTicketResult(new InternalResultCode(result.status, result.message));
                    // User name and password are copied only when the status equals
                    // REGISTRATION_COMPLETE_APP; any other status leaves them unset.
                    if (result.status == InternalResultCode.REGISTRATION_COMPLETE_APP)
                    {
                        ptr.password = result.password;
                        ptr.userName = result.userName;
                    }
                    return ptr;
                }
                else
                {
                    return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"));
                }
            }
            else if (MessageType.APP_SESSION_CANCELLED_RESPONSE.Equals(response.messageType))
            {
                // A cancelled session is reported with the SESSION_CANCELLED code and the server's
                // info text, or the unknown-error code when that text is missing.
                AppSessionCancelledResponse result = JsonConvert.DeserializeObject<AppSessionCancelledResponse>(response.message);

                if (result.infoText != null)
                {
                    return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.SESSION_CANCELLED, result.infoText));
                }
                else
                {
                    return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"));
                }
            }
            else if (MessageType.APP_COMPANY_ACCOUNTS_RESPONSE.Equals(response.messageType))
            {
                // The server asks which company account to use; a non-empty list is returned for
                // the caller to choose from, while a null or empty list counts as an unknown
                // error.
                AppCompanyAccountsResponse result = JsonConvert.DeserializeObject<AppCompanyAccountsResponse>(response.message);

                if (result.companyAccounts != null && result.companyAccounts.Count > 0)
                {
                    return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.COMPANY_ACCOUNTS_RESPONSE), result.companyAccounts);
                }
                else
                {
                    return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"));
                }
            }
            else if (MessageType.SUBSCRIPTION_CREATE_RESPONSE.Equals(response.messageType))
            {
                // A subscription reply is read as an AppTicketResponse and judged only by its
                // success flag; no ticket is attached to the result.
                AppTicketResponse result = JsonConvert.DeserializeObject<AppTicketResponse>(response.message);

                if (result.success)
                {
                    return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.SUBSCRIPTION_CREATE_RESPONSE));
                }
                else
                {
                    return new PurchaseTicketResult(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR, "Unknown error"));
                }

            }
            else if (MessageType.APP_ERROR_RESPONSE.Equals(response.messageType))
            {
                // The raw message text of an error reply is used directly as the user-facing info
                // text.
                return new PurchaseTicketResult(new InternalResultCode("Fel", response.message));
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                // Server unreachable.
                return new PurchaseTicketResult(new InternalResultCode("Fel", "Kontrollera din internetanslutning och försök igen"));
            }

            // Any reply type not handled above gets the same text as a connection failure.
            return new PurchaseTicketResult(new InternalResultCode("Fel", "Kontrollera din internetanslutning och försök igen"));

        }

        /// <summary>
        /// Asks for ongoing session info for one registration number. A matching reply is
        /// deserialized, a null result becomes NO_ONGOING_SESSION, and every other reply type
        /// becomes ERROR.
        /// </summary>
        public async Task<AppOngoingSessionInfoResponse> sendOngoingSessionInfoRequest(bool includeChargingSession = false, string registrationNbr = "")
        {
            AppOngoingSessionInfoResponse appOngoingSessionInfoResponse;

            // An empty string, the default, means use the stored registration number; null is not
            // accepted here because Length is read directly.
            if (registrationNbr.Length < 1) { 

            registrationNbr = Settings.RegistrationNbr;
            }

            AppOngoingSessionInfoRequest request = new AppOngoingSessionInfoRequest();
            request.msisdn = Settings.Msisdn;
            request.registrationNumber = registrationNbr;
            // includeChargingSessions asks the server to also report charging sessions; it is sent
            // as given.
            request.includeChargingSessions = includeChargingSession;
            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            request.requestId = System.Guid.NewGuid().ToString();
            SetInformationsForAllRequests(request);

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.APP_ONGOING_SESSION_INFO_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);


            if (MessageType.APP_ONGOING_SESSION_INFO_RESPONSE.Equals(response.messageType))
            {
                Stopwatch watch1 = new Stopwatch();
                long totalListSortTime = 0;
                watch1.Start();

                var responseResult = await Task.Factory.StartNew(() =>
                {

                    appOngoingSessionInfoResponse = JsonConvert.DeserializeObject<AppOngoingSessionInfoResponse>(response.message);

                    
                        watch1.Stop();
                        totalListSortTime += watch1.ElapsedMilliseconds;
                    
                    return appOngoingSessionInfoResponse;
                }).ContinueWith(t =>
                {

                    // A reply whose message deserializes to null, for example the JSON literal
                    // null, is turned into an explicit no-ongoing-session result instead of a null
                    // return.
                    return t.Result == null ? new AppOngoingSessionInfoResponse(ResultCode.NO_ONGOING_SESSION) : t.Result;

                }, TaskScheduler.FromCurrentSynchronizationContext());
                return responseResult;
            }       

            // CONNECT_FAILURE is not singled out here; it and every other unexpected type map to
            // ERROR.
            return new AppOngoingSessionInfoResponse(ResultCode.ERROR);
        }

        /// <summary>
        /// Same request type as the single-number query, but with no registration number set and a
        /// different message type, so the server answers for all of the user's vehicles.
        /// </summary>
        public async Task<ListOfOngoingSessionInfoResponse> sendOngoingSessionInfoRequestForAllRegNumbers(bool includeChargingSession = false)
        {
            ListOfOngoingSessionInfoResponse listOfOngoingSessionInfoResponse;
            AppOngoingSessionInfoRequest request = new AppOngoingSessionInfoRequest();
            request.msisdn = Settings.Msisdn;
            request.includeChargingSessions = includeChargingSession;
            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            request.requestId = System.Guid.NewGuid().ToString();
            SetInformationsForAllRequests(request);

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.APP_ONGOING_SESSIONS_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);

            if (MessageType.APP_ONGOING_SESSIONS_RESPONSE.Equals(response.messageType))
            {
                listOfOngoingSessionInfoResponse = JsonConvert.DeserializeObject<ListOfOngoingSessionInfoResponse>(response.message);
                // Success here is marked with the APP_INFO_RESPONSE code rather than SUCCESS, so
                // callers must compare against that code.
                listOfOngoingSessionInfoResponse.internalResultCode = new InternalResultCode(InternalResultCode.APP_INFO_RESPONSE);
                return listOfOngoingSessionInfoResponse;
            }
            

            // Every other reply type, connection failures included, gives UNKNOWN_ERROR.
            return new ListOfOngoingSessionInfoResponse(new InternalResultCode(InternalResultCode.UNKNOWN_ERROR));
        }

        /// <summary>
        /// Submits an application for a residential parking permit for one vehicle and division.
        /// Server errors for the age limit and for an existing permit get their own result codes.
        /// </summary>
        public async Task<AppResidentialParkingApplicationResponse> sendPermitApplicationRequest(string registrationNumber, string companyDivisionCode)
        {
            AppResidentialParkingApplicationResponse appResidentialParkingApplicationResponse;
            AppResidentialParkingApplicationRequest request = new AppResidentialParkingApplicationRequest();

            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            // No phone number is set on this request; only the device id, device key and stored
            // user id identify the applicant.
            SetInformationsForAllRequests(request);
            request.companyDivisionCode = companyDivisionCode;
            request.requestId = System.Guid.NewGuid().ToString();
            request.registrationNumber = registrationNumber;
            // userId is sent as stored, without the empty check other requests make, so an empty
            // or null stored id is sent as is.
            request.userId = Settings.UserId;

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.APP_RESIDENTIAL_PARKING_APPLICATION_REQUEST; 

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);


            if (MessageType.APP_RESIDENTIAL_PARKING_APPLICATION_RESPONSE.Equals(response.messageType))
            {
                var responseResult = await Task.Factory.StartNew(() =>
                {

                    appResidentialParkingApplicationResponse = JsonConvert.DeserializeObject<AppResidentialParkingApplicationResponse>(response.message);
                    // The success code is set on the client after deserialization.
                    appResidentialParkingApplicationResponse.internalResultCode = new InternalResultCode(InternalResultCode.SUCCESS);
                        
                    return appResidentialParkingApplicationResponse;
                }).ContinueWith(t =>
                {

                    return t.Result;

                }, TaskScheduler.FromCurrentSynchronizationContext());

                return responseResult;
            }    
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                return new AppResidentialParkingApplicationResponse(new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen."));
            }
            
            else if (MessageType.APP_ERROR_RESPONSE.Equals(response.messageType)) {
                // An error reply is parsed as AppErrorResponse; its error field is compared with
                // MessageType names, so the server must send the exact enum member name, such as
                // PERMIT_AGE_LIMIT_ERROR, for a specific code to be chosen.
                AppErrorResponse result = JsonConvert.DeserializeObject<AppErrorResponse>(response.message);
                if (result.error.Equals(MessageType.PERMIT_AGE_LIMIT_ERROR.ToString()))
                {
                    // Age limit: the permit can only be applied for from age 18.
                    return new AppResidentialParkingApplicationResponse(new InternalResultCode(InternalResultCode.PERMIT_AGE_LIMIT_ERROR, "Åldergränsen för att ansöka om tillstånd är 18 år."));
                }
                else if (result.error.Equals(MessageType.VALID_PERMIT_ALREADY_EXIST.ToString()))
                {
                    // The user already holds a valid permit or has an application in progress.
                    return new AppResidentialParkingApplicationResponse(new InternalResultCode(InternalResultCode.VALID_PERMIT_ALREADY_EXIST, "Du har redan ett giltigt tillstånd eller en pågående ansökan. Det är endast tillåtet att ha ett giltigt tillstånd per person."));
                }
                else
                {
                    // Any other error name gets a general send-failed text.
                    return new AppResidentialParkingApplicationResponse(new InternalResultCode("Fel", "Kunde inte skicka ansökan. Kontrollera din internetanslutning och försök igen"));
                }
            }
            else
            {
                return new AppResidentialParkingApplicationResponse(new InternalResultCode("Fel", "Kunde inte skicka ansökan. Kontrollera din internetanslutning och försök igen"));
            }
        }

        /// <summary>
        /// Submits a manual permit application that carries the user's motivation and an order code
        /// in addition to the fields of the ordinary application.
        /// </summary>
        public async Task<AppResidentialParkingApplicationResponse> sendManualApplicationRequest(string registrationNumber, string motivationForApproval, string orderCode, string companyDivisionCode)
        {
            AppResidentialParkingApplicationResponse appResidentialParkingApplicationResponse;
            AppResidentialParkingApplicationRequest request = new AppResidentialParkingApplicationRequest();
            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            SetInformationsForAllRequests(request);
            request.companyDivisionCode = companyDivisionCode;
            request.requestId = System.Guid.NewGuid().ToString();
            request.registrationNumber = registrationNumber;
            request.motivationForApproval = motivationForApproval;
            request.orderCode = orderCode;
            request.userId = Settings.UserId;

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.APP_RESIDENTIAL_PARKING_MANUAL_APPLICATION_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);


            // Unlike sendPermitApplicationRequest, error replies are not parsed here; anything
            // other than the expected type or CONNECT_FAILURE gets the generic text.
            if (MessageType.APP_RESIDENTIAL_PARKING_MANUAL_APPLICATION_RESPONSE.Equals(response.messageType))
            {
                var responseResult = await Task.Factory.StartNew(() =>
                {

                    appResidentialParkingApplicationResponse = JsonConvert.DeserializeObject<AppResidentialParkingApplicationResponse>(response.message);
                    appResidentialParkingApplicationResponse.internalResultCode = new InternalResultCode(InternalResultCode.SUCCESS);
                   
                    return appResidentialParkingApplicationResponse;
                }).ContinueWith(t =>
                {

                    return t.Result;

                }, TaskScheduler.FromCurrentSynchronizationContext());

                return responseResult;
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                return new AppResidentialParkingApplicationResponse(new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen"));
            }

            return new AppResidentialParkingApplicationResponse(new InternalResultCode("Fel", "Kunde inte skicka ansökan. Kontrollera din internetanslutning och försök igen"));

        }

        /// <summary>
        /// Cancels the automatic payment tied to a permit and returns only a result code.
        /// </summary>
        public async Task<InternalResultCode> sendSubscriptionCancelRequest(string permitId)
        {
            AppSubscriptionCancelRequest request = new AppSubscriptionCancelRequest();
            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            request.msisdn = Settings.Msisdn;
            SetInformationsForAllRequests(request);
            request.requestId = System.Guid.NewGuid().ToString();
            request.permitId = permitId;

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.SUBSCRIPTION_CANCEL_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);


            if (MessageType.SUBSCRIPTION_CANCEL_RESPONSE.Equals(response.messageType))
            {
                // The reply type alone is not enough: success also needs the envelope's ok flag,
                // and a false flag gives a text asking the user to try again if it still shows as
                // active.
                if (response.ok)
                {
                    return new InternalResultCode(InternalResultCode.SUCCESS);
                }
                else
                {
                    return new InternalResultCode("Fel", "Något gick fel när autobetalningen skulle avslutas. Försök igen om den fortfarande står som aktiv");
                }
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                return new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen");
            }
            return new InternalResultCode("Fel", "Kunde inte avsluta autobetalningen. Kontrollera din internetanslutning och försök igen");
        }

        /// <summary>
        /// Updates the subscription for a permit; the result follows the same type-then-ok-flag
        /// check as the cancel request.
        /// </summary>
        public async Task<InternalResultCode> sendSubscriptionUpdateRequest(string permitId)
        {
            AppSubscriptionUpdateRequest request = new AppSubscriptionUpdateRequest();
            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            request.msisdn = Settings.Msisdn;
            SetInformationsForAllRequests(request);

            request.requestId = System.Guid.NewGuid().ToString();
            request.permitId = permitId;

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.SUBSCRIPTION_UPDATE_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);


            if (MessageType.SUBSCRIPTION_UPDATE_RESPONSE.Equals(response.messageType))
            {
                if (response.ok)
                {
                    return new InternalResultCode(InternalResultCode.SUCCESS);
                }
                else
                {
                    return new InternalResultCode("Fel", "Något gick fel.");
                }
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                return new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen");
            }
            return new InternalResultCode("Fel", "Något gick fel. Kontrollera din internetanslutning och försök igen");
        }

        /// <summary>
        /// Moves an existing ticket from one registration number to another, identifying the ticket
        /// by its mCodeNumber.
        /// </summary>
        public async Task<InternalResultCode> sendChangeRegistrationNumberOnTicketRequest(string oldRegNbr, string newRegNbr, string ticketCode, string mCodeNumber)
        {
            AppChangeRegistrationNumberOnTicketRequest request = new AppChangeRegistrationNumberOnTicketRequest();

            request.deviceKey = Settings.ConfirmationCode;
            request.deviceId = Settings.DeviceId;
            request.msisdn = Settings.Msisdn;
            request.mCodeNumber = mCodeNumber;
            SetInformationsForAllRequests(request);
            request.requestId = System.Guid.NewGuid().ToString();
            request.oldRegistrationNumber = oldRegNbr;
            request.newRegistrationNumber = newRegNbr;
            // The ticketCode argument is sent in the request's zone field.
            request.zone = ticketCode;

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(request, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.APP_CHANGE_REGISTRATION_NUMBER_ON_TICKET_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);


            if (MessageType.APP_CHANGE_REGISTRATION_NUMBER_ON_TICKET_RESPONSE.Equals(response.messageType))
            {
                // Success needs both the matching reply type and a true ok flag.
                if (response.ok)
                {
                    return new InternalResultCode(InternalResultCode.SUCCESS);
                }
                else
                {
                    return new InternalResultCode("Fel", "Något gick fel vid ändring av registreringsnummer. Försök igen.");
                }
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                return new InternalResultCode("Fel", "Kunde inte kontakta servern. Kontrollera din internetanslutning och försök igen");
            }
            return new InternalResultCode("Fel", "Kunde inte avsluta autobetalningen. Kontrollera din internetanslutning och försök igen");
        }

        /// <summary>
        /// Asks the server for the price of parking in a zone for a period. Missing merchant or
        /// zone codes fall back to Settings, and the request is not sent at all if either is still
        /// empty.
        /// </summary>
        public async Task<AppPriceInfoResponse> GetAppPriceInfo(string merchantCode = null, string zoneCode = null, long endDate = 0L, bool session = true, string registrationNumber = null, bool newTicket = true)
        {
            AppPriceInfoRequest appPriceInfoRequest = new AppPriceInfoRequest();

            appPriceInfoRequest.deviceKey = Settings.ConfirmationCode;
            appPriceInfoRequest.deviceId = Settings.DeviceId;
            appPriceInfoRequest.msisdn = Settings.Msisdn;
            SetInformationsForAllRequests(appPriceInfoRequest);
            appPriceInfoRequest.requestId = System.Guid.NewGuid().ToString();
            // A null argument falls back to the stored value, while an empty string is kept and is
            // then caught by the completeness check below.
            appPriceInfoRequest.merchantCode = merchantCode == null ? Settings.ZoneCompanyCode : merchantCode;
            appPriceInfoRequest.zoneCode = zoneCode == null ? Settings.Zone : zoneCode;
            appPriceInfoRequest.registrationNumber = registrationNumber;
            // Marked as paid by a company only when a company account name is stored, that name is
            // not the localized private option, and a session has been started; any one missing
            // makes it false.
            appPriceInfoRequest.paidByCompany = Settings.CompanyAccountName != string.Empty && Settings.CompanyAccountName != Localization.Privat && Settings.SessionStarted;
            long newTickTime;
            // With endDate 0 the duration comes from Settings: a new ticket uses
            // ZoneSelectedMinutes starting now, an existing one uses ZoneSelectedMinutesTemp
            // starting at PreliminaryValidFrom.
            if (endDate == 0L)
            {
                if (newTicket)
                {
                    newTickTime = Settings.ZoneSelectedMinutes;
                    appPriceInfoRequest.startDate = System.DateTimeOffset.Now.ToUnixTimeMilliseconds();
                }
                else
                {
                    newTickTime = Settings.ZoneSelectedMinutesTemp;
                    appPriceInfoRequest.startDate = Settings.PreliminaryValidFrom;
                }
                // Minutes to milliseconds: 30 selected minutes give 30 × 60 × 1000 = 1,800,000.
                endDate = newTickTime * 60L * 1000L;
            }
            else
            {
                // A non-zero endDate argument is treated as a duration in milliseconds counted
                // from now, not as an absolute time.
                appPriceInfoRequest.startDate = System.DateTimeOffset.Now.ToUnixTimeMilliseconds();
            }

            // The end is always start plus duration: with start at T and endDate 1,800,000 the
            // request asks for T + 30 minutes.
            appPriceInfoRequest.endDate = appPriceInfoRequest.startDate + endDate;
            appPriceInfoRequest.session = session;

            // Checked after the fallbacks are applied, so the request fails early only when
            // neither the argument nor Settings supplied a value.
            if (string.IsNullOrEmpty(appPriceInfoRequest.zoneCode) || string.IsNullOrEmpty(appPriceInfoRequest.merchantCode))
            {
                AppPriceInfoResponse infoResponse = new AppPriceInfoResponse();
                infoResponse.internalResultCode = new InternalResultCode("Fel", "Incomplete request");
                return infoResponse;
            }
            

            AuthenticatedMessageRequest httpRequest = new AuthenticatedMessageRequest();
            httpRequest.clientId = CLIENT_ID;
            httpRequest.message = JsonConvert.SerializeObject(appPriceInfoRequest, new StringEnumConverter());
            httpRequest.synchronous = true;

            AuthenticationService service = new AuthenticationServiceImpl();
            httpRequest.hash = service.createHash(httpRequest, Encryption.Decrypt(SECRET, PASS));
            httpRequest.messageService = MessageService.APP;
            httpRequest.messageType = MessageType.APP_PRICE_INFO_REQUEST;

            AuthenticatedMessageResponse response = await PostAsJson(URL, httpRequest);
            // Created up front so that every error branch below can fill in a result code on an
            // otherwise empty response.
            AppPriceInfoResponse infoResponse2 = new AppPriceInfoResponse();
            

            if (MessageType.APP_PRICE_INFO_RESPONSE.Equals(response.messageType))
            {
                // Within the price reply, the ok flag decides between reading a price and reading
                // an ErrorResult whose code and text become the result.
                if (response.ok)
                {
                    infoResponse2 = JsonConvert.DeserializeObject<AppPriceInfoResponse>(response.message);
                    infoResponse2.internalResultCode = new InternalResultCode(InternalResultCode.SUCCESS);
                }
                else
                {
                    ErrorResult result = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                    infoResponse2.internalResultCode = new InternalResultCode(result.messageType, result.infoText);
                }
            }
            else if (MessageType.PURCHASE_DISALLOWED.Equals(response.messageType))
            {
                // Purchase not allowed: the server's code and text are passed through.
                ErrorResult result3 = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                infoResponse2.internalResultCode = new InternalResultCode(result3.messageType, result3.infoText);
            }
            else if (MessageType.MAX_PARKING_TIME_REACHED.Equals(response.messageType))
            {
                // The maximum parking time has been reached: the server's code and text are passed
                // through.
                ErrorResult result4 = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                infoResponse2.internalResultCode = new InternalResultCode(result4.messageType, result4.infoText);
            }
            else if (MessageType.CONNECT_FAILURE.Equals(response.messageType))
            {
                infoResponse2.internalResultCode = new InternalResultCode("Fel", "Kontrollera din internetanslutning och försök igen");
            }
            else
            {
                // Any other reply type gets the same text as a connection failure.
                infoResponse2.internalResultCode = new InternalResultCode("Fel", "Kontrollera din internetanslutning och försök igen");
            }
            return infoResponse2;
        }

        /// <summary>
        /// Accepts any non-null ticket response and rejects only null; sendTicketRequest returns
        /// null when this fails.
        /// </summary>
        private bool validateTicket(AppTicketResponse appTicketResponse, string orderCode)
        {
            if (appTicketResponse == null)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Stamps platform, OS version and app version and build onto any app request; every
        /// request method calls it before serializing.
        /// </summary>
        public static void SetInformationsForAllRequests(AppRequest request)
        {
            // Only an exact "iOS" runtime platform is reported as iOS; every other platform value
            // is reported as Android.
            request.platform = Device.RuntimePlatform.Equals("iOS") ? "iOS" : "Android";

            // Each value comes from the platform implementation of IAppVersionAndBuild resolved
            // through DependencyService, which is looked up once per value, so that implementation
            // must be registered before any request is sent.
            request.osVersion = DependencyService.Get<IAppVersionAndBuild>().GetOSVersion();
            request.appVersionNumber = DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber();
            request.appBuildNumber = DependencyService.Get<IAppVersionAndBuild>().GetBuildNumber();
        }
    }
}
