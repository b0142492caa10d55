/*
 * Android implementation of IAppVersionAndBuild that reports the app's version name, its numeric
 * version code and the OS release string.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using VersionAndBuildNumber.DependencyServices;

namespace VersionAndBuildNumber.Droid.DependencyServices
{
    public class VersionAndBuild_Android : IAppVersionAndBuild
    {
        private PackageInfo _appInfo;

        public VersionAndBuild_Android()
        {
            var context = Android.App.Application.Context;
            // Package info is read once at construction through the application context, so the
            // getters return cached values. Flags value 0 requests no extra sections.
            _appInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }

        public string GetVersionNumber()
        {
            return _appInfo.VersionName;
        }

        public string GetBuildNumber()
        {
            return _appInfo.VersionCode.ToString();
        }

        public string GetOSVersion()
        {
            return Build.VERSION.Release.ToString();
        }
    }
}
