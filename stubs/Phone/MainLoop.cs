// Stand-in for the phone's main (UI) thread: one loop with a SynchronizationContext, so that
// Device.BeginInvokeOnMainThread, timers and async continuations of the app run on it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace LorviDor.Phone
{
    public sealed class MainLoop : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int running;
        long lastWork = Environment.TickCount64;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public bool IdleFor(int milliseconds)
        {
            return queue.Count == 0 && Volatile.Read(ref running) == 0
                && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= milliseconds;
        }

        public void Enqueue(Action action)
        {
            Interlocked.Exchange(ref lastWork, Environment.TickCount64);
            if (!queue.IsAddingCompleted)
                queue.TryAdd(action);
        }

        public T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
                return function();
            var done = new TaskCompletionSource<T>();
            Enqueue(() =>
            {
                try { done.SetResult(function()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>
        /// Post runs the callback on this loop's thread, not on the thread pool as the base
        /// SynchronizationContext does.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>
        /// Returns itself rather than a new plain context, so copies still post to this loop.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref running, 1);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // On the phone an exception that reaches the main loop ends the app; here it is reported.
                    Phone.Report("app error: " + e.GetType().Name + ": " + e.Message);
                }
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                Interlocked.Exchange(ref running, 0);
            }
        }

        public void Dispose() => queue.CompleteAdding();
    }
}
