/*
 * Posts an AuthenticatedMessageRequest as JSON and turns every outcome into an
 * AuthenticatedMessageResponse rather than throwing. A 200 reply is parsed from its body. Statuses
 * 408, 503 and all others become APP_ERROR_RESPONSE messages built by ErrorText, and each
 * increments Settings.ReviewCounterErrors. Exceptions become CONNECT_FAILURE with a plain-text
 * message and leave the counter unchanged.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DorneNor.Shared.Standard;
using Newtonsoft.Json;
using Xamarin.Android.Net;

namespace DorneNor.Shared
{
    public class PostHTTP
    {
        public PostHTTP() { }

        // An error of our own in the shape of the server's APP_ERROR_RESPONSE, which the callers parse.
        private static string ErrorText(string text)
        {
            return JsonConvert.SerializeObject(new ErrorResult { messageType = MessageType.APP_ERROR_RESPONSE.ToString(), error = "Fel", infoText = text });
        }

        public async Task<AuthenticatedMessageResponse> PostAsync(string url, AuthenticatedMessageRequest authenticatedMessageRequest)
        {

            Stopwatch watch1;
            long totalListSortTime;

            var responseStr = String.Empty;
            // A new handler and client are created for each call. The using declaration disposes
            // the client, and with it the handler, when the method returns.
            AndroidClientHandler handler = new AndroidClientHandler();
            using HttpClient client = new HttpClient(handler);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            // When these 30 seconds pass, HttpClient cancels with a TaskCanceledException. That
            // lands in the general catch as CONNECT_FAILURE, not in the 408 branch, which handles
            // only a 408 status sent by the server.
            client.Timeout = TimeSpan.FromSeconds(30);

            // StringEnumConverter sends messageService and messageType as their names rather than
            // as numbers.
            String json = JsonConvert.SerializeObject(authenticatedMessageRequest, new Newtonsoft.Json.Converters.StringEnumConverter());

            HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");
            responseStr = await content.ReadAsStringAsync();

            try
            {
                var response = await client.PostAsync(url, content);
                responseStr = await response.Content.ReadAsStringAsync();

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {

                    watch1 = new Stopwatch();
                    totalListSortTime = 0;
                    watch1.Start();

                    // The body is parsed on a thread-pool task. The continuation returns the
                    // parsed object through the synchronization context that is current at the
                    // call.
                    AuthenticatedMessageResponse authenticatedMessageResponse = await Task.Factory.StartNew(() =>
                    {
                        var res = JsonConvert.DeserializeObject<AuthenticatedMessageResponse>(responseStr);
                        watch1.Stop();
                        totalListSortTime += watch1.ElapsedMilliseconds;

                        return res;
                    }).ContinueWith((t) =>
                    {
                        return t.Result;
                    }, TaskScheduler.FromCurrentSynchronizationContext());



                    return authenticatedMessageResponse;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.RequestTimeout)
                {
                    Console.WriteLine("Timeout Exception");

                    Settings.ReviewCounterErrors += 1;

                    return new AuthenticatedMessageResponse(ok: false, message: ErrorText(Localization.TimeoutMessage), messageType: MessageType.APP_ERROR_RESPONSE);

                }
                else if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    Console.WriteLine("Service Unavailable");

                    Settings.ReviewCounterErrors += 1;

                    return new AuthenticatedMessageResponse(ok: false, message: ErrorText("Något är fel i systemet. Försök igen senare."), messageType: MessageType.APP_ERROR_RESPONSE);
                }

                // Every status other than 200, 408 and 503 reaches this point, for example 404 or
                // 500.
                Console.WriteLine("Something happened");

                Settings.ReviewCounterErrors += 1;

                return new AuthenticatedMessageResponse(ok: false, message: ErrorText("Något gick fel. Försök igen senare."), messageType: MessageType.APP_ERROR_RESPONSE);
            }
            catch (HttpRequestException httpEx)
            {
                // Kunde inte kontakta server
                Console.WriteLine("Error communicating with the server: " + httpEx.Message);

                // Unlike the ErrorText replies, this message is plain text rather than JSON, and
                // the error counter is not incremented.
                return new AuthenticatedMessageResponse(false, "Kontrollera din internetanslutning och försök igen", MessageType.CONNECT_FAILURE);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error communicating with the server: " + ex.Message);
                return new AuthenticatedMessageResponse(false, "Kontrollera din internetanslutning och försök igen", MessageType.CONNECT_FAILURE);
            }
        }
    }
}
