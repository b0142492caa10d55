/*
 * Builds and sends authenticated requests through chained extension calls: ExtendWith merges
 * name/value pairs into a body dictionary, GetVals turns an object's public properties into such
 * pairs, Body serializes a body into the request's message, and Send hashes and posts the request.
 * Send belongs at the end of a chain, because the hash is taken from the request as it stands at
 * that moment.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Threading.Tasks;
using System.Reflection;

namespace DorneNor.Shared
{
    public static class Extensions
    {
        /// <summary>
        /// Copies each public instance property of obj into root and overwrites keys that are
        /// already present; for example new { userId = 5 } sets root["userId"] to 5.
        /// </summary>
        public static Dictionary<string, object> ExtendWith
            (this Dictionary<string, object> root, object obj)
        {
            return ExtendWith(root, GetVals(obj));
        }

        public static Dictionary<string, object> ExtendWith
            (this Dictionary<string, object> obj, string name, object val)
        {
            IDictionary<string, object> dict = obj;
            dict[name] = val;
            return obj;
        }

        public static Dictionary<string, object> ExtendWith
            (this Dictionary<string, object> obj, IEnumerable<(string name, object val)> items)
        {
            IDictionary<string, object> dict = obj;
            foreach (var (name, val) in items)
                dict[name] = val;
            return obj;
        }

        /// <summary>
        /// Select is deferred, so values are read when the sequence is enumerated and reflect obj
        /// at that time.
        /// </summary>
        public static IEnumerable<(string name, object val)> GetVals(this object obj)
        {
            PropertyInfo[] props = obj.GetType().GetProperties(
                BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance);

            return props.Select(
                p => (name: p.Name, val: p.GetValue(obj)));
        }

        public static AuthenticatedMessageRequest Body(
            this AuthenticatedMessageRequest req, object body)
        {
            req.message = JsonConvert.SerializeObject(body, new JsonConverter[] { new StringEnumConverter() });
            return req;
        }

        public static Task<AuthenticatedMessageResponse> Send(
            this AuthenticatedMessageRequest req, string url = null)
        {

            var authService = new AuthenticationServiceImpl();
            req.hash = authService.createHash(req, Shared.Standard.Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS));
            return RequestSender.PostAsJson(url ?? RequestSender.URL, req);
        }
    }
}
