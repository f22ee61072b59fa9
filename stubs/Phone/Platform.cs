// Stand-in for the phone's platform under Xamarin.Forms (what Forms.Init sets up on Android):
// the main-thread queue, timers, the ticker, screen metrics and system resources. No renderer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace lk.Phone
{
    /// <summary>The phone's main (UI) thread: runs posted work in order, one item at a time.</summary>
    public sealed class MainQueue : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private int pending;

        /// <summary>Runs after each item when nothing else is queued (the host's frame).</summary>
        public Action Drained;
        public Action<Exception> Crashed;

        public MainQueue()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>Nothing queued, and no async void method (event handler, command) started on the
        /// main thread is still running, unless it has run for 10 s (then it is background work: a poll).</summary>
        public bool IsIdle
        {
            get { lock (operations) return Volatile.Read(ref pending) == 0 && !operations.Any(t => clock.ElapsedMilliseconds - t < 10000); }
        }

        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly List<long> operations = new List<long>();
        public override void OperationStarted() { lock (operations) operations.Add(clock.ElapsedMilliseconds); }
        public override void OperationCompleted() { lock (operations) if (operations.Count > 0) operations.RemoveAt(operations.Count - 1); }

        public void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs fn on the main thread and returns its result.</summary>
        public T Invoke<T>(Func<T> fn)
        {
            if (IsMainThread) return fn();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() => { try { done.SetResult(fn()); } catch (Exception ex) { done.SetException(ex); } });
            return done.Task.GetAwaiter().GetResult();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            // The phone's language: what runs on the main thread (and what it starts) formats as ru-RU.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Crashed?.Invoke(ex); }
                try { if (queue.Count == 0) Drained?.Invoke(); }
                catch (Exception ex) { Crashed?.Invoke(ex); }
                Interlocked.Decrement(ref pending);
            }
        }
    }

    /// <summary>Counts HTTP requests in flight (HttpClient's diagnostic events).</summary>
    internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private static int inFlight;
        private static readonly Stopwatch sinceStop = Stopwatch.StartNew();

        /// <summary>No request in flight, and the last answer had time to be read and handed on.</summary>
        public static bool Settled => Volatile.Read(ref inFlight) == 0 && sinceStop.ElapsedMilliseconds > 200;
        public static void Start() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.Response")
            {
                Interlocked.Decrement(ref inFlight);
                sinceStop.Restart();
            }
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>What Forms.Init gives Xamarin.Forms on the phone.</summary>
    internal sealed class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient http = new HttpClient();
        private static readonly HashSet<Timer> timers = new HashSet<Timer>();
        private readonly MainQueue main;
        public PlatformServices(MainQueue main) { this.main = main; }

        public bool IsInvokeRequired => !main.IsMainThread;
        public string RuntimePlatform => "Desktop";
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => main.Post(action);
        public Ticker CreateTicker() => new PhoneTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Requests.Add("open " + uri);
        public void QuitApplication() { }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, NamedSize.Header => 96,
            _ => 14,
        };

        /// <summary>Device.StartTimer: the callback runs on the main thread until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else lock (timers) { timers.Remove(timer); timer.Dispose(); }
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>The phone has animations turned off, so every animation ends at once.</summary>
    internal sealed class PhoneTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(360, 780);
        public override double ScalingFactor => 3;
    }

    internal sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
