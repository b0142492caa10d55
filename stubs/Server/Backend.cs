// Replacement backend: stands in for the parking API server that cannot be had here. It answers
// the app's AuthenticatedMessageRequest envelopes on loopback (POST /mspRequest), keeps its state
// in memory, seeded from seed.json, and computes every answer from the request and that state.
// Given a state file, it starts from that file when there is one and writes its state there after
// each message, so that a restart finds it as it was left.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorneNor.Server
{
    public partial class Backend
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Func<JObject, Answer>> handlers = new Dictionary<string, Func<JObject, Answer>>();
        // The offerings of each product type (REGULAR, LONG_TERM, CHARGING), registered by their areas.
        readonly Dictionary<string, Func<JObject, IEnumerable<JObject>>> offerings = new Dictionary<string, Func<JObject, IEnumerable<JObject>>>();
        readonly Dictionary<string, Action<HttpListenerContext>> pages = new Dictionary<string, Action<HttpListenerContext>>();
        readonly object stateLock = new object();
        readonly string stateFile;

        // The signing secret the app hands to createHash.
        public string Secret { get; set; }

        // While set, the backend answers every message 503 Service Unavailable, as in an outage.
        public bool Unavailable { get; set; }

        // While set, a message of this type gets its connection dropped unanswered, as when the
        // phone loses its network on the way.
        public string Unreachable { get; set; }

        public JObject Seed { get; }
        public string BaseUrl { get; }
        public string Url { get { return BaseUrl + "/mspRequest"; } }

        // An SMS the backend sends: (msisdn, text). The phone stand-in receives it when it runs in-process.
        public event Action<string, string> SmsSent;

        public Backend(string stateFile = null)
        {
            this.stateFile = stateFile;
            Seed = JObject.Parse(File.ReadAllText(File.Exists(stateFile) ? stateFile : Path.Combine(AppContext.BaseDirectory, "seed.json")));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            RegisterAccountHandlers();
            RegisterParkingHandlers();
            RegisterLongTermHandlers();
            RegisterChargingHandlers();
            RegisterPaymentHandlers();
        }

        // Each area's handlers, in Backend.<Area>.cs.
        partial void RegisterParkingHandlers();
        partial void RegisterLongTermHandlers();
        partial void RegisterChargingHandlers();
        partial void RegisterPaymentHandlers();

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod == "POST" && path == "/mspRequest")
                {
                    if (Unavailable)
                    {
                        Write(response, 503, "");
                        return;
                    }
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    var envelope = JObject.Parse(body);
                    if (Unreachable != null && (string)envelope["messageType"] == Unreachable)
                    {
                        // The listener sends the headers before it drops the connection: they
                        // promise a body that never comes, so the phone gets no answer.
                        response.ContentLength64 = 1;
                        response.Abort();
                        return;
                    }
                    if ((string)envelope["hash"] != Hash((string)envelope["clientId"], (string)envelope["message"]))
                    {
                        Log("refused " + envelope["messageType"] + ": wrong hash");
                        Write(response, 401, "{\"error\":\"UNAUTHORIZED\"}");
                        return;
                    }
                    var answer = Dispatch((string)envelope["messageType"], JObject.Parse((string)envelope["message"]));
                    Write(response, 200, JsonConvert.SerializeObject(new
                    {
                        ok = answer.Ok,
                        message = answer.Message is string text ? text : WithoutNulls(JToken.FromObject(answer.Message)).ToString(Formatting.None),
                        messageType = answer.MessageType
                    }));
                    return;
                }
                Action<HttpListenerContext> page;
                if (pages.TryGetValue(path, out page))
                {
                    page(context);
                    return;
                }
                Write(response, 404, "");
            }
            catch (Exception e)
            {
                Log("error: " + e);
                Write(response, 500, "");
            }
        }

        Answer Dispatch(string messageType, JObject message)
        {
            Log("<- " + messageType);
            Func<JObject, Answer> handler;
            if (!handlers.TryGetValue(messageType, out handler))
            {
                return Error("UNSUPPORTED_MESSAGE_TYPE", message);
            }
            try
            {
                lock (stateLock)
                {
                    var answer = handler(message);
                    Log("-> " + answer.MessageType);
                    Save();
                    return answer;
                }
            }
            catch (Exception e)
            {
                Log("error in " + messageType + ": " + e.Message);
                return Error("INTERNAL_SERVER_ERROR", message);
            }
        }

        void Save()
        {
            if (stateFile != null)
            {
                File.WriteAllText(stateFile, Seed.ToString());
            }
        }

        // A handler of a registered device's customer; other devices are answered UNAUTHORIZED.
        Func<JObject, Answer> ForCustomer(Func<JObject, JObject, Answer> handler)
        {
            return m => Customer(m) is JObject customer ? handler(m, customer) : Error("UNAUTHORIZED", m);
        }

        // The customer's company accounts, one of which the app lets the user choose.
        static Answer CompanyAccounts(IEnumerable<JToken> accounts)
        {
            return Ok("APP_COMPANY_ACCOUNTS_RESPONSE", new JObject
            {
                ["companyAccounts"] = new JArray(accounts.Select(a => new JObject { ["id"] = new JObject { ["uuid"] = a["accountId"] }, ["name"] = a["name"], ["noteOnPurchase"] = a["noteRequirement"] ?? "NO_NOTE" }))
            });
        }

        // Fields the backend has no value for are left out, as the app's classes expect.
        static JToken WithoutNulls(JToken token)
        {
            foreach (var property in token.SelectTokens("$..*").OfType<JValue>().Where(v => v.Type == JTokenType.Null && v.Parent is JProperty).Select(v => v.Parent).ToList())
            {
                property.Remove();
            }
            return token;
        }

        public string Hash(string clientId, string message)
        {
            var text = "clientId:" + clientId + "!message:" + message + "!" + Secret;
            using (var sha1 = SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        static void Write(HttpListenerResponse response, int status, string text, string contentType = "application/json")
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        static Answer Ok(string messageType, object message)
        {
            return new Answer { Ok = true, MessageType = messageType, Message = message };
        }

        // The envelope was handled (ok), its message is the error: the app reads the type and text.
        static Answer Error(string error, JObject request, string infoText = null)
        {
            return new Answer
            {
                Ok = true,
                MessageType = "APP_ERROR_RESPONSE",
                Message = new { error, requestId = (string)request["requestId"], messageType = error, infoText = infoText ?? error }
            };
        }

        public static void Log(string line)
        {
            Console.WriteLine("server: " + line);
        }

        public class Answer
        {
            public bool Ok;
            public string MessageType;
            public object Message;
        }
    }
}
