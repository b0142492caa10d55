// Plain stand-in for Android.App (Mono.Android): application, activity and service bases, their
// attributes, and notifications, which the notification manager shows in the phone's log.
using System;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Android.App
{
    public class Application
    {
        public static Context Context { get; } = new Context();
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>What the system does when it starts the activity: calls OnCreate.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>What the system does when an intent (an app link) reaches the running activity.</summary>
        public void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }
    }

    public class Service : Context
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        Immutable = 0x04000000
    }

    public sealed class PendingIntent
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        /// <summary>
        /// Context, request code and flags are ignored. Android throws IllegalArgumentException
        /// here when an app targeting API 31 or later gives neither Immutable nor Mutable.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent);
        }
    }

    public class Notification
    {
        public string Title { get; private set; }
        public string Text { get; private set; }

        public class Builder
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                return this;
            }

            public Notification Build()
            {
                return notification;
            }
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public class NotificationManager
    {
        private static readonly NotificationManager instance = new NotificationManager();

        public static NotificationManager FromContext(Context context)
        {
            return instance;
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        /// <summary>Shows the notification: its title and text go to the phone's log.</summary>
        public void Notify(int id, Notification notification)
        {
            // Each call adds a log line, whatever the id or channel. Android instead replaces a
            // shown notification that has the same id, and from API 26 drops one whose channel was
            // never created.
            Log.Info("Notification", "notification shown: " + notification.Title + " | " + notification.Text);
        }
    }
}
