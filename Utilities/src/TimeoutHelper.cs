using System;
using System.Collections.Generic;
using System.Timers;
using LogFramework;

namespace Utilities
{
    public static class TimeoutHelper
    {
        /// <summary>
        /// Entries are removed both by callers and by the timer's thread-pool thread when a timeout
        /// fires, so every access locks the dictionary.
        /// </summary>
        private static readonly Dictionary<string, TimeOut> TimeOuts;
        static TimeoutHelper()
        {
            TimeOuts = new Dictionary<string, TimeOut>();
        }
        public static string RegisterTimeOut(int milliseconds, Action action)
        {
            lock (TimeOuts)
            {
                // A timer that fires before the entry is added waits here, so it finds the entry.
                var to = new TimeOut(milliseconds, action);
                if (milliseconds > 0) TimeOuts.Add(to.ID, to);
                return to.ID;
            }
        }

        public static void ResetTimeOut(string id)
        {
            if (string.IsNullOrEmpty(id)) return;
            lock (TimeOuts)
            {
                if (!TimeOuts.ContainsKey(id))
                {
                    Logger.LogFatalError("Can't find timeout! ID: " + id);
                    return;
                }
                var to = TimeOuts[id];
                to.ResetTimer();
            }
        }

        public static void DeleteTimeOut(string id)
        {
            // A null id throws ArgumentNullException from ContainsKey.
            lock (TimeOuts)
            {
                if (!TimeOuts.ContainsKey(id))
                {
                    Logger.LogFatalError("Can't find timeout! ID: " + id);
                    return;
                }
                var to = TimeOuts[id];
                to.Delete();
                TimeOuts.Remove(id);
            }
        }
    }

    public class TimeOut
    {
        public string ID { get; private set; }
        private readonly Timer Timer;
        private Action Action;
        private bool Executed;

        public TimeOut(int milliseconds, Action action)
        {
            // A zero or negative delay runs the action synchronously, and RegisterTimeOut does not
            // store the entry. No timer is created, so there is nothing to reset.
            if (milliseconds < 0) milliseconds = 0;
            ID = Guid.NewGuid().ToString();
            Action = action;
            Executed = false;
            if (milliseconds > 0)
            {
                // AutoReset false makes the timer fire once. Elapsed is raised on a thread-pool
                // thread.
                Timer = new Timer(milliseconds) { AutoReset = false };
                Timer.Elapsed += Timer_Elapsed;
                Timer.Start();
            }
            else
            {
                Executed = true;
                if (Action != null)
                {
                    Action();
                }
            }
        }

        public void ResetTimer()
        {
            if (Executed) return;
            if (Timer == null) return;
            // Restarts the full interval: a 5000 ms timeout reset at 4000 ms fires 9000 ms after
            // creation.
            Timer.Stop();
            Timer.Start();
        }

        public void Delete()
        {
            // Set first so an Elapsed already in flight does nothing.
            Executed = true;
            Action = null;
            if (Timer != null)
            {
                Timer.Stop();
                Timer.Elapsed -= Timer_Elapsed;
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Executed) return;
            // Set before the action runs so a late Elapsed or a reset during the action is
            // ignored.
            Executed = true;
            Timer.Stop();
            if (Action != null)
            {
                Action();
            }
            // Firing removes the entry, so its ID is no longer valid afterwards.
            TimeoutHelper.DeleteTimeOut(ID);
        }
    }
}
