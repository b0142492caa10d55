/*
 * Checks that the request hash is the Base64 SHA-1 of the UTF-8 text "clientId:…!message:…!"
 * followed by the secret. The assembly attribute runs all tests one at a time, since they share
 * static server, settings and log state.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using DorneNor.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorneNor.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void RequestHashIsSha1OfClientIdAndMessageWithSecret()
        {
            var request = new AuthenticatedMessageRequest { clientId = "C1", message = "{\"msisdn\":\"46701234567\"}" };
            var text = "clientId:C1!message:{\"msisdn\":\"46701234567\"}!s3cret";

            var hash = new AuthenticationServiceImpl().createHash(request, "s3cret");

            Assert.Equal(Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(text))), hash);
        }
    }
}
