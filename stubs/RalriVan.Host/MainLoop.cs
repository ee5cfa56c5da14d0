// Stand-in for the UI thread of MAUI's platform: one thread that runs what is dispatched to it,
// installed as MainThread's implementation and as MAUI's dispatcher.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace RalriVan.Host;

public sealed class MainLoop : IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;

    public MainLoop()
    {
        _thread = new Thread(() =>
        {
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine($"Erro na thread principal: {e}"); }
            }
        }) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    public bool IsMainThread => Thread.CurrentThread == _thread;

    public bool IsDispatchRequired => !IsMainThread;

    public bool Dispatch(Action action)
    {
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LoopTimer(this);

    /// <summary>
    /// Every thread gets this same loop here. MAUI's own platform providers give null on a thread
    /// that has no dispatcher of its own.
    /// </summary>
    public IDispatcher GetForCurrentThread() => this;

    private sealed class LoopTimer(MainLoop loop) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => loop.Dispatch(() =>
            {
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
