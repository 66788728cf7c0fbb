// Stand-in for Xamarin.Forms.Platform.UWP (what Forms.Init sets up on Windows): the platform services,
// device info, system resources and the one UI thread. The UI thread is a SynchronizationContext loop
// that the console (or a test) pumps with Run/Settle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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

namespace MinoVan.Client.Host
{
    /// <summary>The UI thread: posted work and timers run only while Run/Settle pumps it.</summary>
    public sealed class UiLoop : SynchronizationContext
    {
        sealed class Timer { public DateTime Due, WaitUntil; public TimeSpan Interval; public Func<bool> Callback; }

        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly List<Timer> _timers = new List<Timer>();
        int _operations;
        bool _dirty = true;
        DateTime _lastWork = DateTime.UtcNow;
        /// <summary>Exceptions that escaped work on the UI thread (on Windows, App.UnhandledException).</summary>
        public readonly List<Exception> Errors = new List<Exception>();
        public int ThreadId { get; private set; } = Environment.CurrentManagedThreadId;

        /// <summary>Runs when the queue is empty, before deciding the UI is idle (the renderer's turn); true when it changed something.</summary>
        public Func<bool> Idle = () => false;
        /// <summary>True while a dialog waits for an answer: work waiting on it counts as settled.</summary>
        public Func<bool> Waiting = () => false;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == ThreadId) d(state);
            else { var done = new ManualResetEventSlim(); Post(s => { try { d(s); } finally { done.Set(); } }, state); done.Wait(); }
        }
        public override SynchronizationContext CreateCopy() => this;
        // async void methods count themselves here, so Settle waits for handlers still awaiting.
        public override void OperationStarted() => Interlocked.Increment(ref _operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public void StartTimer(TimeSpan interval, Func<bool> callback, TimeSpan wait)
        {
            var now = DateTime.UtcNow;
            lock (_timers) _timers.Add(new Timer { Due = now + interval, Interval = interval, Callback = callback, WaitUntil = now + wait });
        }

        /// <summary>Runs the action on the UI thread, then settles.</summary>
        public bool Run(Action action, double timeoutSeconds = 30) { _queue.Add(action); return Settle(timeoutSeconds); }

        /// <summary>Pumps posted work and due timers until idle (nothing queued, no handler awaiting, no timer about to fire) or the timeout.</summary>
        public bool Settle(double timeoutSeconds = 30)
        {
            var old = Current;
            SetSynchronizationContext(this);
            ThreadId = Environment.CurrentManagedThreadId;
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            // Handlers still awaiting from before (such as a loop that never ends) don't hold this settle up.
            var baseline = Volatile.Read(ref _operations);
            try
            {
                while (DateTime.UtcNow < end)
                {
                    if (_queue.TryTake(out var work, 0)) { Do(work); continue; }
                    if (RunDueTimer()) continue;
                    if (_dirty) { _dirty = false; var changed = false; Do(() => changed = Idle()); _dirty = changed; continue; }
                    var quiet = DateTime.UtcNow - _lastWork;
                    bool timerPending; DateTime next;
                    lock (_timers) { timerPending = _timers.Any(t => t.Due <= t.WaitUntil); next = _timers.Count == 0 ? DateTime.MaxValue : _timers.Min(t => t.Due); }
                    if (!timerPending && (Waiting() || (Volatile.Read(ref _operations) <= baseline && quiet.TotalMilliseconds > 50) || quiet.TotalSeconds > 5))
                        return true;
                    var wait = next - DateTime.UtcNow;
                    _queue.TryTake(out work, (int)Math.Clamp(wait.TotalMilliseconds, 0, 20));
                    if (work != null) Do(work);
                }
                return false;
            }
            finally { SetSynchronizationContext(old); }
        }

        void Do(Action work)
        {
            try { work?.Invoke(); }
            catch (Exception ex) { Errors.Add(ex); Console.Error.WriteLine($"[unhandled] {ex}"); }
            _lastWork = DateTime.UtcNow;
            _dirty = true;
        }

        bool RunDueTimer()
        {
            Timer timer;
            lock (_timers) { timer = _timers.FirstOrDefault(t => t.Due <= DateTime.UtcNow); if (timer != null) _timers.Remove(timer); }
            if (timer == null) return false;
            var again = false;
            Do(() => again = timer.Callback());
            if (again) { timer.Due = DateTime.UtcNow + timer.Interval; lock (_timers) _timers.Add(timer); }
            return true;
        }
    }

    /// <summary>Device.PlatformServices as the UWP platform fills it.</summary>
    public sealed class HostPlatformServices : IPlatformServices
    {
        readonly UiLoop _loop;
        public HostPlatformServices(UiLoop loop) { _loop = loop; }

        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != _loop.ThreadId;
        public string RuntimePlatform => Device.UWP;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => _loop.Post(_ => action(), null);
        // A timer's first tick is waited for by Settle unless it lies far ahead.
        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            _loop.StartTimer(interval, callback, interval <= TimeSpan.FromSeconds(5) ? interval : TimeSpan.Zero);
        public Ticker CreateTicker() => new HostTicker(_loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        // Font sizes of the UWP platform (WindowsBasePlatformServices.GetNamedSize).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 15.667, NamedSize.Small => 18.667, NamedSize.Medium => 22.667, NamedSize.Large => 32,
            NamedSize.Body => 14, NamedSize.Caption => 12, NamedSize.Header => 46, NamedSize.Subtitle => 20, NamedSize.Title => 24,
            _ => 14,
        };
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("IsolatedStorage");
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");
        public void QuitApplication() => Environment.Exit(0);
        // No native views: text takes 8 by 20 per character, anything else nothing.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(((view as Label)?.Text?.Length ?? 0) * 8, 20));
    }

    /// <summary>Animation ticker on the UI loop; Settle waits for the first two seconds of an animation.</summary>
    sealed class HostTicker : Ticker
    {
        readonly UiLoop _loop;
        bool _enabled, _running;
        public HostTicker(UiLoop loop) { _loop = loop; }
        protected override void EnableTimer()
        {
            _enabled = true;
            if (!_running)
                _loop.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (_enabled) SendSignals(); return _running = _enabled; }, TimeSpan.FromSeconds(2));
            _running = true;
        }
        protected override void DisableTimer() => _enabled = false;
    }

    /// <summary>A desktop window of 1280 by 800.</summary>
    sealed class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1280, 800);
        public override Size ScaledScreenSize => PixelScreenSize;
        public override double ScalingFactor => 1;
    }

    /// <summary>Application's system resources (the Device.Styles keys), empty here as no native style exists.</summary>
    sealed class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public static class FormsPlatform
    {
        /// <summary>What Forms.Init does: platform services, device info and idiom, system resources.</summary>
        public static UiLoop Init()
        {
            var loop = new UiLoop();
            Device.PlatformServices = new HostPlatformServices(loop);
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Desktop);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            return loop;
        }
    }
}
