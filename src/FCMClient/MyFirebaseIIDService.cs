/*
 * Android service that receives Firebase instance ID refresh events. Each refresh reads the
 * current token, logs it and passes it to SendRegistrationToServer, which writes a fixed line to
 * the console.
 */
using System;
using Android.App;
using Firebase.Iid;
using Android.Util;
using FCMClient;
using System.Net.Http.Headers;
using System.Net.Http;

namespace FCMClient
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";
        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }
        void SendRegistrationToServer(string token)
        {
            Console.WriteLine("SendRegistrationToServer");
        }
    }
}
