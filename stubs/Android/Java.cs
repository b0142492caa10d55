// Plain stand-in for Java.Lang.IllegalStateException (Mono.Android) and a working replacement for
// Xamarin.Android.Net.AndroidClientHandler, which hands everything on to HttpClientHandler.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Java.Lang
{
    public class IllegalStateException : Exception
    {
    }
}

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        static int pending;

        /// <summary>Requests under way; the phone waits for them before it shows the screen.</summary>
        public static int Pending { get { return pending; } }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref pending);
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                Interlocked.Decrement(ref pending);
            }
        }
    }
}
