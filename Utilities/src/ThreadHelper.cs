/*
 * Remembers the UI thread's task scheduler and dispatcher so other code can send work there.
 * SetUIContext must run on the UI thread before ExecuteInUIContext. Work called from another
 * scheduler is queued to the UI scheduler as a task, and work already running on it runs inline.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Utilities
{
    public static class ThreadHelper
    {
        private static TaskScheduler UIScheduler { get; set; }
        public static bool IsInitialized { get; private set; }
        public static Dispatcher UIDispatcher { get; private set; }

        static ThreadHelper()
        {
            IsInitialized = false;
        }

        public static void SetUIContext()
        {
            // Throws if the calling thread has no synchronization context, which is why this must
            // run on the UI thread.
            UIScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            UIDispatcher = Dispatcher.CurrentDispatcher;
            IsInitialized = true;
        }

        public static Task ExecuteInUIContext(Action action)
        {
            var current = TaskScheduler.Current;
            // Compares task schedulers, not threads: UI-thread code that runs outside a task sees
            // the default scheduler here, so its action is queued.
            if (current != UIScheduler)
            {
                var t = new Task(action);
                t.Start(UIScheduler);
                return t;
            }
            action();
            return null;
        }

        public static void ExecuteInUIContextAndWait(Action action)
        {
            var t = ExecuteInUIContext(action);
            if (t != null) t.Wait();
        }
    }
}
