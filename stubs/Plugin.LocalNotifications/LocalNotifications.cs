// Plain stand-in for Plugin.LocalNotifications: a notification is scheduled in the phone's log and
// shown there when its time comes (a timer); cancelling drops the one waiting under that id.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Util;

namespace Plugin.LocalNotifications
{
    public class CrossLocalNotifications
    {
        private const string Tag = "Notification";
        private readonly Dictionary<int, Timer> scheduled = new Dictionary<int, Timer>();

        public static CrossLocalNotifications Current { get; } = new CrossLocalNotifications();

        /// <summary>Shows the notification at notifyTime, replacing one still waiting under the same id.</summary>
        public void Show(string title, string body, int id, DateTime notifyTime)
        {
            Cancel(id, false);
            var text = title + " | " + body;
            var delay = notifyTime - DateTime.Now;
            if (delay <= TimeSpan.Zero)
            {
                Log.Info(Tag, "notification shown: " + text);
                return;
            }
            Log.Info(Tag, "notification scheduled " + id + " at " + notifyTime.ToString("yyyy-MM-dd HH:mm:ss") + ": " + text);
            lock (scheduled)
            {
                Timer timer = null;
                // The timer lives only in this process, so a waiting notification is lost when the
                // app ends, unlike the library, which schedules it with Android's alarm service.
                timer = new Timer(_ =>
                {
                    lock (scheduled)
                    {
                        if (!scheduled.TryGetValue(id, out var current) || current != timer)
                        {
                            return;
                        }
                        scheduled.Remove(id);
                    }
                    timer.Dispose();
                    Log.Info(Tag, "notification shown: " + text);
                });
                scheduled[id] = timer;
                timer.Change(delay, Timeout.InfiniteTimeSpan);
            }
        }

        public void Cancel(int id)
        {
            Cancel(id, true);
        }

        private void Cancel(int id, bool log)
        {
            lock (scheduled)
            {
                if (scheduled.Remove(id, out var timer))
                {
                    timer.Dispose();
                }
            }
            if (log)
            {
                Log.Info(Tag, "notification cancelled " + id);
            }
        }
    }
}
