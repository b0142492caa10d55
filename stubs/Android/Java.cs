// Plain stand-in for Java.Lang.IllegalStateException (Mono.Android) and a working replacement for
// Xamarin.Android.Net.AndroidClientHandler, which hands everything on to HttpClientHandler.
using System;
using System.Net.Http;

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
    }
}
