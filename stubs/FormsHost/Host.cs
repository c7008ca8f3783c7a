// Stands in for the Android device and its Xamarin.Forms platform: it starts the app as
// LoadApplication does (new App(), SendStart), shows pages as the renderers would (IsPlatformEnabled,
// SendAppearing / SendDisappearing as pages come and go), opens alerts and action sheets, loads web
// views, and turns the user's input (tap, type, pick, answer, back, a push, the camera, the
// network) into the events the platform raises. The app only ever starts at `new App()`.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using mivanor.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    /// <summary>An alert or action sheet open on the screen, waiting for one of its buttons.</summary>
    public class OpenAlert
    {
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public List<string> Buttons { get; } = new List<string>();
        internal Action<string> Press { get; set; }
        internal object Source { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder(Kind + ":");
            if (!string.IsNullOrEmpty(Title))
                sb.Append(" " + Title);
            if (!string.IsNullOrEmpty(Message))
                sb.Append((string.IsNullOrEmpty(Title) ? " " : " - ") + Message);
            foreach (string button in Buttons)
                sb.Append(" [" + button + "]");
            return sb.ToString();
        }
    }

    /// <summary>Input the screen can't take (no such element, a disabled button, no such alert button).</summary>
    public class InputException : Exception
    {
        public InputException(string message) : base(message)
        {
        }
    }

    public class Host : IDisposable
    {
        static readonly object subscriber = new object();
        static bool deviceReady;

        /// <summary>The host now running (the last one started).</summary>
        public static Host Current { get; private set; }

        /// <summary>After a command, the queue must stay empty this long for the app to count as idle.</summary>
        public TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(300);

        /// <summary>The longest a command waits for the app.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(20);

        public MainLoop Loop { get; private set; }
        public Application App { get; private set; }
        public bool HasQuit { get; private set; }

        /// <summary>Exceptions the app let through (on a phone each would stop the app).</summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        readonly List<OpenAlert> alerts = new List<OpenAlert>();
        readonly HashSet<OpenAlert> reportedAlerts = new HashSet<OpenAlert>();
        readonly List<Page> shown = new List<Page>();
        readonly Dictionary<WebView, string> webSource = new Dictionary<WebView, string>();
        readonly Dictionary<WebView, string> webText = new Dictionary<WebView, string>();
        readonly Dictionary<ItemsView, List<KeyValuePair<object, View>>> realized = new Dictionary<ItemsView, List<KeyValuePair<object, View>>>();
        HttpClient web = NewWebClient();
        int pendingLoads;
        int reportedLines;
        int shownLines;
        int depth;
        SynchronizationContext savedContext;

        /// <summary>Lines of what the device showed or did since this host started: toasts,
        /// notifications, dialled numbers, shares, opened URIs, clipboard text, crashes.</summary>
        public List<string> Lines
        {
            get
            {
                for (int attempt = 0; ; attempt++)
                {
                    try { return new List<string>(StandIn.Device.Lines); }
                    catch (ArgumentException) when (attempt < 5) { }
                }
            }
        }

        /// <summary>Alerts and action sheets now open, oldest first.</summary>
        public IReadOnlyList<OpenAlert> Alerts
        {
            get
            {
                SyncDeviceAlerts();
                return alerts.ToList();
            }
        }

        // ---- start and stop ----

        static void SetUpDevice()
        {
            if (deviceReady)
                return;
            deviceReady = true;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            DependencyService.Register<INotificationManager, NotificationManager>();
            DependencyService.Register<IServiceImei, ServiceImei>();
            DependencyService.Register<IScreenshotService, ScreenshotService>();
            DependencyService.Register<IOpenApp, OpenApp>();
            DependencyService.Register<IClearCookies, ClearCookies>();
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, OnActionSheet);
            // An app closing itself (Process.CloseMainWindow, which Mono turns into SIGTERM to its
            // own process) ends the app, as on the phone, and not the phone with it.
            var term = new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGTERM);
            new Thread(() => { while (term.WaitOne()) { term.Reset(); Current?.MarkQuit(); } }) { IsBackground = true }.Start();
        }

        /// <summary>Starts the app: new App(), then SendStart, and waits for it to settle.</summary>
        public void Start()
        {
            SetUpDevice();
            Current?.Close();
            Current = this;
            Loop = new MainLoop();
            ResetDevice();
            using (Enter())
            {
                App = new mivanor.App();
                App.SendStart();
            }
            Drain();
        }

        /// <summary>A phone whose app has just been launched: no lines, no alerts, and
        /// no push handler or AppCenter start left from an app that ran before.</summary>
        static void ResetDevice()
        {
            StandIn.Device.Lines.Clear();
            StandIn.Device.Alerts.Clear();
            typeof(Microsoft.AppCenter.Push.Push)
                .GetField(nameof(Microsoft.AppCenter.Push.Push.PushNotificationReceived), BindingFlags.Static | BindingFlags.NonPublic)
                ?.SetValue(null, null);
            typeof(Microsoft.AppCenter.AppCenter)
                .GetField("configured", BindingFlags.Static | BindingFlags.NonPublic)
                ?.SetValue(null, false);
        }

        internal void MarkQuit() => HasQuit = true;

        void Close()
        {
            Loop?.Close();
            if (Current == this)
                Current = null;
        }

        public void Dispose() => Close();

        // ---- the main thread ----

        sealed class Scope : IDisposable
        {
            readonly Host host;
            public Scope(Host host) { this.host = host; }
            public void Dispose() => host.Leave();
        }

        /// <summary>The calling thread acts as the phone's main thread until the scope ends.</summary>
        IDisposable Enter()
        {
            if (depth++ == 0)
            {
                savedContext = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(Loop.Context);
                Loop.Thread = Thread.CurrentThread;
            }
            return new Scope(this);
        }

        void Leave()
        {
            if (--depth == 0)
                SynchronizationContext.SetSynchronizationContext(savedContext);
        }

        void Crash(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            Crashes.Add(e);
            StandIn.Device.Add("crash: " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        /// <summary>Runs the main-thread queue until it has been empty for QuietPeriod and no
        /// async work begun on the main thread is still running (unless an alert waits for the
        /// user), at most MaxWait.</summary>
        public void Drain()
        {
            if (Loop == null)
                return;
            using (Enter())
            {
                var watch = Stopwatch.StartNew();
                var lastWork = TimeSpan.Zero;
                Settle();
                while (true)
                {
                    bool ran, timer = false;
                    try
                    {
                        ran = Loop.RunOne(out timer);
                    }
                    catch (Exception e)
                    {
                        Crash(e);
                        ran = true;
                    }
                    if (ran)
                    {
                        if (!timer)
                            lastWork = watch.Elapsed;
                        Settle();
                    }
                    if (HasQuit || watch.Elapsed >= MaxWait)
                        break;
                    if (ran)
                        continue;
                    bool busy = (Loop.Operations > 0 || pendingLoads > 0) && Alerts.Count == 0;
                    if (!busy && watch.Elapsed - lastWork >= QuietPeriod)
                        break;
                    Loop.Wait(20);
                }
            }
        }

        /// <summary>Runs what is queued now, without waiting.</summary>
        public void Pump()
        {
            if (Loop == null || HasQuit)
                return;
            using (Enter())
            {
                for (int count = 0; count < 1000; count++)
                {
                    bool ran;
                    try
                    {
                        ran = Loop.RunOne(out _);
                    }
                    catch (Exception e)
                    {
                        Crash(e);
                        ran = true;
                    }
                    if (!ran)
                        break;
                    Settle();
                }
            }
        }

        /// <summary>Runs one piece of input on the main thread, then waits for the app.</summary>
        void Act(Action action)
        {
            if (HasQuit)
                throw new InputException("the app is closed");
            using (Enter())
            {
                Pump();
                try
                {
                    action();
                }
                catch (InputException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Crash(e);
                }
            }
            Drain();
        }

        // ---- pages as the renderers show them ----

        /// <summary>The page the user sees: the top modal page or MainPage, then the current page
        /// of navigation and tabs, the detail of a flyout page (its flyout while presented).</summary>
        public Page TopPage => Chain().LastOrDefault();

        List<Page> Chain()
        {
            var chain = new List<Page>();
            Page page = RootPage();
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage nav: page = nav.CurrentPage; break;
                    case FlyoutPage flyout: page = flyout.IsPresented ? flyout.Flyout : flyout.Detail; break;
                    case TabbedPage tabs: page = tabs.CurrentPage; break;
                    case CarouselPage carousel: page = carousel.CurrentPage; break;
                    default: page = null; break;
                }
            }
            return chain;
        }

        Page RootPage()
        {
            if (App == null || Application.Current != App || App.MainPage == null)
                return null;
            var modals = App.MainPage.Navigation.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
        }

        /// <summary>Pages with a renderer on the screen now: the root and what it shows (both
        /// sides of a flyout page).</summary>
        List<Page> VisiblePages()
        {
            var list = new List<Page>();
            AddVisible(RootPage(), list);
            return list;
        }

        static void AddVisible(Page page, List<Page> list)
        {
            if (page == null || list.Contains(page))
                return;
            list.Add(page);
            switch (page)
            {
                case NavigationPage nav: AddVisible(nav.CurrentPage, list); break;
                case FlyoutPage flyout: AddVisible(flyout.Flyout, list); AddVisible(flyout.Detail, list); break;
                case TabbedPage tabs: AddVisible(tabs.CurrentPage, list); break;
                case CarouselPage carousel: AddVisible(carousel.CurrentPage, list); break;
            }
        }

        /// <summary>Brings the platform in step with the pages: appearing and disappearing, the
        /// platform enabled on what is shown, web views loaded, library alerts picked up.</summary>
        void Settle()
        {
            SyncDeviceAlerts();
            for (int round = 0; round < 100; round++)
            {
                var visible = VisiblePages();
                var gone = shown.LastOrDefault(p => !visible.Contains(p));
                if (gone != null)
                {
                    shown.Remove(gone);
                    Guard(gone.SendDisappearing);
                    continue;
                }
                var added = visible.FirstOrDefault(p => !shown.Contains(p));
                if (added != null)
                {
                    shown.Add(added);
                    EnablePlatform(added);
                    Guard(added.SendAppearing);
                    continue;
                }
                break;
            }
            foreach (var page in shown.ToList())
            {
                EnablePlatform(page);
                LoadWebViews(page);
            }
        }

        void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Crash(e);
            }
        }

        static void EnablePlatform(Element root)
        {
            if (root is VisualElement visual && !visual.IsPlatformEnabled)
                visual.IsPlatformEnabled = true;
            foreach (var element in root.Descendants().ToList())
            {
                if (element is VisualElement v && !v.IsPlatformEnabled)
                    v.IsPlatformEnabled = true;
            }
        }

        /// <summary>A CollectionView's item views, made from its template as its renderer does;
        /// kept while the item stays at its place.</summary>
        internal List<View> Realize(ItemsView view, List<object> items)
        {
            if (!realized.TryGetValue(view, out var old))
                old = new List<KeyValuePair<object, View>>();
            var now = new List<KeyValuePair<object, View>>();
            for (int i = 0; i < items.Count; i++)
            {
                object item = items[i];
                // A realized view is kept only while the same item sits at the same index, so an
                // item that moves, or an insertion near the top, gets fresh views from the
                // template for every row after it. The Android renderer instead builds views only
                // for the rows on the screen and recycles them as the user scrolls.
                if (i < old.Count && Equals(old[i].Key, item))
                {
                    now.Add(old[i]);
                    continue;
                }
                View content = null;
                DataTemplate template = view.ItemTemplate;
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, view);
                if (template != null)
                {
                    content = template.CreateContent() as View;
                    if (content != null)
                    {
                        content.BindingContext = item;
                        view.AddLogicalChild(content);
                    }
                }
                now.Add(new KeyValuePair<object, View>(item, content));
            }
            foreach (var pair in old)
            {
                if (pair.Value != null && !now.Any(n => n.Value == pair.Value))
                    view.RemoveLogicalChild(pair.Value);
            }
            realized[view] = now;
            return now.Select(n => n.Value).ToList();
        }

        // ---- web views ----

        static HttpClient NewWebClient() =>
            new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), UseCookies = true }) { Timeout = TimeSpan.FromSeconds(30) };

        internal void ClearWebCookies() => web = NewWebClient();

        internal string WebText(WebView view) => webText.TryGetValue(view, out string text) ? text : "";

        void LoadWebViews(Page page)
        {
            foreach (var view in page.Descendants().OfType<WebView>().ToList())
            {
                string key;
                switch (view.Source)
                {
                    case UrlWebViewSource url: key = "url:" + url.Url; break;
                    case HtmlWebViewSource html: key = "html:" + html.BaseUrl + "\n" + html.Html; break;
                    default: continue;
                }
                if (webSource.TryGetValue(view, out string loaded) && loaded == key)
                    continue;
                webSource[view] = key;
                var source = view.Source;
                if (source is UrlWebViewSource urlSource)
                {
                    webText[view] = "(loading)";
                    string address = urlSource.Url;
                    var loop = Loop;
                    var client = web;
                    pendingLoads++;
                    Task.Run(async () =>
                    {
                        string text;
                        var result = WebNavigationResult.Success;
                        try
                        {
                            // Only the page's HTML is fetched and its tags are stripped to plain
                            // text. Nothing is rendered and no script runs, unlike an Android
                            // WebView, so a page that builds its content with JavaScript shows
                            // little or nothing here.
                            text = StripTags(await client.GetStringAsync(address).ConfigureAwait(false));
                        }
                        catch (Exception e)
                        {
                            while (e.InnerException != null)
                                e = e.InnerException;
                            text = "(the page can't be loaded: " + e.Message + ")";
                            result = WebNavigationResult.Failure;
                        }
                        loop.Post(() =>
                        {
                            pendingLoads--;
                            if (!webSource.TryGetValue(view, out string current) || current != key)
                                return;
                            webText[view] = text;
                            view.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, address, result));
                        });
                    });
                }
                else
                {
                    var html = (HtmlWebViewSource)source;
                    webText[view] = StripTags(html.Html ?? "");
                    Loop.Post(() => view.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, html.BaseUrl ?? "about:blank", WebNavigationResult.Success)));
                }
            }
        }

        static string StripTags(string html)
        {
            string text = Regex.Replace(html, @"<(script|style)\b[\s\S]*?</\1\s*>", " ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<!--[\s\S]*?-->", " ");
            text = Regex.Replace(text, @"<[^>]*>", " ");
            text = WebUtility.HtmlDecode(text);
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        // ---- alerts ----

        static void OnAlert(Page page, AlertArguments args)
        {
            var host = Current;
            if (host == null)
                return;
            var alert = new OpenAlert { Kind = "alert", Title = args.Title, Message = args.Message, Source = args };
            if (args.Accept != null)
                alert.Buttons.Add(args.Accept);
            if (args.Cancel != null)
                alert.Buttons.Add(args.Cancel);
            alert.Press = text =>
            {
                host.alerts.Remove(alert);
                args.SetResult(args.Accept != null && text == args.Accept);
            };
            host.alerts.Add(alert);
        }

        static void OnActionSheet(Page page, ActionSheetArguments args)
        {
            var host = Current;
            if (host == null)
                return;
            var alert = new OpenAlert { Kind = "choose", Title = args.Title, Source = args };
            if (args.Buttons != null)
                alert.Buttons.AddRange(args.Buttons.Where(b => b != null));
            if (args.Destruction != null)
                alert.Buttons.Add(args.Destruction);
            if (args.Cancel != null)
                alert.Buttons.Add(args.Cancel);
            alert.Press = text =>
            {
                host.alerts.Remove(alert);
                args.SetResult(text);
            };
            host.alerts.Add(alert);
        }

        /// <summary>Library alerts (StandIn.Device.Alerts) join the open alerts in the order seen.</summary>
        void SyncDeviceAlerts()
        {
            var open = StandIn.Device.Alerts.ToList();
            alerts.RemoveAll(a => a.Source is StandIn.DeviceAlert d && !open.Contains(d));
            foreach (var device in open)
            {
                if (alerts.Any(a => a.Source == device))
                    continue;
                var alert = new OpenAlert { Kind = "alert", Title = device.Title, Message = device.Message, Source = device };
                alert.Buttons.AddRange(device.Buttons);
                alert.Press = text =>
                {
                    device.Answer?.Invoke(text);
                    StandIn.Device.Close(device);
                    alerts.Remove(alert);
                };
                alerts.Add(alert);
            }
        }

        // ---- the screen ----

        ScreenWalker Walk()
        {
            var walker = new ScreenWalker(this);
            var chain = Chain();
            foreach (var page in chain)
                walker.AddFieldNames(page);
            var top = chain.LastOrDefault();
            if (top == null)
                return walker;
            foreach (var page in chain)
            {
                foreach (var item in page.ToolbarItems)
                    walker.AddToolbarItem(item);
            }
            walker.Walk(top);
            return walker;
        }

        /// <summary>The flyout page whose drawer toggle the toolbar shows, if any.</summary>
        FlyoutPage DrawerToggle()
        {
            var chain = Chain();
            for (int i = 0; i < chain.Count - 1; i++)
            {
                if (chain[i] is FlyoutPage flyout && !flyout.IsPresented && chain[i + 1] == flyout.Detail)
                    return flyout;
            }
            return null;
        }

        /// <summary>The top page as text, with the open alerts.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            var top = TopPage;
            if (HasQuit)
                return "(the app is closed)";
            if (top == null)
                return "(nothing on the screen)";
            sb.AppendLine("== " + (string.IsNullOrEmpty(top.Title) ? "" : top.Title + " ") + "[" + top.GetType().Name + "] ==");
            var walker = Walk();
            var toolbar = walker.Items.Where(i => i.Kind == "toolbar").Select(i => "[" + i.Text + "]").ToList();
            if (DrawerToggle() != null)
                toolbar.Insert(0, "[menu]");
            if (toolbar.Count > 0)
                sb.AppendLine("toolbar: " + string.Join(" ", toolbar));
            foreach (var item in walker.Items)
            {
                if (item.Line != null)
                    sb.AppendLine(item.Line);
            }
            foreach (var alert in Alerts)
                sb.AppendLine(alert.ToString());
            return sb.ToString().TrimEnd('\n', '\r');
        }

        /// <summary>`show`: the screen with its open alerts, then the device lines since the last show.</summary>
        public string Show()
        {
            Pump();
            string screen = Screen();
            foreach (var alert in Alerts)
                reportedAlerts.Add(alert);
            var lines = Lines;
            string added = string.Join(Environment.NewLine, lines.Skip(shownLines));
            shownLines = lines.Count;
            reportedLines = Math.Max(reportedLines, lines.Count);
            return added.Length == 0 ? screen : screen + Environment.NewLine + added;
        }

        /// <summary>Puts a page of the test's own on the app's navigation: MainPage becomes a
        /// NavigationPage holding it. As on the phone, a new MainPage drops the modal pages of the old.</summary>
        public void Navigate(Page page) => Act(() =>
        {
            while (App.MainPage != null && App.MainPage.Navigation.ModalStack.Count > 0)
                App.MainPage.Navigation.PopModalAsync(false);
            App.MainPage = new NavigationPage(page);
        });

        /// <summary>Navigate, then show.</summary>
        public string Show(Page page)
        {
            Navigate(page);
            return Show();
        }

        /// <summary>What happened since the last report or show: new device lines and newly opened alerts.</summary>
        public string Report()
        {
            var sb = new StringBuilder(NewLines());
            foreach (var alert in Alerts)
            {
                if (reportedAlerts.Add(alert))
                {
                    if (sb.Length > 0)
                        sb.AppendLine();
                    sb.Append(alert);
                }
            }
            return sb.ToString();
        }

        string NewLines()
        {
            var lines = Lines;
            string added = string.Join(Environment.NewLine, lines.Skip(reportedLines));
            reportedLines = lines.Count;
            return added;
        }

        /// <summary>The first element shown with this x:Name (or, failing that, this text).</summary>
        public T Find<T>(string name) where T : class
        {
            using (Enter())
                return FindItem(name, i => i.Element is T)?.Element as T;
        }

        ScreenItem FindItem(string name, Func<ScreenItem, bool> filter = null)
        {
            // "NAME@N": NAME inside item N of a list, such as the + of the second photo.
            var at = Regex.Match(name, @"^(.+)@(\d+)$");
            if (at.Success && FindItem(at.Groups[1].Value, i => i.Index == int.Parse(at.Groups[2].Value) && (filter == null || filter(i))) is ScreenItem inItem)
                return inItem;
            var items = Walk().Items.Where(i => filter == null || filter(i)).ToList();
            return items.FirstOrDefault(i => i.Name == name)
                ?? items.FirstOrDefault(i => i.Kind != "item" && TextOf(i) == name)
                ?? items.FirstOrDefault(i => i.Kind != "item" && string.Equals(TextOf(i), name, StringComparison.OrdinalIgnoreCase))
                ?? items.FirstOrDefault(i => i.Kind == "item" && (string.Equals(i.Text, name, StringComparison.OrdinalIgnoreCase)
                    || i.Text.Split(new[] { " | " }, StringSplitOptions.None).Any(part => string.Equals(part, name, StringComparison.OrdinalIgnoreCase))));
        }

        static string TextOf(ScreenItem item)
        {
            switch (item.Element)
            {
                case Button b: return b.Text;
                case Label l: return ScreenWalker.LabelText(l);
                default:
                    string text = item.Text ?? "";
                    return text.StartsWith("[") && text.EndsWith("]") ? text.Substring(1, text.Length - 2) : text;
            }
        }

        ScreenItem Need(string name, Func<ScreenItem, bool> filter = null)
        {
            return FindItem(name, filter) ?? throw new InputException("no \"" + name + "\" on the screen");
        }

        // ---- input ----

        /// <summary>`type NAME TEXT`: text typed into an Entry, Editor or SearchBar, or a date
        /// (yyyy-MM-dd) chosen in a DatePicker.</summary>
        public void Type(string name, string text) => Act(() =>
        {
            var item = Need(name, i => i.Element is InputView || i.Element is DatePicker);
            if (item.Element is DatePicker date)
            {
                if (!date.IsEnabled || !DateTime.TryParseExact(text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime day))
                    throw new InputException(name + " can't take the date \"" + text + "\"");
                date.Date = day;
                return;
            }
            var input = (InputView)item.Element;
            if (!input.IsEnabled || input.IsReadOnly)
                throw new InputException(name + " can't be typed into");
            // Text is set once to the whole string, so TextChanged fires a single time and
            // Completed (Entry) and SearchButtonPressed (SearchBar) are never raised. Typing on
            // the device changes Text key by key.
            input.Text = text;
        });

        /// <summary>`tap NAME`: a button, toolbar item, switch or check box, an element with a tap
        /// gesture (or inside one), or a list item; `tap NAME@N` one inside list item N.</summary>
        public void Tap(string name) => Act(() =>
        {
            var item = FindItem(name);
            if (item == null && string.Equals(name, "menu", StringComparison.OrdinalIgnoreCase) && DrawerToggle() is FlyoutPage flyout)
            {
                flyout.IsPresented = true;
                return;
            }
            if (item == null)
                throw new InputException("no \"" + name + "\" on the screen");
            switch (item.Element)
            {
                case ToolbarItem toolbar:
                    if (!toolbar.IsEnabled)
                        throw new InputException(name + " is disabled");
                    ((IMenuItemController)toolbar).Activate();
                    return;
                case Button button:
                    if (!button.IsEnabled)
                        throw new InputException(name + " is disabled");
                    // Only SendClicked runs here, which executes the Command and raises Clicked.
                    // On the device the touch also raises Pressed and Released as the finger goes
                    // down and up.
                    button.SendClicked();
                    return;
                case ImageButton imageButton:
                    if (!imageButton.IsEnabled)
                        throw new InputException(name + " is disabled");
                    // As for Button: Clicked and the Command run, but Pressed and Released are not
                    // raised, unlike a touch on the device.
                    imageButton.SendClicked();
                    return;
                case Switch toggle when toggle.IsEnabled:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
                case CheckBox check when check.IsEnabled:
                    check.IsChecked = !check.IsChecked;
                    return;
            }
            for (var element = item.Element as Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is View view)
                {
                    // A disabled view ends the tap with an InputException here, where the device
                    // simply ignores the touch.
                    if (!view.IsEnabled)
                        throw new InputException(name + " is disabled");
                    // Only the first TapGestureRecognizer of the view fires, whatever its
                    // NumberOfTapsRequired. On the device, a single tap fires every recognizer of
                    // the view that asks for one tap and none that wait for more.
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        tap.SendTapped(view);
                        return;
                    }
                }
                if (item.List != null && element == item.ItemRoot)
                {
                    SelectItem(item.List, item.Index, name);
                    return;
                }
            }
            throw new InputException("nothing to tap at \"" + name + "\"");
        });

        /// <summary>`pick NAME INDEX`: a picker's entry, or a list, collection or carousel item.</summary>
        public void Pick(string name, int index) => Act(() =>
        {
            var item = Need(name, i => i.Kind != "item" && (i.Element is Picker || i.Element is ListView || i.Element is ItemsView
                || i.Element?.GetType().GetProperty("SelectedIndex")?.PropertyType == typeof(int)));
            if (item.Element is Picker picker)
            {
                if (!picker.IsEnabled)
                    throw new InputException(name + " is disabled");
                if (index < 0 || index >= picker.Items.Count)
                    throw new InputException(name + " has no entry " + index);
                picker.SelectedIndex = index;
                return;
            }
            SelectItem(item.Element, index, name);
        });

        void SelectItem(object list, int index, string name)
        {
            switch (list)
            {
                case ListView listView:
                {
                    var cells = listView.TemplatedItems;
                    if (listView.IsGroupingEnabled || index < 0 || index >= cells.Count)
                        throw new InputException(name + " has no item " + index);
                    listView.NotifyRowTapped(index, cells[index]);
                    return;
                }
                case ItemsView itemsView:
                {
                    var items = new List<object>();
                    if (itemsView.ItemsSource != null)
                    {
                        foreach (object o in itemsView.ItemsSource)
                            items.Add(o);
                    }
                    if (index < 0 || index >= items.Count)
                        throw new InputException(name + " has no item " + index);
                    switch (itemsView)
                    {
                        case CarouselView carousel:
                            carousel.Position = index;
                            return;
                        case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Single:
                            selectable.SelectedItem = items[index];
                            return;
                        case SelectableItemsView selectable when selectable.SelectionMode == SelectionMode.Multiple:
                            // A tap on an item that is already selected leaves it selected here.
                            // On the device, tapping a selected item in Multiple mode deselects
                            // it.
                            if (!selectable.SelectedItems.Contains(items[index]))
                                selectable.SelectedItems.Add(items[index]);
                            return;
                    }
                    throw new InputException(name + " can't select items");
                }
                default:
                {
                    var property = list?.GetType().GetProperty("SelectedIndex");
                    if (property == null || property.PropertyType != typeof(int) || !property.CanWrite)
                        throw new InputException(name + " has no items to pick");
                    property.SetValue(list, index);
                    return;
                }
            }
        }

        /// <summary>`pull NAME`: the list is pulled down to refresh, as the list renderer reports it.</summary>
        public void Pull(string name) => Act(() =>
        {
            var list = Need(name, i => i.Element is ListView).Element as ListView;
            if (!list.IsEnabled || !list.IsPullToRefreshEnabled)
                throw new InputException(name + " can't be pulled to refresh");
            ((IListViewController)list).SendRefreshing();
        });

        /// <summary>`answer TEXT`: presses the button TEXT of the first open alert that has it.</summary>
        public void Answer(string text) => Act(() =>
        {
            foreach (var alert in Alerts)
            {
                string button = alert.Buttons.FirstOrDefault(b => b == text)
                    ?? alert.Buttons.FirstOrDefault(b => string.Equals(b?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));
                if (button != null)
                {
                    alert.Press(button);
                    return;
                }
            }
            throw new InputException(Alerts.Count == 0 ? "no alert is open" : "no open alert has [" + text + "]");
        });

        /// <summary>`back`: the phone's back button. With nothing left to go back to, the app closes.</summary>
        public void Back() => Act(() =>
        {
            var root = RootPage();
            if (root == null)
                return;
            if (root.SendBackButtonPressed())
                return;
            if (App.MainPage.Navigation.ModalStack.Count > 0)
            {
                root.Navigation.PopModalAsync();
                return;
            }
            App.SendSleep();
            HasQuit = true;
        });

        /// <summary>`push TITLE|MESSAGE|k=v;k2=v2`: a push notification arrives.</summary>
        public void Push(string title, string message, IDictionary<string, string> data = null) =>
            Act(() => Microsoft.AppCenter.Push.Push.Deliver(title, message, data ?? new Dictionary<string, string>()));

        /// <summary>`scan FILE`: the camera of the scanner on the screen sees this picture.</summary>
        public void Scan(string file) => Act(() =>
        {
            var item = Walk().Items.FirstOrDefault(i => i.Element?.GetType().Name == "ZXingScannerView")
                ?? throw new InputException("no scanner on the screen");
            var scan = item.Element.GetType().GetMethod("Scan", new[] { typeof(string) })
                ?? throw new InputException("the scanner takes no picture");
            scan.Invoke(item.Element, new object[] { Path.GetFullPath(file) });
        });

        /// <summary>`net on|off`: the device's network.</summary>
        public void Net(bool on) => Act(() => StandIn.Device.NetworkOn = on);

        /// <summary>The app goes to the background (Application.SendSleep).</summary>
        public void Sleep() => Act(() => App.SendSleep());

        /// <summary>The app comes back to the foreground (Application.SendResume).</summary>
        public void Resume() => Act(() => App.SendResume());

        /// <summary>`quit`: the app goes to sleep and the host stops.</summary>
        public void Quit()
        {
            if (!HasQuit)
            {
                Act(() => App.SendSleep());
                HasQuit = true;
            }
            Close();
        }

        // ---- commands ----

        public const string Usage =
            "commands: show | type NAME TEXT | tap NAME | pick NAME INDEX | pull NAME | answer TEXT | back | "
            + "push TITLE|MESSAGE[|key=value;key2=value2] | scan FILE | net on|off | quit";

        /// <summary>Runs one command line and returns what to print.</summary>
        public string Command(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0)
                return "";
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "show":
                        return Show();
                    case "type":
                    {
                        int split = rest.IndexOf(' ');
                        if (rest.Length == 0)
                            return Usage;
                        Type(split < 0 ? rest : rest.Substring(0, split), split < 0 ? "" : rest.Substring(split + 1));
                        break;
                    }
                    case "tap" when rest.Length > 0:
                        Tap(rest);
                        break;
                    case "pick":
                    {
                        int split = rest.LastIndexOf(' ');
                        if (split < 0 || !int.TryParse(rest.Substring(split + 1), out int index))
                            return Usage;
                        Pick(rest.Substring(0, split).Trim(), index);
                        break;
                    }
                    case "pull" when rest.Length > 0:
                        Pull(rest);
                        break;
                    case "answer" when rest.Length > 0:
                        Answer(rest);
                        break;
                    case "back":
                        Back();
                        break;
                    case "push" when rest.Length > 0:
                    {
                        var parts = rest.Split(new[] { '|' }, 3);
                        var data = new Dictionary<string, string>();
                        if (parts.Length > 2)
                        {
                            foreach (string pair in parts[2].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                int eq = pair.IndexOf('=');
                                if (eq > 0)
                                    data[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
                            }
                        }
                        Push(parts[0], parts.Length > 1 ? parts[1] : "", data);
                        break;
                    }
                    case "scan" when rest.Length > 0:
                        Scan(rest);
                        break;
                    case "net" when rest == "on" || rest == "off":
                        Net(rest == "on");
                        break;
                    case "quit":
                        Quit();
                        break;
                    default:
                        return Usage;
                }
            }
            catch (InputException e)
            {
                string report = Report();
                return (report.Length > 0 ? report + Environment.NewLine : "") + "(" + e.Message + ")";
            }
            string result = Report();
            if (HasQuit && verb != "quit")
                result = (result.Length > 0 ? result + Environment.NewLine : "") + "(the app is closed)";
            return result;
        }
    }
}
