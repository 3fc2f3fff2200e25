// Stand-in for a Xamarin.Forms platform (UWP desktop, headless): platform services, device info, system
// resources, and the one UI thread (a work queue that is also its SynchronizationContext).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Terminal
{
    public static class TerminalPlatform
    {
        static readonly object initLock = new object();
        static UiThread ui;

        /// <summary>Lines for the host to print after the screen: alerts, unhandled UI exceptions, opened URIs.</summary>
        internal static readonly ConcurrentQueue<string> Notes = new ConcurrentQueue<string>();

        internal static bool IsUiThread => ui != null && Thread.CurrentThread == ui.Thread;

        public static void Init()
        {
            Ensure();
        }

        static UiThread Ensure()
        {
            lock (initLock)
            {
                if (ui == null)
                {
                    ui = new UiThread();
                    Device.PlatformServices = new TerminalPlatformServices();
                    Device.Info = new TerminalDeviceInfo();
                    Device.SetIdiom(TargetIdiom.Desktop);
                    DependencyService.Register<ISystemResourcesProvider, TerminalResources>();
                    TerminalHost.SubscribeAlerts();
                }
                return ui;
            }
        }

        /// <summary>Runs func on the UI thread and waits for it; its exception is rethrown here.</summary>
        public static T Invoke<T>(Func<T> func)
        {
            var thread = Ensure();
            if (IsUiThread)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>();
            thread.Post(_ =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

        public static void Post(Action action) => Ensure().Post(_ => action(), null);

        /// <summary>Posts work that does not keep the queue from counting as idle (timer ticks).</summary>
        internal static void PostQuiet(Action action) => Ensure().Post(_ => action(), null, false);

        /// <summary>Waits until the UI queue has been idle for quietMs (at most maxMs).</summary>
        public static bool WaitIdle(int quietMs = 150, int maxMs = 3000)
        {
            var thread = Ensure();
            var sw = Stopwatch.StartNew();
            while (!thread.IsIdle(quietMs))
            {
                if (sw.ElapsedMilliseconds >= maxMs)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        internal static void Note(string text) => Notes.Enqueue(text);
    }

    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State, bool Counts)> queue = new BlockingCollection<(SendOrPostCallback, object, bool)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        long lastWork;
        int pending;

        public Thread Thread { get; }

        public UiThread()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "Forms UI" };
            Thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work.Callback(work.State);
                }
                catch (Exception ex)
                {
                    TerminalPlatform.Note("unhandled " + ex.GetType().Name + ": " + ex.Message);
                    Console.Error.WriteLine("[ui] " + ex);
                }
                if (work.Counts)
                {
                    Interlocked.Exchange(ref lastWork, clock.ElapsedMilliseconds);
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        public void Post(SendOrPostCallback d, object state, bool counts)
        {
            if (counts)
            {
                Interlocked.Increment(ref pending);
            }
            queue.Add((d, state, counts));
        }

        public override void Post(SendOrPostCallback d, object state) => Post(d, state, true);

        public override void Send(SendOrPostCallback d, object state) => TerminalPlatform.Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        public bool IsIdle(int quietMs) => Volatile.Read(ref pending) == 0 && clock.ElapsedMilliseconds - Interlocked.Read(ref lastWork) >= quietMs;
    }

    sealed class TerminalPlatformServices : IPlatformServices
    {
        static readonly HashSet<Timer> timers = new HashSet<Timer>();
        static readonly HttpClient http = new HttpClient();
        static readonly double[] sizes = { 14, 10, 12, 16, 20, 14, 46, 24, 20, 12 };

        public bool IsInvokeRequired => !TerminalPlatform.IsUiThread;

        /// <summary>
        /// Always Light here, whereas real platforms report the operating system's theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Reports Device.UWP whatever operating system runs the process.
        /// </summary>
        public string RuntimePlatform => Device.UWP;

        public void BeginInvokeOnMainThread(Action action) => TerminalPlatform.Post(action);

        public Ticker CreateTicker() => new TerminalTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input ?? ""))).ToLowerInvariant();

        /// <summary>
        /// Ignores targetElementType and useOldSizes and reads one fixed table by the enum's value.
        /// Real platforms take the size from the system and the element type.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => sizes[(int)size];

        /// <summary>
        /// Every name gives Color.Default here, whereas real platforms look up the system's named
        /// colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Real platforms return an isolated store for the app, but here every caller gets
        /// NotSupportedException.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage in the terminal host");

        /// <summary>
        /// Device.OpenUri only queues a note for the host to print, and nothing is launched, unlike
        /// on a real platform.
        /// </summary>
        public void OpenUriAction(Uri uri) => TerminalPlatform.Note("open " + uri);

        public void QuitApplication() => TerminalHost.Current?.Quit();

        /// <summary>
        /// Every view measures 100 by 24 whatever the constraints, whereas real platforms measure
        /// the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 24));

        /// <summary>Real time: the callback runs on the UI thread, again after interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var due = interval < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : interval;
            Timer timer = null;
            timer = new Timer(_ => TerminalPlatform.PostQuiet(() =>
            {
                bool again = false;
                try
                {
                    again = callback();
                }
                catch (Exception ex)
                {
                    TerminalPlatform.Note("timer " + ex.GetType().Name + ": " + ex.Message);
                }
                lock (timers)
                {
                    if (again)
                    {
                        timer.Change(due, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        timers.Remove(timer);
                        timer.Dispose();
                    }
                }
            }));
            lock (timers)
            {
                timers.Add(timer);
                timer.Change(due, Timeout.InfiniteTimeSpan);
            }
        }
    }

    sealed class TerminalDeviceInfo : DeviceInfo
    {
        public TerminalDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Landscape;
        }

        /// <summary>
        /// Fixed screen size and a scaling factor of 1, not the real display's values.
        /// </summary>
        public override Size PixelScreenSize => new Size(1920, 1080);

        public override Size ScaledScreenSize => new Size(1920, 1080);

        public override double ScalingFactor => 1;
    }

    /// <summary>Drives animations at about 60 ticks a second on the UI thread.</summary>
    sealed class TerminalTicker : Ticker
    {
        Timer timer;
        int queued;

        protected override void EnableTimer()
        {
            timer ??= new Timer(_ =>
            {
                if (Interlocked.Exchange(ref queued, 1) == 0)
                {
                    TerminalPlatform.PostQuiet(() =>
                    {
                        queued = 0;
                        SendSignals(-1);
                    });
                }
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class TerminalResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so Device.Styles keys resolve to nothing, whereas real platforms
        /// supply system styles under those keys.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
