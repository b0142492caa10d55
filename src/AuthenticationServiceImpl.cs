/*
 * Builds request hashes by ordering the parameters by key, joining them as key:value! pairs
 * followed by the secret, and passing that text to
 * MessageDigestHelper.createSha1ByteArrayFromMessage. createHash for an
 * AuthenticatedMessageRequest feeds only its message and clientId into that chain. A static table
 * pairs each message type with the service it belongs to.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DorneNor.Shared
{
    public class AuthenticationServiceImpl : AuthenticationService
    {
        /// <summary>
        /// Keyed by message type, so each type has one service while a service can own several
        /// types. It is filled once in the static constructor, and Add throws on a repeated type,
        /// which would make the type's initialization fail.
        /// </summary>
        private static readonly Dictionary<MessageType, MessageService> MATCHING_TYPE_AND_SERVICE_MAP = new Dictionary<MessageType, MessageService>();

        static AuthenticationServiceImpl()
        {
            // One way mapping.
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.ALLIANCE_CANCEL_REQUEST, MessageService.ALLIANCE);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.ALLIANCE_TICKET_REQUEST, MessageService.ALLIANCE);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.APP_TICKET_OFFERINGS_REQUEST, MessageService.APP);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.APP_TICKET_REQUEST, MessageService.APP);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.APP_DELIVERY_REPORT, MessageService.APP);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.CHECK_DEVICE_REQUEST, MessageService.APP);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.CONFIRM_DEVICE_REQUEST, MessageService.APP);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.M_VALIDATE_TICKET_ORDER_REQUEST, MessageService.M_VALIDATE);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.M_VALIDATE_TICKET_CANCEL_REQUEST, MessageService.M_VALIDATE);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.WHOLESALE_CANCEL_REQUEST, MessageService.WHOLESALE);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.WHOLESALE_TICKET_REQUEST, MessageService.WHOLESALE);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.CANCEL_WHOLESALE_AFTER_TIMEOUT_REQUEST, MessageService.WHOLESALE);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.ALLIANCE_CANCEL_RESPONSE, MessageService.M_TICKET);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.ALLIANCE_TICKET_RESPONSE, MessageService.M_TICKET);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.M_CODE_REQUEST, MessageService.M_CODE);
            MATCHING_TYPE_AND_SERVICE_MAP.Add(MessageType.M_CODE_RESPONSE, MessageService.M_CODE);
        }

        public bool authenticate(String userId, Dictionary<string, string> parameterValueMap, String hash)
        {
            return false;
        }

        public bool authenticate(AuthenticatedMessageRequest request)
        {
            return false;
        }

        /// <summary>
        /// The result depends only on the key and value content and the secret, not on the
        /// dictionary's enumeration order, because sortAndHash orders the keys first.
        /// </summary>
        public String createHash(Dictionary<string, string> parameterValueMap, String secret)
        {
            return this.sortAndHash(parameterValueMap, secret);
        }

        /// <summary>
        /// Example: message 'm', clientId 'c' and secret 's' give the text 'clientId:c!message:m!s'
        /// before hashing. A null message or clientId adds nothing between ':' and '!'.
        /// </summary>
        public String createHash(AuthenticatedMessageRequest request, String secret)
        {
            Dictionary<String, String> parameterValueMap = new Dictionary<String, String>();
            parameterValueMap.Add("message", request.message);
            parameterValueMap.Add("clientId", request.clientId);

            return this.createHash(parameterValueMap, secret);
        }

        private String sortAndHash(Dictionary<string, string> parameterValueMap, String secret)
        {


            var sortedMap = this.sortParameterValues(parameterValueMap);

            String stringToHash = this.createStringToHash(sortedMap, secret);

            return this.createHashFromString(stringToHash);
        }

        private String createHashFromString(String stringToHash)
        {



            String sha1Hash = MessageDigestHelper.createSha1ByteArrayFromMessage(stringToHash);

            return sha1Hash;

        }

        /// <summary>
        /// Every pair ends with '!' and the secret follows the last pair, so an empty map hashes
        /// just the secret.
        /// </summary>
        private String createStringToHash(SortedDictionary<string, string> sortedMap, String secret)
        {

            StringBuilder stringToHash = new StringBuilder();
            foreach (var a in sortedMap)
            {
                stringToHash.Append(a.Key).Append(":").Append(a.Value).Append("!");
            }
            stringToHash.Append(secret);
            return stringToHash.ToString();
        }

        /// <summary>
        /// Copies the entries into a SortedDictionary that uses the default string comparer. The
        /// source keys are already unique, so Add cannot meet a duplicate.
        /// </summary>
        private SortedDictionary<string, string> sortParameterValues(Dictionary<string, string> parameterValueMap)
        {

            var sortedMap = new SortedDictionary<string, string>();
            foreach (var a in parameterValueMap)
            {
                sortedMap.Add(a.Key, a.Value);
            }

            return sortedMap;
        }

        public void addHash(AuthenticatedMessageRequest request)
        {
        }
    }
}
