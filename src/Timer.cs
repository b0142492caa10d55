/*
 * Periodic timer built on a cancellation token source. After dueTime milliseconds it runs the
 * callback with its state on the thread pool, waits period milliseconds and repeats until
 * cancelled. Each cycle therefore lasts the callback's run time plus period. Cancelling before
 * dueTime ends skips the loop entirely, because the continuation runs only when the first delay
 * completes normally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorneNor.Shared
{
    public sealed class Timer : CancellationTokenSource
    {
        public bool IsDisposed { get; private set; }

        public Timer(Action<object> callback, object state, int dueTime, int period)
        {
            Task.Delay(dueTime, Token).ContinueWith(async (t, s) =>
            {
                var tuple = (Tuple<Action<object>, object>)s;

                while (!IsCancellationRequested)
                {
                    await Task.Run(() => tuple.Item1(tuple.Item2));
                    // This delay is not tied to the token, so a cancel during the wait takes
                    // effect only once the wait ends and the loop condition is checked.
                    await Task.Delay(period);
                }
            },
            Tuple.Create(callback, state),
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.OnlyOnRanToCompletion,
            TaskScheduler.Default);
        }

        protected override void Dispose(bool disposing)
        {
            // Marked disposed first; a disposing call then cancels, which ends the loop at its
            // next check.
            IsDisposed = true;
            if (disposing)
            {
                Cancel();
            }

            base.Dispose(disposing);
        }
    }
}
