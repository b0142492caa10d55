/*
 * Talks to the backend through signed JSON messages. Each call fills a message with user and
 * device data from Settings and DependencyService, wraps it in an AuthenticatedMessageRequest,
 * hashes it and posts it through RequestSender. GetFullProfile uses the CreateRequest, Body, Send
 * extension chain, while UpdateCustomerDetails and getUserId build and hash the envelope by hand.
 * Replies are decoded from the JSON in their message field, and customer flags, fees and the user
 * id are written back into Settings, which the next request reads again. Error replies to the two
 * hand-built calls become result objects instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ModernHttpClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public class RestServiceBase
    {
        protected HttpClient client;

        public RestServiceBase()
        {
            client = new HttpClient(new NativeMessageHandler());
            // Caps buffered response content for this client at 256000 bytes; reading a larger
            // body through it fails.
            client.MaxResponseContentBufferSize = 256000;
        }

        /// <summary>
        /// Common body fields for requests built with Body. Each call gets a fresh requestId GUID,
        /// and any platform other than iOS is reported as Android.
        /// </summary>
        protected Dictionary<string, object> CreateBody()
        {
            var request = new Dictionary<string, object> {
                { "userId", Settings.UserId },
                { "deviceKey", Settings.ConfirmationCode },
                { "deviceId", Settings.DeviceId },
                { "msisdn", Settings.Msisdn },
                { "requestId", Guid.NewGuid().ToString() },
                { "platform", Device.RuntimePlatform.Equals("iOS") ? "iOS" : "Android" },
                { "osVersion", DependencyService.Get<VersionAndBuildNumber.DependencyServices.IAppVersionAndBuild>().GetOSVersion() },
                { "appVersionNumber", DependencyService.Get<VersionAndBuildNumber.DependencyServices.IAppVersionAndBuild>().GetVersionNumber() },
                { "appBuildNumber", DependencyService.Get<VersionAndBuildNumber.DependencyServices.IAppVersionAndBuild>().GetBuildNumber() }
            };
            return request;
        }

        /// <summary>
        /// Builds the envelope only; Body and Send set message and hash later. Its requestId is a
        /// separate GUID from the one in CreateBody.
        /// </summary>
        protected AuthenticatedMessageRequest CreateRequest(MessageType messageType, MessageService messageService = MessageService.APP)
        {

            var request = new AuthenticatedMessageRequest();
            request.clientId = RequestSender.CLIENT_ID;
            request.synchronous = true;

            request.messageService = messageService;
            request.messageType = messageType;
            request.requestId = Guid.NewGuid().ToString();
            return request;
        }

        public async Task<FullProfile> GetFullProfile()
        {
            var body = CreateRequest(MessageType.APP_CUSTOMER_DETAILS_REQUEST)
                .Body(CreateBody());
            
            // Send hashes with the key returned by Encryption.Decrypt and posts to the default
            // URL.
            var resp = await body.Send();
            // Any reply with ok false throws, using the reply's message text as the exception
            // message.
            if (!resp.ok)
            {
                throw new Exception(resp.message);
            }
            
            // The same JSON is read three times: as FullProfile, as User for the top-level
            // customer fields, and as InvoiceFees, whose InvoiceFeeConfiguration setters write the
            // fees straight into Settings when that key is present.
            var profile = JsonConvert.DeserializeObject<FullProfile>(resp.message);
            var currentUser = JsonConvert.DeserializeObject<User>(resp.message);

            // UpdateCustomerDetails sends these cached flags back.
            Settings.customerIsActive = currentUser.IsActive;
            Settings.customerIsLockedOut = currentUser.LockedOut;
            Settings.customerPassedCreditCheck = currentUser.passedCreditCheck;
            Settings.customerHasValidPaymentMethod = currentUser.customerHasValidPaymentMethod;
            Settings.userEmail = currentUser.emailAddress;
            Settings.hasPersonnummer = !string.IsNullOrEmpty(currentUser.PersonalIdentityNumber);
            var invoiceFeeConfiguration = JsonConvert.DeserializeObject<InvoiceFees>(resp.message);
            
            // The separately read User replaces whatever FullProfile.User held after
            // deserializing.
            profile.User = currentUser;
            return profile;
        }

        /// <summary>
        /// Stamps the request with device data and with the customer flags cached in Settings, so
        /// those flags come from the last profile or update reply rather than from the caller.
        /// </summary>
        public async Task<AppUpdateCustomerDetailResponse> UpdateCustomerDetails(AppUpdateCustomerDetailRequest appUpdateCustomerDetailsRequest)
        {
            appUpdateCustomerDetailsRequest.deviceKey = Settings.ConfirmationCode;
            appUpdateCustomerDetailsRequest.deviceId = Settings.DeviceId;
            appUpdateCustomerDetailsRequest.msisdn = Settings.Msisdn;
            appUpdateCustomerDetailsRequest.platform = Device.RuntimePlatform.Equals("iOS") ? "iOS" : "Android";
            appUpdateCustomerDetailsRequest.osVersion = DependencyService.Get<VersionAndBuildNumber.DependencyServices.IAppVersionAndBuild>().GetOSVersion();
            appUpdateCustomerDetailsRequest.appVersionNumber = DependencyService.Get<VersionAndBuildNumber.DependencyServices.IAppVersionAndBuild>().GetVersionNumber();
            appUpdateCustomerDetailsRequest.appBuildNumber = DependencyService.Get<VersionAndBuildNumber.DependencyServices.IAppVersionAndBuild>().GetBuildNumber();
            appUpdateCustomerDetailsRequest.isActive = Settings.customerIsActive;
            appUpdateCustomerDetailsRequest.isLockedOut = Settings.customerIsLockedOut;
            appUpdateCustomerDetailsRequest.passedCreditCheck = Settings.customerPassedCreditCheck;
            appUpdateCustomerDetailsRequest.requestId = Guid.NewGuid().ToString();

            var request = new AuthenticatedMessageRequest();
            request.clientId = RequestSender.CLIENT_ID;
            request.message = JsonConvert.SerializeObject(appUpdateCustomerDetailsRequest, new StringEnumConverter());
            request.synchronous = true;

            var authService = new AuthenticationServiceImpl();
            // The hash is taken at this point, before messageService and messageType are assigned.
            request.hash = authService.createHash(request, Shared.Standard.Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS));
            request.messageService = MessageService.APP;
            request.messageType = MessageType.APP_UPDATE_CUSTOMER_DETAILS_REQUEST;

            var response = await RequestSender.PostAsJson(RequestSender.URL, request);

            // There are four outcomes. A matching ok reply refreshes the Settings flags and
            // carries SUCCESS. A matching reply that is not ok takes messageType and infoText from
            // ErrorResult. APP_ERROR_RESPONSE takes the error field plus the raw message. Any
            // other type gets the code "Fel" with the raw message. All of these are returned
            // rather than thrown, so callers must check internalResultCode.
            if (MessageType.APP_UPDATE_CUSTOMER_DETAILS_RESPONSE.Equals(response.messageType))
            {
                if (response.ok)
                {
                    var customerDetailResponse = JsonConvert.DeserializeObject<AppUpdateCustomerDetailResponse>(response.message);
                    Settings.customerIsActive = customerDetailResponse.isActive;
                    Settings.customerIsLockedOut = customerDetailResponse.isLockedOut;
                    Settings.customerPassedCreditCheck = customerDetailResponse.passedCreditCheck;
                    Settings.customerHasValidPaymentMethod = customerDetailResponse.customerHasValidPaymentMethod;
                    // Overwrites any internalResultCode read from the reply with SUCCESS.
                    customerDetailResponse.internalResultCode = new InternalResultCode(InternalResultCode.SUCCESS);
                    return customerDetailResponse;
                }
                else
                {
                    var errorResult = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                    return new AppUpdateCustomerDetailResponse()
                    {
                        internalResultCode = new InternalResultCode(errorResult.messageType, errorResult.infoText)
                    };
                }
            }
            else if (MessageType.APP_ERROR_RESPONSE.Equals(response.messageType))
            {
                var errorResult = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                return new AppUpdateCustomerDetailResponse()
                {
                    internalResultCode = new InternalResultCode(errorResult.error, response.message)
                };
            }
            return new AppUpdateCustomerDetailResponse()
            {
                internalResultCode = new InternalResultCode("Fel", response.message)
            };
        }

        /// <summary>
        /// Make sure we have a valid userId, we will get a new userId from middleware if no customer is provisioned with current msisdn (should only happen after upgrade to 2.x app+middleware) 
        /// or there is no valid userId saved in local storage
        /// </summary>
        /// <returns></returns>
        public async Task<AppUserIdResponse> getUserId(AppRequest appUserIdRequest)
        {
            // Filled like UpdateCustomerDetails but without the customer flags; the caller's
            // object is modified in place.
            appUserIdRequest.deviceKey = Settings.ConfirmationCode;
            appUserIdRequest.deviceId = Settings.DeviceId;
            appUserIdRequest.msisdn = Settings.Msisdn;
            appUserIdRequest.platform = Device.RuntimePlatform.Equals("iOS") ? "iOS" : "Android";
            appUserIdRequest.osVersion = DependencyService.Get<VersionAndBuildNumber.DependencyServices.IAppVersionAndBuild>().GetOSVersion();
            appUserIdRequest.appVersionNumber = DependencyService.Get<VersionAndBuildNumber.DependencyServices.IAppVersionAndBuild>().GetVersionNumber();
            appUserIdRequest.appBuildNumber = DependencyService.Get<VersionAndBuildNumber.DependencyServices.IAppVersionAndBuild>().GetBuildNumber();
            appUserIdRequest.requestId = Guid.NewGuid().ToString();

            var request = new AuthenticatedMessageRequest();
            request.clientId = RequestSender.CLIENT_ID;
            request.message = JsonConvert.SerializeObject(appUserIdRequest, new StringEnumConverter());
            request.synchronous = true;

            var authService = new AuthenticationServiceImpl();
            request.hash = authService.createHash(request, Shared.Standard.Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS));
            request.messageService = MessageService.APP;
            request.messageType = MessageType.GET_USER_ID_REQUEST;

            var response = await RequestSender.PostAsJson(RequestSender.URL, request);

            // Settings.UserId changes only on a GET_USER_ID_RESPONSE whose status is OK, and that
            // response is returned whatever its status. Error and unexpected replies return
            // LOG_OUT with a result code built as in UpdateCustomerDetails.
            if (MessageType.GET_USER_ID_RESPONSE.Equals(response.messageType))
            {
                var userId = JsonConvert.DeserializeObject<AppUserIdResponse>(response.message);
                if (UserIdResponseStatus.OK.Equals(userId.status))
                {
                    Settings.UserId = userId.userId;
                }
                return userId;
            }
            else if (MessageType.APP_ERROR_RESPONSE.Equals(response.messageType))
            {
                var errorResult = JsonConvert.DeserializeObject<ErrorResult>(response.message);
                return new AppUserIdResponse()
                {
                    status = UserIdResponseStatus.LOG_OUT,
                    internalResultCode = new InternalResultCode(errorResult.error, response.message)
                };
            }
            // Reached for any message type other than the two above, including a null one.
            return new AppUserIdResponse()
            {
                status = UserIdResponseStatus.LOG_OUT,
                internalResultCode = new InternalResultCode("Fel", response.message)
            };
        }
    }

}
