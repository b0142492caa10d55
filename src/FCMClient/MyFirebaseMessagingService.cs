/*
 * Receives Firebase Cloud Messaging messages and shows each one's notification title and body as a
 * system notification that opens MainActivity when tapped. OnMessageReceived pulls out the two
 * strings and hands them to SendNotifications. SendNotifications builds the notification with or
 * without a channel, depending on the Android version. On Android 8.0 and later it registers the
 * channel named by CHANNEL_ID before posting, because notifications there must belong to a
 * channel.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Firebase.Messaging;
using DorneNor.Droid;

namespace FCMClient
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        static readonly string TAG = "FirebaseNotificationService";
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        public static string webContentList = "";
        public override void OnMessageReceived(RemoteMessage message) {
            Android.Util.Log.Debug(TAG, "OnMessageReceived");
            Console.WriteLine(message);
            base.OnMessageReceived(message);
           
            // GetNotification returns null for data-only messages, so reading Body would throw.
            // That exception, like any other, is written to the console and dropped, and no
            // notification is shown.
            try
            {
                SendNotifications(message.GetNotification().Body, message.GetNotification().Title);

            }
            catch (Exception e) {
                Console.WriteLine("Error:>>" + e);
            }
        }
        public void SendNotifications(string body,String Header)
        {
            Console.WriteLine("SendNotifications");
            // Android versions before 8.0 (O) have no notification channels, so this branch uses
            // the builder that takes no channel id.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                Console.WriteLine("case-if");
                var intent = new Intent(this, typeof(MainActivity));
                // ClearTop closes any activities sitting above an existing MainActivity in the
                // task when the notification is tapped.
                intent.AddFlags(ActivityFlags.ClearTop);
                var pendingIntentFlags = Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S ?
                       PendingIntentFlags.Immutable | PendingIntentFlags.OneShot : PendingIntentFlags.OneShot;
                // With OneShot, this pending intent can be sent only once.
                var pendingIntent = PendingIntent.GetActivity(this, 0, intent, pendingIntentFlags);
                Console.WriteLine(pendingIntent);
               
                var notificationBuilder = new Notification.Builder(this)
                                                    .SetContentTitle(Header)
                                                    .SetContentText(body)
                                                    .SetSmallIcon(Resource.Drawable.ZalreroConnectSmallIcon)
                                                    .SetAutoCancel(true)
                                                    .SetContentIntent(pendingIntent);
                var notificationManager = NotificationManager.FromContext(this);
                // Posting with id 0 means each new notification replaces the previous one if it is
                // still shown.
                notificationManager.Notify(0, notificationBuilder.Build());
            }
            else
            {
                Console.WriteLine("case-else");
                var intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                Console.WriteLine(intent.Extras);
                var pendingIntentFlags = Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S ?
                                                PendingIntentFlags.Immutable | PendingIntentFlags.OneShot : PendingIntentFlags.OneShot;
                var pendingIntent = PendingIntent.GetActivity(this, 0, intent, pendingIntentFlags);
                Console.WriteLine(pendingIntent);
                var notificationBuilder = new Android.App.Notification.Builder(this, CHANNEL_ID)
                                                         .SetContentTitle(Header)
                                                         .SetContentText(body)
                                                         .SetSmallIcon(Resource.Drawable.ZalreroConnectSmallIcon)
                                                         .SetAutoCancel(true)
                                                         .SetContentIntent(pendingIntent)
                                                         .SetChannelId(CHANNEL_ID);

                // High importance lets notifications on this channel make sound and appear as
                // heads-up banners.
                NotificationChannel notificationChannel = new NotificationChannel(CHANNEL_ID, "FCM Notifications", NotificationImportance.High)
				{ Description = "Firebase Cloud Messages appear in this channel" };



				NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                // Creating a channel whose id already exists does not add a second one, so
                // re-running this on every message keeps a single channel. It must run before
                // Notify for the notification to appear.
                notificationManager.CreateNotificationChannel(notificationChannel);
                notificationManager.Notify(0, notificationBuilder.Build());
            }


        }

    }
}
