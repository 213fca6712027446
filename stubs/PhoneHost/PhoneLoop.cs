// Part of the phone stand-in: the phone's main thread, a single-thread loop that is MAUI's
// dispatcher and the SynchronizationContext that async code resumes on.
using System.Collections.Concurrent;

namespace PhoneHost;

public sealed class PhoneLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;

    /// <summary>Raised on the loop after every action it has run.</summary>
    public event Action? Ran;
    /// <summary>Raised on the loop with an exception that reached it: the app's crash.</summary>
    public event Action<Exception>? Crashed;
    public DateTime LastRun { get; private set; } = DateTime.Now;
    public int Pending => queue.Count;
    int operations;
    /// <summary>The app's async void handlers that have started on the loop and not yet ended.</summary>
    public int Operations => operations;

    public PhoneLoop()
    {
        thread = new Thread(Run) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            LastRun = DateTime.Now;
            try
            {
                action();
                Ran?.Invoke();
            }
            catch (Exception e)
            {
                Crashed?.Invoke(e);
            }
            LastRun = DateTime.Now;
        }
    }

    public void Stop() => queue.CompleteAdding();

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        if (queue.IsAddingCompleted)
            return false;
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The phone stand-in has no dispatcher timers");

    public IDispatcher GetForCurrentThread() => this;

    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));

    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => { d(state); return 0; });

    public override SynchronizationContext CreateCopy() => this;

    public override void OperationStarted() => Interlocked.Increment(ref operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref operations);

    /// <summary>Runs f on the loop and waits for its result.</summary>
    public T Invoke<T>(Func<T> f)
    {
        if (!IsDispatchRequired)
            return f();
        var done = new TaskCompletionSource<T>();
        Dispatch(() =>
        {
            try { done.SetResult(f()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }
}
