// The phone stand-in's screen: the top alert, popup, modal page or current tab page as one numbered
// line per visible element with its text, and the actions the user takes on those lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace DorneNor.Device
{
    public partial class Phone
    {
        Pin infoWindow;

        string Render()
        {
            targets.Clear();
            elements.Clear();
            rows.Clear();
            lines.Clear();
            var header = new List<string>();
            if (alerts.Count > 0)
            {
                RenderAlert(alerts[0], header);
            }
            else
            {
                var page = TopPage();
                header.Add("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title));
                Xamarin.Forms.Platform.Android.FormsPlatform.Enable(page);
                var tabs = Application.Current.MainPage as TabbedPage;
                if (tabs != null && page == Current(Application.Current.MainPage))
                {
                    foreach (var tab in tabs.Children)
                    {
                        Add((tab == tabs.CurrentPage ? "[flik*] " : "[flik] ") + tab.Title, tab, () => tabs.CurrentPage = tab);
                    }
                }
                foreach (var item in page.ToolbarItems)
                {
                    Add("[" + item.Text + "]", item, () => ((IMenuItemController)item).Activate());
                }
                Walk(page);
            }
            return string.Join("\n", header.Concat(lines.Select((l, i) => (i + 1).ToString().PadLeft(3) + ". " + l)));
        }

        int loading;
        readonly Dictionary<WebView, string> loaded = new Dictionary<WebView, string>();

        // The pages on the screen appear (ShowPages), and a WebView on the screen loads its URL when it
        // appears or its Source changes. True when something was started.
        bool Show()
        {
            var changed = ShowPages();
            foreach (var web in WebViews(TopPage()))
            {
                var url = (web.Source as UrlWebViewSource)?.Url;
                string last;
                if (!string.IsNullOrEmpty(url) && !(loaded.TryGetValue(web, out last) && last == url))
                {
                    loaded[web] = url;
                    Interlocked.Increment(ref loading);
                    Task.Run(() => Load(web, url));
                    changed = true;
                }
            }
            return changed;
        }

        static IEnumerable<WebView> WebViews(Element element)
        {
            return element is WebView web ? new[] { web } : ((IElementController)element).LogicalChildren.SelectMany(WebViews);
        }

        // Fetches the URL without following redirects by itself: Navigating for the URL and each
        // redirect (a handler may cancel), Navigated at the end. The phone reaches this machine only.
        async Task Load(WebView web, string url)
        {
            var result = WebNavigationResult.Success;
            try
            {
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    for (var hops = 0; hops < 10; hops++)
                    {
                        var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                        looper.Send(_ => web.SendNavigating(args), null);
                        if (args.Cancel)
                        {
                            return;
                        }
                        var uri = new Uri(url);
                        if (!uri.IsLoopback)
                        {
                            result = WebNavigationResult.Failure;
                            break;
                        }
                        var response = await client.GetAsync(uri);
                        if (response.Headers.Location == null)
                        {
                            result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                            break;
                        }
                        url = new Uri(uri, response.Headers.Location).ToString();
                    }
                }
                looper.Send(_ => web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, result)), null);
            }
            catch (Exception e) when (e is HttpRequestException || e is UriFormatException)
            {
                looper.Send(_ => web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Failure)), null);
            }
            finally
            {
                Interlocked.Decrement(ref loading);
            }
        }

        void RenderAlert(object alert, List<string> header)
        {
            if (alert is AlertArguments a)
            {
                header.Add("== Alert: " + a.Title);
                if (!string.IsNullOrEmpty(a.Message))
                {
                    header.Add(a.Message);
                }
                if (a.Accept != null)
                {
                    AddAnswer(a.Accept, () => a.SetResult(true));
                }
                AddAnswer(a.Cancel, () => a.SetResult(false));
            }
            else
            {
                var s = (ActionSheetArguments)alert;
                header.Add("== Val: " + s.Title);
                foreach (var button in (s.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null))
                {
                    AddAnswer(button, () => s.SetResult(button));
                }
            }
        }

        void AddAnswer(string text, Action answer)
        {
            lines.Add("[" + text + "]");
            targets.Add(() =>
            {
                alerts.RemoveAt(0);
                answer();
            });
        }

        static Page TopPage()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                return popups.Last();
            }
            var main = Application.Current.MainPage;
            var modals = main.Navigation.ModalStack;
            return Current(modals.Count > 0 ? modals.Last() : main);
        }

        static Page Current(Page page)
        {
            if (page is TabbedPage tabs && tabs.CurrentPage != null)
            {
                return Current(tabs.CurrentPage);
            }
            if (page is NavigationPage navigation && navigation.CurrentPage != null)
            {
                return Current(navigation.CurrentPage);
            }
            return page;
        }

        void Add(string text, Element element, Action action = null)
        {
            lines.Add(text);
            elements.Add(element);
            targets.Add(action ?? (() => TapAncestor(element)));
        }

        void Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var before = lines.Count;
            switch (element)
            {
                case Label label:
                    var text = Icons(label.FormattedText?.ToString() ?? label.Text);
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        Add(text.Trim(), label);
                    }
                    return;
                case Button button:
                    Add("[" + (string.IsNullOrEmpty(button.Text) ? (button.ImageSource as FileImageSource)?.File : Icons(button.Text)) + "]", button, () => Click(button));
                    return;
                case ImageButton imageButton:
                    Add("[bild]", imageButton, () => ((IButtonController)imageButton).SendClicked());
                    return;
                case Entry entry:
                    Add("<" + (entry.IsPassword ? "***" : entry.Text) + "> " + entry.Placeholder, entry);
                    return;
                case Editor editor:
                    Add("<" + editor.Text + "> " + editor.Placeholder, editor);
                    return;
                case SearchBar search:
                    Add("<" + search.Text + "> " + search.Placeholder, search);
                    return;
                case Switch toggle:
                    Add(toggle.IsToggled ? "(på)" : "(av)", toggle, () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case CheckBox check:
                    Add(check.IsChecked ? "[x]" : "[ ]", check, () => check.IsChecked = !check.IsChecked);
                    return;
                case Slider slider:
                    Add("reglage " + slider.Value + " (" + slider.Minimum + "-" + slider.Maximum + ")" + (slider.IsEnabled ? "" : " låst"), slider);
                    return;
                case Picker picker:
                    var items = picker.Items.Count > 0 ? picker.Items.Cast<object>() : (picker.ItemsSource ?? new object[0]).Cast<object>().Select(i => picker.ItemDisplayBinding == null ? i : DisplayOf(picker, i));
                    Add("väljare " + (picker.SelectedIndex >= 0 ? items.ElementAt(picker.SelectedIndex) : picker.Title) + ": " + string.Join(" | ", items.Take(12).Select((i, n) => n + "=" + i)) + (items.Count() > 12 ? " | ... (" + items.Count() + " val)" : ""), picker);
                    return;
                case WebView web:
                    // Only the URL is shown: the page that Load fetches is never rendered, so,
                    // unlike a WebView on a device, none of its text, links or form fields get
                    // lines or take taps.
                    Add("webb " + (web.Source as UrlWebViewSource)?.Url, web);
                    return;
                case ListView list:
                    WalkList(list);
                    return;
                case Map map:
                    var region = map.VisibleRegion?.Center;
                    Add("karta " + map.MapType + (region == null ? "" : " kring " + region.Value.Latitude.ToString("0.0000") + "," + region.Value.Longitude.ToString("0.0000")) + ", " + map.Pins.Count + " nålar", map);
                    foreach (var pin in map.Pins.ToList())
                    {
                        Add("• nål " + pin.Label + (string.IsNullOrEmpty(pin.Address) ? "" : " - " + pin.Address), map, () =>
                        {
                            infoWindow = pin;
                            pin.SendMarkerClick();
                        });
                        // A tapped pin shows its info window, which is tapped in its turn.
                        if (pin == infoWindow)
                        {
                            Add("[" + pin.Label + (string.IsNullOrEmpty(pin.Address) ? "" : " - " + pin.Address) + "]", map, pin.SendInfoWindowClick);
                        }
                    }
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child);
            }
            if (lines.Count == before && element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                Add("[" + (((view as Image)?.Source as FileImageSource)?.File ?? view.GetType().Name) + "]", view);
            }
        }

        // Icon glyphs shown by their names in the app's icon font.
        static readonly Dictionary<string, string> iconNames = typeof(DorneNor.Shared.FontAwesomeIcon.Icon).GetFields()
            .GroupBy(f => (string)f.GetValue(null)).ToDictionary(g => g.Key, g => "(" + g.First().Name + ")");

        static string Icons(string text)
        {
            return text == null ? null : string.Concat(text.Select(c => iconNames.TryGetValue(c.ToString(), out var name) ? name : c.ToString()));
        }

        static object DisplayOf(Picker picker, object item)
        {
            var holder = new Label { BindingContext = item };
            holder.SetBinding(Label.TextProperty, picker.ItemDisplayBinding);
            return holder.Text;
        }

        void WalkList(ListView list)
        {
            if (list.Header is Element header)
            {
                Walk(header);
            }
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    if (group.HeaderContent != null)
                    {
                        WalkCell(list, group.HeaderContent, null);
                    }
                    for (var i = 0; i < group.Count; i++)
                    {
                        var row = i;
                        var groupIndex = g;
                        WalkCell(list, group[i], () => list.NotifyRowTapped(groupIndex, row, group[row]));
                    }
                }
            }
            else
            {
                for (var i = 0; i < items.Count; i++)
                {
                    var row = i;
                    WalkCell(list, items[i], () => list.NotifyRowTapped(row, items[row]));
                }
            }
            if (list.Footer is Element footer)
            {
                Walk(footer);
            }
        }

        void WalkCell(ListView list, Cell cell, Action tap)
        {
            if (tap != null)
            {
                rows[cell] = tap;
            }
            switch (cell)
            {
                case TextCell text:
                    Add("• " + text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " - " + text.Detail), cell);
                    break;
                case ViewCell view when view.View != null:
                    var before = lines.Count;
                    Walk(view.View);
                    if (lines.Count == before)
                    {
                        Add("• rad", cell);
                    }
                    else
                    {
                        lines[before] = "• " + lines[before];
                    }
                    break;
            }
        }

        static void Click(Button button)
        {
            var controller = (IButtonController)button;
            controller.SendPressed();
            controller.SendReleased();
            controller.SendClicked();
        }

        // A line that is no control itself taps the row or the tappable view it stands in.
        void TapAncestor(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view)
                {
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count > 0)
                    {
                        taps.ForEach(t => t.SendTapped(view));
                        return;
                    }
                }
                if (e is Cell cell && rows.ContainsKey(cell))
                {
                    rows[cell]();
                    return;
                }
            }
            Console.WriteLine("phone: nothing happens on that line");
        }

        void Tap(int n)
        {
            targets[n - 1]();
        }

        void Answer(int n)
        {
            if (alerts.Count == 0)
            {
                throw new ArgumentException("no alert on the screen");
            }
            targets[n - 1]();
        }

        void Type(int n, string text)
        {
            switch (elements[n - 1])
            {
                // Completed is raised after every typed text, and the search button is pressed for
                // a SearchBar, while on a device these come only when the user presses the
                // keyboard's done or search key.
                case Entry entry: entry.Text = text; entry.SendCompleted(); break;
                case SearchBar search: search.Text = text; ((ISearchBarController)search).OnSearchButtonPressed(); break;
                case InputView input: input.Text = text; break;
                default: throw new ArgumentException("line " + n + " takes no text");
            }
        }

        void Pick(int n, int index)
        {
            if (elements[n - 1] is Picker picker)
            {
                picker.SelectedIndex = index;
                return;
            }
            throw new ArgumentException("line " + n + " is no picker");
        }

        void Slide(int n, double value)
        {
            if (elements[n - 1] is Slider slider)
            {
                if (!slider.IsEnabled)
                {
                    Console.WriteLine("phone: the slider does not move");
                    return;
                }
                var controller = (ISliderController)slider;
                // The value jumps to the target in one step, so ValueChanged fires once, where a
                // finger drag on a device passes through intermediate values between DragStarted
                // and DragCompleted.
                controller.SendDragStarted();
                slider.Value = value;
                controller.SendDragCompleted();
                return;
            }
            throw new ArgumentException("line " + n + " is no slider");
        }

        void Toggle(int n)
        {
            switch (elements[n - 1])
            {
                // The control flips even when IsEnabled is false, as it does when its line is
                // tapped, unlike a device, where a disabled Switch or CheckBox ignores taps.
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
                case CheckBox check: check.IsChecked = !check.IsChecked; break;
                default: throw new ArgumentException("line " + n + " is no switch");
            }
        }

        void Back()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                if (!popups.Last().SendBackButtonPressed())
                {
                    PopupNavigation.Instance.PopAsync();
                }
                return;
            }
            var main = Application.Current.MainPage;
            var modals = main.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals.Last().SendBackButtonPressed())
                {
                    main.Navigation.PopModalAsync();
                }
                return;
            }
            if (!main.SendBackButtonPressed())
            {
                // On Android an unhandled back on the root page leaves the app; here only the log
                // line is written and the same page stays on the screen.
                Android.Util.Log.Info("Activity", "app closed by back");
            }
        }

        void TapMap(double latitude, double longitude)
        {
            var map = elements.OfType<Map>().FirstOrDefault() ?? throw new ArgumentException("no map on the screen");
            // An open info window stays in place after a map tap here, while Google Maps closes it
            // when the map is tapped.
            map.SendMapClicked(new Position(latitude, longitude));
        }

        void Push(string text)
        {
            var parts = text.Split('|');
            // The messaging service is called directly, which Firebase does only while the app is
            // in the foreground; a notification message for an app in the background goes to the
            // system tray instead.
            new FCMClient.MyFirebaseMessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : ""));
        }
    }
}
