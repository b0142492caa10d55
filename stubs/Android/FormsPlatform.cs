// Plain stand-in for the Android Forms platform (part of the Xamarin.Forms.Platform.Android stand-in):
// what Forms.Init installs so that Xamarin.Forms runs without a renderer on the phone stand-in.
// The UI thread is the thread that calls Forms.Init; it must have a SynchronizationContext.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class FormsPlatform
    {
        static SynchronizationContext mainThread;
        // The UI thread of the phone whose work this is: what a phone's UI thread starts (its timers
        // too) goes back to that phone, and is dropped once that phone is switched off.
        static readonly AsyncLocal<SynchronizationContext> ownThread = new AsyncLocal<SynchronizationContext>();
        static SynchronizationContext MainThread { get { return ownThread.Value ?? mainThread; } }
        // Running timers, kept referenced so that the collector leaves them alone.
        static readonly System.Collections.Generic.HashSet<Timer> timers = new System.Collections.Generic.HashSet<Timer>();

        public static void Install()
        {
            mainThread = SynchronizationContext.Current ?? throw new InvalidOperationException("Forms.Init must run on a UI thread with a SynchronizationContext");
            ownThread.Value = mainThread;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        // Walks the app's tree once, then enables each element that is added to it and each main
        // page that is set later (after registration, log-in or log-out).
        public static void Attach(Application application)
        {
            Enable(application);
            application.DescendantAdded += EnablePlatform;
            application.PropertyChanged += EnableMainPage;
        }

        static void EnableMainPage(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                Enable(((Application)sender).MainPage);
            }
        }

        // Page.DisplayAlert and DisplayActionSheet only send their message when the page is enabled.
        static void EnablePlatform(object sender, ElementEventArgs e)
        {
            Enable(e.Element);
        }

        public static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Enable(child);
            }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired { get { return SynchronizationContext.Current != MainThread; } }
            /// <summary>
            /// Always Light here. Xamarin.Forms on Android follows the phone's night mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }
            public string RuntimePlatform { get { return Device.Android; } }

            public void BeginInvokeOnMainThread(Action action)
            {
                MainThread.Post(_ => action(), null);
            }

            public Ticker CreateTicker()
            {
                return new PhoneTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: case NamedSize.Caption: return 12;
                    case NamedSize.Medium: return 16;
                    case NamedSize.Large: return 20;
                    case NamedSize.Title: case NamedSize.Header: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                return new HttpClient().GetStreamAsync(uri, cancellationToken);
            }

            // The app's own storage: a folder in the phone's data folder (UriImageSource caches there).
            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                return new AppStore();
            }

            /// <summary>
            /// Only logs the address. On Android the URI is opened in the app that handles it, such
            /// as the browser.
            /// </summary>
            public void OpenUriAction(Uri uri)
            {
                global::Android.Util.Log.Info("Launcher", "open " + uri);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => MainThread.Post(__ =>
                {
                    if (!callback())
                    {
                        lock (timers)
                        {
                            timers.Remove(timer);
                        }
                        timer.Dispose();
                    }
                }, null), null, Timeout.Infinite, Timeout.Infinite);
                lock (timers)
                {
                    timers.Add(timer);
                }
                timer.Change(interval, interval);
            }

            public void QuitApplication()
            {
                global::Android.Util.Log.Info("Activity", "app closed");
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Every view measures 100 by 40 whatever its content and constraints. The Android
                // platform measures the native view instead.
                return new SizeRequest(new Size(100, 40));
            }
        }

        class PhoneTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                // Ticks every 16 ms from a thread-pool timer posted to the UI thread. Android
                // ticks on display frames.
                timer = new Timer(_ => MainThread.Post(__ => SendSignals(), null), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        class AppStore : IIsolatedStorageFile
        {
            readonly string root = Path.Combine(Environment.GetEnvironmentVariable("PHONE_DATA_DIR") ?? ".phone", "store");

            string Full(string path)
            {
                return Path.Combine(root, path);
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Full(path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Full(path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        // 360x640 dp at scale 3.
        class PhoneDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// The same size on every run. Android reports the real display.
            /// </summary>
            public override Size PixelScreenSize { get { return new Size(1080, 1920); } }
            public override Size ScaledScreenSize { get { return new Size(360, 640); } }
            public override double ScalingFactor { get { return 3; } }
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                // Empty, so Device.Styles keys such as TitleStyle or BodyStyle resolve to nothing.
                // On Android they come from the theme's text appearances.
                return new ResourceDictionary();
            }
        }
    }
}
