// Stand-in for the phone (Android head, Forms renderers, ad networks): starts the app as a phone
// would, prints the current page as text with a number on each thing a finger could touch, and
// takes typed commands (see the README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LorviDor.TV;
using Octane.Xamarin.Forms.VideoPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LorviDor.Phone
{
    public sealed class Phone : IDisposable
    {
        static readonly ConcurrentQueue<string> reports = new ConcurrentQueue<string>();
        static readonly object traceLock = new object();
        static bool tracing;

        readonly MainLoop loop = new MainLoop();
        readonly ConcurrentQueue<object> dialogs = new ConcurrentQueue<object>();
        readonly List<Action<string>> touchables = new List<Action<string>>();
        readonly ConditionalWeakTable<Page, object> pages = new ConditionalWeakTable<Page, object>();
        Page shown;
        bool background;

        public App App { get; private set; }

        public static void Report(string message) => reports.Enqueue(message);

        public Page CurrentPage => loop.Invoke(() => Visible(App.MainPage));

        public T OnMain<T>(Func<T> function) => loop.Invoke(function);

        public string Start()
        {
            lock (traceLock)
            {
                if (!tracing)
                {
                    Trace.Listeners.Add(new ReportListener());
                    DiagnosticListener.AllListeners.Subscribe(new NetworkWatch());
                    ProgressDialog.Hidden += progress => Report("progress closed: " + progress.Title);
                }
                tracing = true;
            }
            foreach (var left in ProgressDialog.Showing)
                left.Hide(); // left showing by an app started before in this process
            while (reports.TryDequeue(out _)) { }
            loop.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(loop);
                Ticker.SetDefault(null);
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<IAdInterstitialService, AdInterstitialService>();
                DependencyService.Register<IFacebookAdInterstitial, FacebookAdInterstitial>();
                DependencyService.Register<IBaseUrl, BaseUrl>();
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Show(page, alert));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => Show(page, sheet));
                Android.Content.Context.ActivityStarted += ActivityStarted;
                App = new App();
                foreach (var element in App.Descendants())
                    Joined(element);
                App.DescendantAdded += (sender, e) => Joined(e.Element);
                var navigation = (NavigationPage)App.MainPage;
                navigation.Pushed += (sender, e) => ShowCurrent();
                navigation.Popped += (sender, e) => ShowCurrent();
                navigation.PoppedToRoot += (sender, e) => ShowCurrent();
                App.SendStart();
                ShowCurrent();
            });
            return Screen();
        }

        /// <summary>Runs one typed command, waits until the app settles, and returns the screen.</summary>
        public string Do(string line)
        {
            line = (line ?? "").Trim();
            string said = loop.Invoke(() => Command(line));
            if (said != null)
                Report(said);
            return Screen();
        }

        public string Screen()
        {
            Settle();
            return loop.Invoke(Render);
        }

        string Command(string line)
        {
            if (dialogs.TryPeek(out var dialog) && line != "")
                return Answer(dialog, line);
            if (line == "")
                return null;
            if (line == "back")
                return Back();
            if (line == "cancel")
            {
                var progress = ProgressDialog.Showing.LastOrDefault(p => p.CancelText != null);
                if (progress == null)
                    return "no progress dialog to cancel";
                progress.Cancel();
                return null;
            }
            if (line == "end")
            {
                var player = Visible(App.MainPage).Descendants().OfType<VideoPlayer>().FirstOrDefault();
                if (player == null)
                    return "no video player on this page";
                player.End();
                return null;
            }
            if (line.StartsWith("js "))
            {
                // The web view calls its script bridge from a thread of its own.
                Task.Run(() => new JSInterface().DoExecuteScript(line.Substring(3).Trim()));
                return null;
            }
            if (line.StartsWith("open "))
                return Open(line.Substring(5).Trim());
            var match = Regex.Match(line, @"^(\d+)(?:\s+(.*))?$");
            if (!match.Success)
                return "unknown command: " + line;
            int number = int.Parse(match.Groups[1].Value);
            if (number < 1 || number > touchables.Count)
                return "nothing numbered " + number;
            touchables[number - 1](match.Groups[2].Success ? match.Groups[2].Value : null);
            return null;
        }

        /// <summary>Shows the alerts of this phone's pages (not of an app started before it in this process).</summary>
        void Show(Page page, object dialog)
        {
            if (pages.TryGetValue(page, out _) && MainOnly("an alert or action sheet shown"))
                dialogs.Enqueue(dialog);
        }

        /// <summary>Says so when what shows is changed off the main thread, which fails on Android.</summary>
        bool MainOnly(string what)
        {
            if (!loop.IsMainThread)
                Report("app error: " + what + " off the main thread");
            return loop.IsMainThread;
        }

        void ListChanged(object sender, NotifyCollectionChangedEventArgs e) => MainOnly("a list's items changed");

        void Watch(object items)
        {
            if (items is INotifyCollectionChanged changing)
            {
                changing.CollectionChanged -= ListChanged;
                changing.CollectionChanged += ListChanged;
            }
        }

        string Answer(object dialog, string line)
        {
            var buttons = Buttons(dialog);
            string chosen;
            if (line == "back")
                chosen = dialog is AlertArguments alert ? alert.Cancel : ((ActionSheetArguments)dialog).Cancel;
            else if (int.TryParse(line, out int number) && number >= 1 && number <= buttons.Count)
                chosen = buttons[number - 1];
            else if (buttons.Contains(line))
                chosen = line;
            else
                return "answer with a button's number or text";
            dialogs.TryDequeue(out _);
            if (dialog is AlertArguments answered)
                answered.SetResult(chosen != null && chosen == answered.Accept);
            else
                ((ActionSheetArguments)dialog).SetResult(chosen);
            return null;
        }

        static List<string> Buttons(object dialog)
        {
            if (dialog is AlertArguments alert)
                return new[] { alert.Accept, alert.Cancel }.Where(b => !string.IsNullOrEmpty(b)).ToList();
            var sheet = (ActionSheetArguments)dialog;
            return sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => !string.IsNullOrEmpty(b)).ToList();
        }

        string Back()
        {
            if (background)
            {
                background = false;
                App.SendResume();
                ShowCurrent();
                return null;
            }
            // Where nothing handles back, Android would close the activity; here the app stays
            // where it is and only this is reported.
            return App.MainPage.SendBackButtonPressed() ? null : "back at the first page would leave the app";
        }

        string Open(string name)
        {
            var type = typeof(App).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Page).IsAssignableFrom(t));
            if (type == null || type.GetConstructor(Type.EmptyTypes) == null)
                return "no page " + name + " that can be opened without arguments";
            App.MainPage.Navigation.PushAsync((Page)Activator.CreateInstance(type));
            return null;
        }

        void ActivityStarted(Android.Content.Intent intent)
        {
            Report("started activity: " + intent);
            loop.Enqueue(() =>
            {
                background = true;
                ((IPageController)shown)?.SendDisappearing();
                shown = null;
                App.SendSleep();
                Report("the app is in the background; back returns to it");
            });
        }

        /// <summary>Sends Disappearing and Appearing as the page that shows changes, as the renderers did.</summary>
        void ShowCurrent()
        {
            var now = Visible(App.MainPage);
            if (background || now == shown)
                return;
            ((IPageController)shown)?.SendDisappearing();
            shown = now;
            ((IPageController)now).SendAppearing();
        }

        static Page Visible(Page page)
        {
            if (page is NavigationPage navigation)
                return Visible(navigation.CurrentPage);
            return page is TabbedPage tabbed ? tabbed.CurrentPage : page;
        }

        void Joined(Element element)
        {
            element.PropertyChanged += (sender, e) =>
            {
                if (element is ListView changed && e.PropertyName == nameof(ListView.ItemsSource))
                    Watch(changed.ItemsSource);
                MainOnly(element.GetType().Name + "." + e.PropertyName + " set");
            };
            if (element is ListView list)
                Watch(list.ItemsSource);
            if (element is TabbedPage tabbed)
                tabbed.CurrentPageChanged += (sender, e) => ShowCurrent();
            if (element is Page page)
            {
                pages.AddOrUpdate(page, null);
                // Set here for every page that joins, where on Android the platform sets it as it
                // makes the page's renderer.
                page.IsPlatformEnabled = true;
            }
            if (element is AdMobView adMob)
                adMob.LoadAdsRequest = () => Report("AdMob banner: asked for an ad");
            if (element is FacebookAdView facebook)
                facebook.LoadAdsRequest = () => Report("Facebook banner: asked for an ad");
        }

        /// <summary>
        /// Waits until the main loop has been idle for a while with no request under way and no
        /// progress dialog still changing, or until an alert waits for an answer.
        /// </summary>
        void Settle()
        {
            long start = Environment.TickCount64, dialogChanged = start;
            string lastDialogs = "";
            while (Environment.TickCount64 - start < 10000)
            {
                Thread.Sleep(50);
                var showing = ProgressDialog.Showing;
                string now = string.Join("|", showing.Select(p => p.GetHashCode() + p.Title + p.PercentComplete));
                if (now != lastDialogs)
                {
                    lastDialogs = now;
                    dialogChanged = Environment.TickCount64;
                }
                if (!dialogs.IsEmpty && loop.IdleFor(150))
                    return;
                if (loop.IdleFor(300) && NetworkWatch.Requests == 0 && ThreadPool.PendingWorkItemCount == 0
                    && (showing.Count == 0 || Environment.TickCount64 - dialogChanged > 2500))
                    return;
            }
        }

        string Render()
        {
            var text = new StringBuilder();
            var seen = new HashSet<string>();
            while (reports.TryDequeue(out var report))
                if (seen.Add(report))
                    text.AppendLine("~ " + report);
            touchables.Clear();
            if (background)
            {
                text.AppendLine("(another app is showing; type back to return)");
                return text.ToString();
            }
            var page = App.MainPage is NavigationPage navigation ? navigation.CurrentPage : App.MainPage;
            text.AppendLine("== " + page.GetType().Name);
            if (page is TabbedPage tabbed)
            {
                text.Append("tabs:");
                foreach (var child in tabbed.Children)
                {
                    var tab = child;
                    text.Append(" [" + Touch(_ => tabbed.CurrentPage = tab) + "] " + tab.Title + (tab == tabbed.CurrentPage ? "*" : ""));
                }
                text.AppendLine();
                page = tabbed.CurrentPage;
            }
            Draw(((ContentPage)page).Content, text, "");
            foreach (var progress in ProgressDialog.Showing)
                text.AppendLine("progress: " + progress.Title + (progress.PercentComplete > 0 ? " " + progress.PercentComplete + "%" : "")
                    + (progress.CancelText != null ? " (cancel: " + progress.CancelText.Trim() + ")" : ""));
            if (dialogs.TryPeek(out var dialog))
            {
                if (dialog is AlertArguments alert)
                    text.AppendLine("ALERT " + alert.Title + ": " + alert.Message);
                else
                    text.AppendLine("ACTION SHEET " + ((ActionSheetArguments)dialog).Title);
                var buttons = Buttons(dialog);
                text.AppendLine("answer: " + string.Join(" ", buttons.Select((b, i) => "[" + (i + 1) + "] " + b)));
            }
            return text.ToString();
        }

        int Touch(Action<string> action)
        {
            touchables.Add(action);
            return touchables.Count;
        }

        void Draw(Element element, StringBuilder text, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            // Only the kinds listed here are printed. Any other element, such as an Entry or a
            // Switch, shows nothing and gets no number, though Android would draw it.
            switch (element)
            {
                case Frame frame when frame.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    var tap = frame.GestureRecognizers.OfType<TapGestureRecognizer>().First();
                    // Only the first tap recognizer is fired, and its NumberOfTapsRequired is not
                    // checked, whereas a tap on Android fires every recognizer whose count
                    // matches.
                    text.AppendLine(indent + "[" + Touch(_ => tap.SendTapped(frame)) + "] frame");
                    Draw(frame.Content, text, indent + "  ");
                    return;
                case ContentView content:
                    Draw(content.Content, text, indent);
                    return;
                case ScrollView scroll:
                    Draw(scroll.Content, text, indent);
                    return;
                case Layout<View> layout:
                    foreach (var child in layout.Children.ToList())
                        Draw(child, text, indent);
                    return;
                case ListView list:
                    DrawList(list, text, indent);
                    return;
                case Label label when !string.IsNullOrEmpty(label.Text):
                    text.AppendLine(indent + label.Text.Replace("\n", " / "));
                    return;
                case ImageView image when !string.IsNullOrEmpty(image.ImageUrl):
                    text.AppendLine(indent + "image " + image.ImageUrl);
                    return;
                case Button button:
                    // Only Clicked is sent; a touch on Android also raises Pressed and Released.
                    text.AppendLine(indent + "[" + Touch(_ => button.SendClicked()) + "] button " + button.Text);
                    return;
                case ImageButton imageButton:
                    text.AppendLine(indent + "[" + Touch(_ => imageButton.SendClicked()) + "] button " + (imageButton.Source as FileImageSource)?.File);
                    return;
                case SearchBar search:
                    text.AppendLine(indent + "[" + Touch(typed =>
                    {
                        search.Text = typed;
                        ((ISearchBarController)search).OnSearchButtonPressed();
                    }) + "] search bar: " + (string.IsNullOrEmpty(search.Text) ? "(" + search.Placeholder + ")" : search.Text));
                    return;
                case Picker picker:
                    // A typed text that is not among Items gives -1 and clears the selection,
                    // which a finger on Android could not do.
                    text.AppendLine(indent + "[" + Touch(typed => picker.SelectedIndex = picker.Items.IndexOf(typed)) + "] picker: "
                        + string.Join(" | ", picker.Items.Select((item, i) => item + (i == picker.SelectedIndex ? "*" : ""))));
                    return;
                case WebView web when web.Source is HtmlWebViewSource html:
                    // The HTML is neither loaded nor run. Only the first single-quoted source src
                    // and the single-quoted option tags are read out of it.
                    var source = Regex.Match(html.Html ?? "", "<source src='([^']*)'");
                    var options = Regex.Matches(html.Html ?? "", "<option value='[^']*'( selected)?[^>]*>([^<]*)</option>");
                    text.AppendLine(indent + "web view video: " + System.Net.WebUtility.HtmlDecode(source.Groups[1].Value) + " (base " + html.BaseUrl + ")");
                    text.AppendLine(indent + "qualities: " + string.Join(" | ", options.Select(o => o.Groups[2].Value + (o.Groups[1].Success ? "*" : ""))));
                    return;
                case VideoPlayer player:
                    text.AppendLine(indent + "video player: " + (player.Source?.ToString() ?? "(no source)") + " [" + player.State + "]");
                    return;
            }
        }

        void DrawList(ListView list, StringBuilder text, string indent)
        {
            if (list.IsPullToRefreshEnabled)
                text.AppendLine(indent + "[" + Touch(_ => list.BeginRefresh()) + "] pull to refresh" + (list.IsRefreshing ? " (refreshing)" : ""));
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                int index = i;
                bool selected = cell.BindingContext != null && cell.BindingContext == list.SelectedItem;
                text.AppendLine(indent + "[" + Touch(_ => ((IListViewController)list).NotifyRowTapped(index, cell)) + "] row" + (selected ? " (selected)" : ""));
                if (cell is ViewCell viewCell)
                    Draw(viewCell.View, text, indent + "  ");
            }
        }

        public void Dispose()
        {
            loop.Invoke(() =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                Android.Content.Context.ActivityStarted -= ActivityStarted;
                Application.Current = null;
            });
            loop.Dispose();
        }

        /// <summary>Counts the app's HTTP requests under way, as the phone's network would see them.</summary>
        sealed class NetworkWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static int requests;

            public static int Requests => Volatile.Read(ref requests);

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref requests);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref requests);
            }

            public void OnCompleted() { }

            public void OnError(Exception error) { }
        }

        sealed class ReportListener : TraceListener
        {
            public override void Write(string message) { }
            public override void WriteLine(string message) { }
            public override void WriteLine(string message, string category)
            {
                if (category == "phone")
                    Report(message);
            }
        }
    }
}
