// The phone stand-in: starts the app the way Android does (MainActivity.OnCreate on the UI thread),
// shows the screen as numbered text lines and takes the user's taps, typing and other actions.
// The console program (Program.cs) and the tests drive it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DorneNor.Server;
using DorneNor.Shared;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorneNor.Device
{
    public partial class Phone : IDisposable
    {
        static Backend server;
        readonly Looper looper = new Looper();
        readonly List<object> alerts = new List<object>();
        readonly List<Action> targets = new List<Action>();
        readonly List<Element> elements = new List<Element>();
        readonly Dictionary<Cell, Action> rows = new Dictionary<Cell, Action>();
        readonly List<string> lines = new List<string>();
        List<Page> shown = new List<Page>();
        readonly HashSet<Page> hooked = new HashSet<Page>();

        public static Backend Server { get { return server; } }
        public Droid.MainActivity Activity { get; private set; }
        public string Screen { get; private set; }
        public string LastSms { get; private set; }
        public List<Exception> Crashes { get; } = new List<Exception>();

        public Phone(string dataDir = null)
        {
            dataDir = dataDir ?? Environment.GetEnvironmentVariable("PHONE_DATA_DIR") ?? ".phone";
            Directory.CreateDirectory(dataDir);
            Environment.SetEnvironmentVariable("PHONE_DATA_DIR", dataDir);
            if (server == null && Environment.GetEnvironmentVariable("PARKING_API_URL") == null)
            {
                // The backend keeps its state in the phone's data folder: a restart finds it as it was.
                server = new Backend(Path.Combine(dataDir, "backend.json"));
                Environment.SetEnvironmentVariable("PARKING_API_URL", server.Url);
                server.Secret = Shared.Standard.Encryption.Decrypt(RequestSender.SECRET, RequestSender.PASS);
                server.Start();
            }
            if (server != null)
            {
                server.SmsSent += ReceiveSms;
            }
            var language = new CultureInfo("sv-SE");
            CultureInfo.DefaultThreadCurrentCulture = language;
            CultureInfo.DefaultThreadCurrentUICulture = language;
            looper.Crashed += e =>
            {
                Crashes.Add(e);
                Console.WriteLine("app crashed: " + e);
            };
            looper.Send(_ =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => alerts.Add(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => alerts.Add(args));
                Activity = new Droid.MainActivity();
                Activity.PerformCreate(null);
                Application.Current.PropertyChanging += DropModalPages;
                Application.Current.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                    {
                        ShowPages();
                    }
                };
            }, null);
            Settle();
        }

        public void Dispose()
        {
            if (server != null)
            {
                server.SmsSent -= ReceiveSms;
            }
            looper.Send(_ =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                PopupNavigation.Instance.PopupStack.ToList().ForEach(p => PopupNavigation.Instance.RemovePageAsync(p, false));
                // Switched off, the app's process ends, and with it its running timers.
                (Application.Current as App)?.timer?.Cancel();
                StartParkingView.estimatedTimer?.Cancel();
            }, null);
            looper.Stop();
        }

        void ReceiveSms(string msisdn, string text)
        {
            LastSms = text;
            Android.Util.Log.Info("SMS", text);
            // An SMS takes a few seconds to reach the phone: here two, counted from when the phone is
            // done with the request that sent it, so that a loaded machine does not make it come first.
            System.Threading.Tasks.Task.Run(() =>
            {
                Quiet(() => !looper.Idle || Xamarin.Android.Net.AndroidClientHandler.Pending > 0);
                Thread.Sleep(2000);
                looper.Post(__ => Android.App.Application.Context.SendBroadcast(new Android.Content.Intent(Droid.SmsRetriever_Android.SmsRetrievedAction).PutExtra(Droid.SmsRetriever_Android.ExtraSmsMessage, text)), null);
            });
        }

        // Runs one command of the phone and returns the screen after it.
        public string Do(string command)
        {
            var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Length > 0 ? words[0] : "";
            var wait = 0;
            looper.Send(_ =>
            {
                switch (verb)
                {
                    case "": break;
                    case "tap": Tap(Number(words)); break;
                    case "type": Type(Number(words), words.Length > 2 ? words[2] : ""); break;
                    case "pick": Pick(Number(words), int.Parse(words[2])); break;
                    case "slide": Slide(Number(words), double.Parse(words[2], CultureInfo.InvariantCulture)); break;
                    case "toggle": Toggle(Number(words)); break;
                    case "back": Back(); break;
                    case "answer": Answer(Number(words)); break;
                    case "map": TapMap(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture)); break;
                    case "link": Activity.PerformNewIntent(new Android.Content.Intent("android.intent.action.VIEW", words[1])); wait = 2500; break;
                    case "push": Push(command.Trim().Substring(4)); break;
                    default: throw new ArgumentException("unknown command: " + verb);
                }
            }, null);
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
            Settle();
            return Screen;
        }

        int Number(string[] words)
        {
            int n;
            if (words.Length < 2 || !int.TryParse(words[1], out n) || n < 1 || n > targets.Count)
            {
                throw new ArgumentException("no line " + (words.Length > 1 ? words[1] : ""));
            }
            return n;
        }

        // The number of the first line of the screen that contains the text (tests use it).
        public int Line(string text)
        {
            var i = lines.FindIndex(l => l.Contains(text));
            if (i < 0)
            {
                throw new ArgumentException("no line with '" + text + "' on the screen:\n" + Screen);
            }
            return i + 1;
        }

        // Waits until the screen shows the text, and returns the screen.
        public string WaitFor(string text, int milliseconds = 10000)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (!Screen.Contains(text) && DateTime.Now < until)
            {
                Thread.Sleep(100);
                Settle();
            }
            return Screen;
        }

        // As the platform does, a new main page comes without the modal pages of the one it replaces.
        static void DropModalPages(object sender, PropertyChangingEventArgs e)
        {
            var navigation = Application.Current.MainPage?.Navigation;
            if (e.PropertyName == nameof(Application.MainPage) && navigation != null)
            {
                while (navigation.ModalStack.Count > 0)
                {
                    navigation.PopModalAsync(false);
                }
            }
        }

        // Waits until the app has done what the last action started: the UI thread is idle and no
        // request is under way, for a while; then renders the screen.
        public void Settle()
        {
            Quiet(() => !looper.Idle || Xamarin.Android.Net.AndroidClientHandler.Pending > 0 || loading > 0 || looper.Run(Show));
            Screen = looper.Run(Render);
        }

        // Waits until the phone has not been busy for a while (at most 20 seconds).
        static void Quiet(Func<bool> busy)
        {
            var start = DateTime.Now;
            var quietSince = DateTime.Now;
            while ((DateTime.Now - start).TotalSeconds < 20)
            {
                Thread.Sleep(20);
                if (busy())
                {
                    quietSince = DateTime.Now;
                }
                else if ((DateTime.Now - quietSince).TotalMilliseconds > 300)
                {
                    break;
                }
            }
        }

        // Like Android's renderers, tells the pages that came on the screen and those that left it:
        // the main page or the top modal page, and the current page of each tab or navigation page
        // in it. Returns whether any changed.
        bool ShowPages()
        {
            var now = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main != null)
            {
                var modals = main.Navigation.ModalStack;
                for (var page = modals.Count > 0 ? modals.Last() : main; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                {
                    now.Add(page);
                }
            }
            // A tab chosen or a page pushed shows at once, as the renderers do.
            foreach (var container in now.Where(hooked.Add))
            {
                if (container is TabbedPage tabs)
                {
                    tabs.CurrentPageChanged += (sender, e) => ShowPages();
                }
                if (container is NavigationPage navigation)
                {
                    navigation.Pushed += (sender, e) => ShowPages();
                    navigation.Popped += (sender, e) => ShowPages();
                }
            }
            if (now.SequenceEqual(shown))
            {
                return false;
            }
            var left = shown.Except(now).ToList();
            shown = now;
            try
            {
                left.ForEach(page => page.SendDisappearing());
                now.ForEach(page => page.SendAppearing());
            }
            catch (Exception e)
            {
                Crashes.Add(e);
                Console.WriteLine("app crashed: " + e);
            }
            return true;
        }
    }
}
