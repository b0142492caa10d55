// The phone stand-in's UI thread: one thread that runs what is posted to it, in order, with this
// SynchronizationContext installed, as Android's main looper does.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace DorneNor.Device
{
    public class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int busy;

        public DateTime LastWork { get; private set; } = DateTime.Now;
        public bool Idle { get { return queue.Count == 0 && busy == 0; } }
        public event Action<Exception> Crashed;

        public Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref busy, 1);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Unlike Android, where an uncaught exception on the main thread ends the
                    // process, the exception goes to Crashed and the loop goes on.
                    Crashed?.Invoke(e);
                }
                finally
                {
                    LastWork = DateTime.Now;
                    Interlocked.Exchange(ref busy, 0);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                queue.Add(() => d(state));
            }
            catch (InvalidOperationException)
            {
                // The phone was switched off: the work is dropped.
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
            {
                // Unlike the base Send, which lets the exception through as is, it arrives wrapped
                // in an AggregateException.
                throw new AggregateException(error);
            }
        }

        public T Run<T>(Func<T> func)
        {
            T result = default(T);
            Send(_ => result = func(), null);
            return result;
        }

        public void Stop()
        {
            queue.CompleteAdding();
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
