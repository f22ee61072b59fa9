// Stand-in for the phone that hosts lk (what 002_lkDroid's activities and Android do): starts the
// app with no renderer, shows its screen as text and plays the user's commands on it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Essentials = Xamarin.Essentials;

namespace lk.Phone
{
    public partial class PhoneHost
    {
        private static MainQueue main;
        private readonly Queue<string> answers = new Queue<string>();
        private readonly List<string> events = new List<string>();
        private readonly ConditionalWeakTable<Element, object> hooked = new ConditionalWeakTable<Element, object>();
        private List<Page> shown = new List<Page>();
        private int requestsSeen;

        /// <summary>lk's side of the start: services, sign-in and the App (DesktopServices.cs).</summary>
        private static partial Application Launch();

        /// <summary>The phone's main thread: tests may run code on it with Main.Invoke.</summary>
        public MainQueue Main => main;

        /// <summary>Starts the platform (once per process) and the app, and returns the first screen.
        /// Called again, it starts the app anew on the same phone: the data folder and lk's static
        /// state (Glob) stay, as they would not after a real restart.</summary>
        public string Start()
        {
            if (main == null)
            {
                HttpWatch.Start();
                main = new MainQueue();
                Device.PlatformServices = new PlatformServices(main);
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                Essentials.MainThread.Dispatcher = main.Post;
            }
            main.Crashed = ex => Log("! error: " + ex.GetType().Name + ": " + ex.Message + " " + ex.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
            main.Drained = Sync;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
            {
                var answer = Answer();
                // On a phone the alert waits for a tap; here it is answered at once. A queued
                // answer accepts only when it equals the Accept text, ignoring case. With nothing
                // queued, any alert that has an Accept button is accepted, and one with only a
                // Cancel button gives false.
                var result = a.Accept != null && (answer == null || string.Equals(answer, a.Accept, StringComparison.OrdinalIgnoreCase));
                Log($"! {a.Title}: {a.Message} [{string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(x => x != null))}] -> {(result ? a.Accept : a.Cancel)}");
                main.Post(() => a.SetResult(result));
            });
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
            {
                var all = a.Buttons.Append(a.Destruction).Append(a.Cancel).Where(x => x != null).ToList();
                var answer = Answer();
                // An answer that matches no button, or no answer at all, picks the first of the
                // buttons, then Destruction, then Cancel. For example, buttons "A" and "B" with
                // Cancel "Cancel" and answer "x" give "A".
                var result = all.FirstOrDefault(x => string.Equals(x, answer, StringComparison.OrdinalIgnoreCase)) ?? all.FirstOrDefault();
                Log($"! {a.Title}: [{string.Join(" / ", all)}] -> {result}");
                main.Post(() => a.SetResult(result));
            });
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
            {
                // Nobody types here: with nothing queued, the prompt returns its InitialValue, or
                // "" when that is null. An answer equal to the Cancel text gives null, as a
                // cancelled prompt does.
                var answer = Answer() ?? a.InitialValue ?? "";
                var result = answer == a.Cancel ? null : answer;
                Log($"! {a.Title}: {a.Message} -> {result ?? a.Cancel}");
                main.Post(() => a.SetResult(result));
            });
            requestsSeen = Essentials.Requests.All.Count;
            main.Invoke(() =>
            {
                foreach (var popup in PopupNavigation.Instance.PopupStack)
                    PopupNavigation.Instance.RemovePageAsync(popup);
                shown = new List<Page>();
                Launch().SendStart();
                return 0;
            });
            return Screen();
        }

        /// <summary>Waits until the main thread has nothing queued and no HTTP call is in flight.</summary>
        public void WaitIdle(int timeoutMs = 20000)
        {
            var clock = Stopwatch.StartNew();
            var quiet = 0;
            for (; quiet < 4 && clock.ElapsedMilliseconds < timeoutMs; Thread.Sleep(25))
                quiet = main.IsIdle && HttpWatch.Settled ? quiet + 1 : 0;
            if (quiet < 4) Log($"? still busy after {timeoutMs / 1000} s");
        }

        /// <summary>The screen as text, then what happened since the last screen (alerts, requests, errors).</summary>
        public string Screen() => Render(true);

        /// <summary>Waits (up to timeoutMs) for the screen or what happened to contain text, for work
        /// the idle wait cannot see (Task.Delay, timers); returns the screen then.</summary>
        public string WaitFor(string text, int timeoutMs = 20000)
        {
            var clock = Stopwatch.StartNew();
            while (!Render(false).Contains(text) && clock.ElapsedMilliseconds < timeoutMs)
                Thread.Sleep(100);
            return Render(true);
        }

        private string Render(bool drain)
        {
            WaitIdle();
            var text = main.Invoke(() => Current().ToString());
            var requests = Essentials.Requests.All;
            lock (events)
            {
                events.AddRange(requests.Skip(requestsSeen).Select(r => "> " + r));
                requestsSeen = requests.Count;
                if (events.Count > 0) text += "\n" + string.Join("\n", events);
                if (drain) events.Clear();
            }
            return text;
        }

        /// <summary>Plays one command (see README) and returns the screen after it.</summary>
        public string Do(string command)
        {
            var verb = command.Trim().Split(' ')[0];
            var rest = command.Trim().Substring(verb.Length).Trim();
            WaitIdle();
            var said = main.Invoke(() =>
            {
                try { return Execute(verb, rest); }
                catch (Exception ex) { return ex.GetType().Name + ": " + ex.Message; }
            });
            if (said != null) Log("? " + said);
            return Screen();
        }

        private string Execute(string verb, string rest)
        {
            var screen = Current();
            switch (verb)
            {
                case "show": return null;
                case "answer": lock (answers) answers.Enqueue(rest); return null;
                case "file": Essentials.FilePicker.NextFile = rest; return null;
                case "shortcut": Essentials.AppActions.Fire(rest); return null;
                case "back": Back(); return null;
                case "push": Push(rest); return null;
                case "tap":
                    var (text, k) = Nth(rest);
                    var candidates = Find(screen.Bar.Concat(screen.Nodes), text).Select(screen.TapOf).Where(t => t != null).ToList();
                    if (candidates.Count < k) return "nothing to tap: " + rest;
                    candidates[k - 1]();
                    return null;
                case "swipe":
                    var swipe = Find(screen.Nodes, rest).Select(n => Ancestor<SwipeView>(n.Element)).FirstOrDefault(s => s != null);
                    if (swipe == null) return "nothing to swipe: " + rest;
                    swipe.Open(swipe.RightItems.Count > 0 ? OpenSwipeItem.RightItems : swipe.LeftItems.Count > 0 ? OpenSwipeItem.LeftItems
                        : swipe.TopItems.Count > 0 ? OpenSwipeItem.TopItems : OpenSwipeItem.BottomItems);
                    return null;
                case "type":
                    return WithField(screen, rest, e => e is InputView, (e, text) =>
                    {
                        var field = (InputView)e;
                        Focus(field, true);
                        field.Text = text;
                        (field as Entry)?.SendCompleted();
                        (field as Editor)?.SendCompleted();
                        (field as ISearchBarController)?.OnSearchButtonPressed();
                        Focus(field, false);
                    });
                case "pick":
                    return WithField(screen, rest, e => e is Picker || e is DatePicker || e is TimePicker, (field, text) =>
                    {
                        if (field is Picker picker)
                            picker.SelectedIndex = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => i == text)
                                ?? picker.Items.FirstOrDefault(i => i.Contains(text, StringComparison.OrdinalIgnoreCase))
                                ?? throw new ArgumentException("no item " + text));
                        if (field is DatePicker date) date.Date = DateTime.Parse(text).Date;
                        if (field is TimePicker time) time.Time = TimeSpan.Parse(text);
                    });
                case "toggle":
                    var (name, nth) = Nth(rest);
                    var node = Find(screen.Nodes.Where(n => n.Element is Xamarin.Forms.Switch || n.Element is CheckBox || n.Element is SwitchCell), name).Skip(nth - 1).FirstOrDefault();
                    if (node == null) return "nothing to toggle: " + rest;
                    if (node.Element is Xamarin.Forms.Switch sw) sw.IsToggled = !sw.IsToggled;
                    if (node.Element is CheckBox cb) cb.IsChecked = !cb.IsChecked;
                    if (node.Element is SwitchCell sc) sc.On = !sc.On;
                    return null;
                default:
                    return "unknown command: " + verb;
            }
        }

        private static IEnumerable<Node> Find(IEnumerable<Node> nodes, string text)
        {
            var list = nodes.ToList();
            return list.Where(n => string.Equals(n.Text?.Trim(), text, StringComparison.OrdinalIgnoreCase) || n.Shown == text)
                .Concat(list.Where(n => n.Text?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)).Distinct();
        }

        /// <summary>"TEXT#K": TEXT and the 1-based K of the match wanted (1 without "#K").</summary>
        private static (string, int) Nth(string text)
        {
            var match = Regex.Match(text, @"^(.+)#([1-9]\d*)$");
            return match.Success ? (match.Groups[1].Value, int.Parse(match.Groups[2].Value)) : (text, 1);
        }

        /// <summary>"NAME TEXT": the field named by the longest leading words (x:Name, placeholder or title).</summary>
        private static string WithField(Screen screen, string rest, Func<Element, bool> kind, Action<Element, string> act)
        {
            var words = rest.Split(' ');
            for (var n = words.Length; n >= 1; n--)
            {
                var (name, k) = Nth(string.Join(" ", words.Take(n)));
                var node = screen.Nodes.Where(x => kind(x.Element) && x.Text == name).Skip(k - 1).FirstOrDefault()
                    ?? screen.Nodes.Where(x => kind(x.Element) && Hint(x.Element)?.Contains(name, StringComparison.OrdinalIgnoreCase) == true).Skip(k - 1).FirstOrDefault();
                if (node != null)
                {
                    act(node.Element, string.Join(" ", words.Skip(n)));
                    return null;
                }
            }
            return "no field: " + rest;
        }

        private static T Ancestor<T>(Element e) where T : Element
        {
            while (e != null && !(e is T)) e = e.Parent;
            return (T)e;
        }

        private static string Hint(Element e) => (e as InputView)?.Placeholder ?? (e as Picker)?.Title;

        private static void Focus(VisualElement v, bool focused) => v.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        private string Answer()
        {
            lock (answers) return answers.Count > 0 ? answers.Dequeue() : null;
        }

        private void Log(string line)
        {
            lock (events) events.Add(line);
        }

        /// <summary>Android's back key: the top popup, else the top modal page, else the navigation stack.</summary>
        private void Back()
        {
            if (Popup.SendBackPressed()) return;
            var app = Application.Current;
            var modal = app.MainPage.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) app.MainPage.Navigation.PopModalAsync();
                return;
            }
            if (!app.MainPage.SendBackButtonPressed()) Log("? the app would close");
        }

        private static List<Page> Popups() => PopupNavigation.Instance.PopupStack.Cast<Page>().ToList();

        /// <summary>The user opens a push notification that names a page.</summary>
        private static void Push(string page) =>
            OneSignal.Current.SendNotificationOpened(new OSNotificationOpenedResult
            {
                notification = new OSNotification { payload = new OSNotificationPayload { additionalData = new Dictionary<string, object> { ["page"] = page } } }
            });

        /// <summary>The pages on screen, outermost first: the main or top modal page and the current page of each container.</summary>
        private static List<Page> Chain()
        {
            var chain = new List<Page>();
            var app = Application.Current;
            for (Page page = app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            return chain;
        }

        private Screen Current()
        {
            var popup = Popups().LastOrDefault();
            var chain = Chain();
            return popup != null ? new Screen(popup, chain, true) : new Screen(chain.LastOrDefault() ?? new ContentPage(), chain, false);
        }

        /// <summary>The host's frame: every view on screen is platform-enabled (has its renderer) and
        /// scrolls and swipes complete; pages get Appearing/Disappearing; each page and popup shown is
        /// laid out in the phone's window, so SizeAllocated fires as on a phone.</summary>
        private void Sync()
        {
            var now = Chain().Concat(Popups()).ToList();
            foreach (var page in now) Attach(page);
            foreach (var gone in shown.Except(now).Reverse()) gone.SendDisappearing();
            foreach (var come in now.Except(shown)) come.SendAppearing();
            shown = now;
            foreach (var page in now.Take(1).Concat(Popups())) page.Layout(Window);
        }

        /// <summary>The page area of the phone's 360x780 screen, below the status and action bars.</summary>
        private static readonly Rectangle Window = new Rectangle(0, 0, 360, 700);

        private void Attach(Element e)
        {
            if (e is VisualElement visual) visual.IsPlatformEnabled = true;
            if (e is ScrollView scroll && !hooked.TryGetValue(scroll, out _))
            {
                hooked.Add(scroll, null);
                scroll.ScrollToRequested += (s, a) =>
                {
                    // On a phone the scroll animates and ScrollFinished follows when it ends. Here
                    // the position jumps at once and ScrollFinished is sent right away, and once
                    // more when the view is first hooked.
                    var point = a.Mode == ScrollToMode.Element ? scroll.GetScrollPositionForElement((VisualElement)a.Element, a.Position) : new Point(a.ScrollX, a.ScrollY);
                    scroll.SetScrolledPosition(point.X, point.Y);
                    scroll.SendScrollFinished();
                };
                scroll.SendScrollFinished();
            }
            if (e is SwipeView swipe && !hooked.TryGetValue(swipe, out _))
            {
                hooked.Add(swipe, null);
                // Opening or closing a SwipeView takes effect at once, with no gesture or
                // animation. Any side not matched by the switch falls to the right items.
                swipe.OpenRequested += (s, a) => Reveal(swipe, a.OpenSwipeItem switch
                {
                    OpenSwipeItem.LeftItems => swipe.LeftItems, OpenSwipeItem.TopItems => swipe.TopItems,
                    OpenSwipeItem.BottomItems => swipe.BottomItems, _ => swipe.RightItems,
                });
                swipe.CloseRequested += (s, a) => Reveal(swipe, null);
            }
            foreach (var child in ((IElementController)e).LogicalChildren)
                Attach(child);
        }

        /// <summary>An open SwipeView shows its items (null: closed).</summary>
        private static void Reveal(SwipeView swipe, SwipeItems items)
        {
            lk.Phone.Screen.Revealed.AddOrUpdate(swipe, items);
            ((ISwipeViewController)swipe).IsOpen = items != null;
        }
    }
}
