// Plain stand-in for the SMS retriever of Google Play services: takes the SMS the phone stand-in
// broadcasts and hands its code to the app.
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using DorneNor.Shared;

namespace DorneNor.Droid
{
    public class SmsRetriever_Android : IListenToSmsRetriever
    {
        public const string SmsRetrievedAction = "com.google.android.gms.auth.api.phone.SMS_RETRIEVED";
        public const string ExtraSmsMessage = "com.google.android.gms.auth.api.phone.EXTRA_SMS_MESSAGE";

        static SmsReceiver receiver;

        public void ListenToSmsRetriever()
        {
            if (receiver == null)
            {
                receiver = new SmsReceiver();
                Application.Context.RegisterReceiver(receiver, new IntentFilter(SmsRetrievedAction));
            }
        }

        class SmsReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                var code = Regex.Match(intent.GetStringExtra(ExtraSmsMessage) ?? "", @"\b\d{4}\b");
                if (code.Success)
                {
                    Utilities.Notify(Events.SmsRecieved, code.Value);
                }
            }
        }
    }
}
