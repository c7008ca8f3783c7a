// Stands in for the Android device and its Xamarin.Forms platform: the phone's UI thread. Work
// posted to the main thread (Device.BeginInvokeOnMainThread, timer ticks, await continuations of
// code that ran on it) waits in one queue, which the host runs on the thread driving it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace FormsHost
{
    /// <summary>The main-thread queue of one host.</summary>
    public sealed class MainLoop
    {
        struct Item
        {
            public Action Action;
            public bool Timer;
        }

        readonly object gate = new object();
        readonly Queue<Item> items = new Queue<Item>();
        readonly AutoResetEvent arrived = new AutoResetEvent(false);
        readonly List<Timer> timers = new List<Timer>();
        int operations;
        bool closed;
        bool runningTimer;

        public MainLoop()
        {
            Context = new MainContext(this);
        }

        /// <summary>The synchronization context of the main thread: await comes back here.</summary>
        public MainContext Context { get; }

        /// <summary>The thread now acting as the main thread (the one driving the host).</summary>
        public Thread Thread { get; set; }

        /// <summary>async void methods begun on the main thread and not yet finished.</summary>
        public int Operations => Volatile.Read(ref operations);

        public bool IsMainThread => Thread == System.Threading.Thread.CurrentThread;

        public void Post(Action action) => Post(action, false);

        void Post(Action action, bool timer)
        {
            // Work a timer tick posts (layout passes and the like) is part of the tick.
            timer |= runningTimer && IsMainThread;
            lock (gate)
            {
                if (closed)
                    return;
                items.Enqueue(new Item { Action = action, Timer = timer });
            }
            arrived.Set();
        }

        /// <summary>Runs the first queued item; false when the queue is empty. timer tells whether
        /// the item was a timer tick (or work a tick posted), which doesn't keep the app busy.</summary>
        public bool RunOne(out bool timer)
        {
            Item item;
            lock (gate)
            {
                timer = false;
                if (items.Count == 0)
                    return false;
                item = items.Dequeue();
            }
            timer = item.Timer;
            bool outer = runningTimer;
            runningTimer = item.Timer;
            try
            {
                item.Action();
            }
            finally
            {
                runningTimer = outer;
            }
            return true;
        }

        public void Wait(int milliseconds) => arrived.WaitOne(milliseconds);

        /// <summary>Device.StartTimer: the callback runs on the main thread every interval until it
        /// returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                bool again = callback();
                lock (gate)
                {
                    if (again && !closed)
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                    {
                        timers.Remove(timer);
                        timer.Dispose();
                    }
                }
            }, true));
            lock (gate)
            {
                if (closed)
                {
                    timer.Dispose();
                    return;
                }
                timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }

        internal void OperationStarted() => Interlocked.Increment(ref operations);

        internal void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>The app is gone: its timers stop and nothing more is queued.</summary>
        public void Close()
        {
            lock (gate)
            {
                closed = true;
                items.Clear();
                foreach (var timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
        }
    }

    /// <summary>The main thread's SynchronizationContext, posting to the main-thread queue.</summary>
    public sealed class MainContext : SynchronizationContext
    {
        readonly MainLoop loop;

        public MainContext(MainLoop loop)
        {
            this.loop = loop;
        }

        public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (loop.IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                loop.Post(() =>
                {
                    try { d(state); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }

        public override void OperationStarted() => loop.OperationStarted();

        public override void OperationCompleted() => loop.OperationCompleted();

        public override SynchronizationContext CreateCopy() => this;
    }
}
