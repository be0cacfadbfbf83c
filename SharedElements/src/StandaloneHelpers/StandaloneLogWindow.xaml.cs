using System;
using System.Windows.Threading;
using LogFramework;
using Utilities;

namespace SharedElements.StandaloneHelpers
{
    /// <summary>
    /// Shows the log of a standalone program: the entries logged before it opened, then each new
    /// one as it comes, coloured by its state.
    /// </summary>
    public partial class StandaloneLogWindow
    {
        public ThreadSafeObservableCollection<LogEntry> Entries { get; private set; }

        public StandaloneLogWindow()
        {
            Entries = new ThreadSafeObservableCollection<LogEntry>();
            foreach (var entry in Logger.Entries)
            {
                Entries.Add(entry);
            }
            Logger.EntryAdded += Logger_EntryAdded;

            InitializeComponent();
        }

        /// <summary>
        /// Entries come from any thread. They are added on the window's thread, in order and
        /// without making the logging thread wait.
        /// </summary>
        private void Logger_EntryAdded(LogEntry entry)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                Entries.Add(entry);
                lbxLog.ScrollIntoView(entry);
            }));
        }

        private void StandaloneLogWindow_OnClosed(object sender, EventArgs e)
        {
            Logger.EntryAdded -= Logger_EntryAdded;
        }
    }
}
