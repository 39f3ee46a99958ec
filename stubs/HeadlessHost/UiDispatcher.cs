// Stands in for the Windows UI thread and its dispatcher (WinUI's DispatcherQueue), which plain
// net10.0 lacks: one dedicated thread runs the queued work in order, timers tick on it, and awaits
// made on it come back to it.
using System.Collections.Concurrent;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;

namespace HeadlessHost;

/// <summary>
/// The app's UI thread. Every thread gets this dispatcher, as there is only the one UI thread.
/// </summary>
public sealed class UiDispatcher : IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _queue = new();
    private readonly Thread _thread;

    public UiDispatcher()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    /// <summary>Exceptions that escaped work run on the UI thread (a crash on a device).</summary>
    public ConcurrentQueue<Exception> Errors { get; } = new();

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    IDispatcher? IDispatcherProvider.GetForCurrentThread() => this;

    internal void Post(SendOrPostCallback callback, object? state) => _queue.Add((callback, state));

    /// <summary>Runs <paramref name="work"/> on the UI thread and completes when it has.</summary>
    public Task InvokeAsync(Func<Task> work) => InvokeAsync(async () => { await work(); return true; });

    public Task InvokeAsync(Action work) => InvokeAsync(() => { work(); return Task.FromResult(true); });

    public Task<T> InvokeAsync<T>(Func<T> work) => InvokeAsync(() => Task.FromResult(work()));

    public Task<T> InvokeAsync<T>(Func<Task<T>> work)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(async () =>
        {
            try { done.SetResult(await work()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task;
    }

    private void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
        foreach (var (callback, state) in _queue.GetConsumingEnumerable())
        {
            try
            {
                callback(state);
            }
            catch (Exception ex)
            {
                Errors.Enqueue(ex);
                Console.Error.WriteLine($"Unhandled exception on the UI thread: {ex}");
            }
        }
    }

    private sealed class UiSynchronizationContext(UiDispatcher dispatcher) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => dispatcher.Post(d, state);

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (!dispatcher.IsDispatchRequired)
                d(state);
            else
                dispatcher.InvokeAsync(() => d(state)).GetAwaiter().GetResult();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class UiTimer(UiDispatcher dispatcher) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            if (_timer != null) return;
            var period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            _timer = new Timer(_ => dispatcher.Dispatch(OnTick), null, period, IsRepeating ? period : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (_timer == null) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

/// <summary>The animation ticker, firing on the UI thread as the platform's does.</summary>
public sealed class UiTicker(IDispatcher dispatcher) : Ticker
{
    private IDispatcherTimer? _timer;

    public override bool IsRunning => _timer?.IsRunning ?? false;

    public override void Start()
    {
        if (_timer != null) return;
        _timer = dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(1000.0 / MaxFps);
        _timer.Tick += (_, _) => Fire?.Invoke();
        _timer.Start();
    }

    public override void Stop()
    {
        _timer?.Stop();
        _timer = null;
    }
}
