// Plain stand-in for Firebase Cloud Messaging on the phone: the instance id with the phone's
// token, and the messaging service the phone hands a push message (RemoteMessage) to.
using Android.App;

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }

    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The phone's push token, fixed for this phone.</summary>
        public string Token => "phone-fcm-token";
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class RemoteMessage
    {
        private readonly Notification notification;

        /// <summary>A push message with a notification part, as the phone delivers it.</summary>
        public RemoteMessage(string title, string body)
        {
            notification = new Notification(title, body);
        }

        public Notification GetNotification()
        {
            return notification;
        }

        public class Notification
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }
}
