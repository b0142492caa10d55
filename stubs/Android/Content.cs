// Plain stand-in for Android.Content and Android.Content.PM (Mono.Android): the app's context,
// intents and the package manager, answering as the phone's installed app.
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        static readonly System.Collections.Generic.List<(BroadcastReceiver, IntentFilter)> receivers = new System.Collections.Generic.List<(BroadcastReceiver, IntentFilter)>();

        public const string NotificationService = "notification";

        public virtual string PackageName => "dornenor.droid";

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual object GetSystemService(string name)
        {
            return name == NotificationService ? NotificationManager.FromContext(this) : null;
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            receivers.Add((receiver, filter));
        }

        /// <summary>Hands the intent to each receiver registered for its action.</summary>
        public void SendBroadcast(Intent intent)
        {
            // Receivers run at once, inside this call. Android's SendBroadcast returns first and
            // runs OnReceive later on the main thread.
            foreach (var (receiver, filter) in receivers.ToArray())
            {
                if (filter.Action == intent.Action)
                {
                    receiver.OnReceive(this, intent);
                }
            }
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            Type = type;
        }

        public Intent(string action, string dataString = null)
        {
            Action = action;
            DataString = dataString;
        }

        public string Action { get; }

        public string DataString { get; }

        readonly System.Collections.Generic.Dictionary<string, string> extras = new System.Collections.Generic.Dictionary<string, string>();

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>The activity class the intent starts.</summary>
        public Type Type { get; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// Always null here, even after PutExtra. On Android it holds the extras put on the intent.
        /// </summary>
        public Bundle Extras { get; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Any package name gets version 1.0 (code 1). Android throws
            // PackageManager.NameNotFoundException for a package that is not installed.
            return new PackageInfo { PackageName = packageName, VersionName = "1.0", VersionCode = 1 };
        }
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }
}
