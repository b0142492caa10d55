// Working replacement for ModernHttpClient's NativeMessageHandler: the managed HttpClientHandler
// does the sending.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
