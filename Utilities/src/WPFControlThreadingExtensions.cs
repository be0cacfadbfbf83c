using System.Threading;
using System.Windows.Threading;

namespace Utilities
{
    public static class WPFControlThreadingExtensions
    {
        /// <summary>
        /// Invoke blocks until the action has run. On the dispatcher's own thread the priority is
        /// ignored and the action runs inline.
        /// </summary>
        public static void InvokeIfRequired(this Dispatcher disp, System.Action action, DispatcherPriority priority)
        {
            // invoke if we're on a different thread, otherwise just call the code.
            if (disp.Thread != Thread.CurrentThread)
                disp.Invoke(priority, action);
            else
                action();
        }
    }
}
