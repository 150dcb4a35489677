// Phone stand-in: the app's single UI thread. Work posted to it runs in order; async continuations come
// back to it through its SynchronizationContext, as on a phone. It counts what is still under way (posted
// work, async void methods, delayed work, HTTP requests), so that the screen is printed once the app has
// settled.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace PhoneStandIn;

public class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    private readonly TextWriter _output;
    private int _running;
    private int _asyncVoidMethods;
    private int _delayed;
    private int _httpRequests;

    public UiThread(TextWriter output)
    {
        _output = output;
        DiagnosticListener.AllListeners.Subscribe(this);
        _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    private void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            try
            {
                work();
            }
            catch (Exception exception)
            {
                var inner = exception is AggregateException { InnerException: not null } aggregate ? aggregate.InnerException : exception;
                _output.WriteLine($"error: {inner.GetType().Name}: {inner.Message}");
            }
            finally
            {
                Interlocked.Decrement(ref _running);
            }
        }
    }

    public void Run(Action work)
    {
        Interlocked.Increment(ref _running);
        _queue.Add(work);
    }

    /// <summary>Nothing posted, running or under way for a short while; with <paramref name="waiting"/>, async void methods may still wait (on an alert).</summary>
    public bool IsIdle(bool waiting) =>
        _running == 0 && _delayed == 0 && _httpRequests == 0 && (waiting || _asyncVoidMethods == 0);

    // SynchronizationContext
    public override void Post(SendOrPostCallback callback, object state) => Run(() => callback(state));

    public override void Send(SendOrPostCallback callback, object state)
    {
        if (Thread.CurrentThread == _thread)
        {
            callback(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        Run(() => { try { callback(state); } finally { done.Set(); } });
        done.Wait();
    }

    public override void OperationStarted() => Interlocked.Increment(ref _asyncVoidMethods);
    public override void OperationCompleted() => Interlocked.Decrement(ref _asyncVoidMethods);
    public override SynchronizationContext CreateCopy() => this;

    // IDispatcher and IDispatcherProvider
    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        Run(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Interlocked.Increment(ref _delayed);
        Task.Delay(delay).ContinueWith(_ => Run(() => { Interlocked.Decrement(ref _delayed); action(); }));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    private class Timer : IDispatcherTimer
    {
        private readonly UiThread _thread;
        private System.Threading.Timer _timer;

        public Timer(UiThread thread) => _thread = thread;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;

        public void Start() => _timer ??= new System.Threading.Timer(_ => _thread.Run(() =>
        {
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    // HTTP requests under way, from the runtime's HttpClient diagnostics
    void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
    {
        if (listener.Name == "HttpHandlerDiagnosticListener")
            listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
    }

    void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> value)
    {
        if (value.Key == "System.Net.Http.HttpRequestOut.Start")
            Interlocked.Increment(ref _httpRequests);
        else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
            Interlocked.Decrement(ref _httpRequests);
    }

    void IObserver<DiagnosticListener>.OnCompleted() { }
    void IObserver<DiagnosticListener>.OnError(Exception error) { }
    void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
    void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
}
