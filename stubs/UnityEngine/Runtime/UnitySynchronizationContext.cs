// Stand-in for Unity's UnitySynchronizationContext: continuations posted from any thread run on the main thread when the loop pumps.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private static UnitySynchronizationContext instance;
        private readonly Queue<(SendOrPostCallback callback, object state, ManualResetEvent done)> queue =
            new Queue<(SendOrPostCallback, object, ManualResetEvent)>();
        private readonly int mainThreadId;

        private UnitySynchronizationContext(int mainThreadId)
        {
            this.mainThreadId = mainThreadId;
        }

        /// <summary>Makes the calling thread the main thread and sets this context as its current one.</summary>
        public static void Install()
        {
            // Unity installs its context on the main thread and pumps it every frame by itself.
            // Here the host has to call Install on its loop thread and ExecuteTasks on each pass,
            // or posted continuations never run and a Send from another thread blocks forever.
            if (instance == null || instance.mainThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                instance = new UnitySynchronizationContext(Thread.CurrentThread.ManagedThreadId);
            }
            SetSynchronizationContext(instance);
        }

        /// <summary>Runs the callbacks queued so far (those posted while running wait for the next call).</summary>
        public static void ExecuteTasks() => instance?.Execute();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue((d, state, null));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEvent(false))
            {
                lock (queue)
                {
                    queue.Enqueue((d, state, done));
                }
                done.WaitOne();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        private void Execute()
        {
            (SendOrPostCallback callback, object state, ManualResetEvent done)[] batch;
            lock (queue)
            {
                batch = queue.ToArray();
                queue.Clear();
            }
            foreach (var work in batch)
            {
                try
                {
                    work.callback(work.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    work.done?.Set();
                }
            }
        }
    }
}
