using System;
using System.Collections.Generic;

namespace DorneNor.Shared
{
    /// <summary>
    /// Signs and checks the envelopes sent to the backend (see AuthenticationServiceImpl).
    /// </summary>
    public interface AuthenticationService
    {
        bool authenticate(String userId, Dictionary<string, string> parameterValueMap, String hash);

        bool authenticate(AuthenticatedMessageRequest request);

        String createHash(Dictionary<string, string> parameterValueMap, String secret);

        String createHash(AuthenticatedMessageRequest request, String secret);

        void addHash(AuthenticatedMessageRequest request);
    }
}
