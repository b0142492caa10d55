/*
 * Starts the Android app. It initialises Xamarin.Forms, takes the localization culture from the
 * device's UI language, registers the Android implementations of the shared services and only then
 * loads App. Later app links arrive through OnNewIntent.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using DorneNor.Shared;
using DorneNor.Shared.Standard;
using VersionAndBuildNumber.DependencyServices;
using VersionAndBuildNumber.Droid.DependencyServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DorneNor.Droid
{
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            Localization.Culture = CultureInfo.CurrentUICulture;

            // These are registered before LoadApplication so that App and its pages find them when
            // they ask DependencyService.
            DependencyService.Register<IAppVersionAndBuild, VersionAndBuild_Android>();
            DependencyService.Register<ILocalNotifier, LocalNotifier_Android>();
            DependencyService.Register<IKeyboardHelper, KeyboardHelper_Android>();
            DependencyService.Register<IListenToSmsRetriever, SmsRetriever_Android>();

            LoadApplication(new App());
        }

        // App links reach the running app here.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // Only an intent that carries data is passed on as an app link; any other intent goes
            // to the base alone.
            if (intent.DataString != null)
            {
                Xamarin.Forms.Application.Current.SendOnAppLinkRequestReceived(new Uri(intent.DataString));
            }
        }
    }
}
