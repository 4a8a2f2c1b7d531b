// Part of the phone stand-in: the app's main (UI) thread. Everything the app posts to the main
// thread, timers and async continuations included, runs here one at a time.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace Phone
{
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state, bool counts)> queue = new BlockingCollection<(SendOrPostCallback, object, bool)>();
        readonly Thread thread;
        int operations;
        int busy;
        long lastWork = DateTime.UtcNow.Ticks;

        // An exception that reached the top of the main thread: a phone would crash here.
        public event Action<Exception> Unhandled;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Exchange(ref lastWork, DateTime.UtcNow.Ticks);
            Add((d, state, true));
        }

        // A timer's tick: it runs on the main thread but does not keep the app from being idle.
        public void PostTick(Action tick) => Add((_ => tick(), null, false));

        // Work that comes once the phone is switched off (an answer from the server coming back
        // late, a timer's tick) is dropped.
        void Add((SendOrPostCallback, object, bool) work)
        {
            try
            {
                queue.Add(work);
            }
            catch (InvalidOperationException) when (queue.IsAddingCompleted)
            {
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try { d(s); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, state);
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default;
            Send(_ => result = func(), null);
            return result;
        }

        public void Invoke(Action action) => Send(_ => action(), null);

        // async void methods (the app's event handlers) count here while they run.
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        // Waits until the app has nothing left to do: no queued work, and either no handler
        // still running or one waiting on the user (a dialog), or a long quiet spell.
        // waitingOnUser is called off the main thread.
        public void WaitIdle(Func<bool> waitingOnUser, int maxMilliseconds = 30000)
        {
            var start = DateTime.UtcNow;
            while ((DateTime.UtcNow - start).TotalMilliseconds < maxMilliseconds)
            {
                Thread.Sleep(20);
                if (Volatile.Read(ref busy) > 0 || queue.ToArray().Any(item => item.counts))
                    continue;
                var quiet = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - Interlocked.Read(ref lastWork)).TotalMilliseconds;
                if (quiet < 40)
                    continue;
                if (Volatile.Read(ref operations) <= 0 || waitingOnUser() || quiet > 5000)
                    return;
            }
        }

        public void Stop() => queue.CompleteAdding();

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state, counts) in queue.GetConsumingEnumerable())
            {
                if (counts)
                    Interlocked.Increment(ref busy);
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Unhandled?.Invoke(e);
                }
                finally
                {
                    if (counts)
                    {
                        Interlocked.Decrement(ref busy);
                        Interlocked.Exchange(ref lastWork, DateTime.UtcNow.Ticks);
                    }
                }
            }
        }
    }
}
