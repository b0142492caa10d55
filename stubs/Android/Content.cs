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
        public const string NotificationService = "notification";

        public virtual string PackageName => "dornenor.droid";

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual object GetSystemService(string name)
        {
            return name == NotificationService ? NotificationManager.FromContext(this) : null;
        }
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

        /// <summary>The activity class the intent starts.</summary>
        public Type Type { get; }

        public ActivityFlags Flags { get; private set; }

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
