using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using AppSettings;
using LogFramework;
using Ookii.Dialogs.Wpf;
using SharedElements.Properties;
using Utilities;
using Utilities.Web;

namespace SharedElements.LogcatViewer
{
    /// <summary>
    /// The logcat viewmodel made for the logcat watcher
    /// </summary>
    public class LogcatViewModel : BaseINCPViewModel
    {

        #region Properties & Fields

        // our logcat process
        private Process LogcatProcess;

        // Whether we're already started
        public bool IsRunning { get; private set; }

        // the complete log
        private List<LogcatEntry> CompleteLog;

        // after filtering this is our visible log
        private Queue<LogcatEntry> VisibleLog; 

        // the transformer
        public LogcatColorizerLineTransformer Transformer { private get; set; }

        // The final logcat as string, this is changed when the logcat or filter is changed
        // Also note: this shouldn'T get called frequently since it is an generative method!
        public string LogcatText
        {
            // Rebuilds the whole text from a snapshot of VisibleLog on every read, so each read
            // costs time in proportion to the visible entries. The window reads it once per
            // LogcatChanged.
            get
            {
                return GenerateLogcatText();
            }
        }

        #region Filter & Exclude text

        /// <summary>
        /// Null or empty means no filter. Otherwise the match is a case-insensitive substring test
        /// against each entry's RawMessage.
        /// </summary>
        private string _FilterText;
        // the filter text which tells us which data we want to show
        public string FilterText
        {
            get { return _FilterText; }
            set { _FilterText = value;
                // Transformer must be assigned before FilterText is first set, because the setter
                // forwards the value so the colouring follows the same filter text.
                Transformer.FilterText = value;
                DoUpdateVisibleLog();
                OnPropertyChanged("FilterText");
            }
        }

        /// <summary>
        /// An entry is kept only when its lower-cased RawMessage starts with this value. For
        /// example "e" keeps lines beginning with "E" or "e". Null or empty keeps all.
        /// </summary>
        private string _Verbosity;
        public string Verbosity
        {
            get { return _Verbosity; }
            set { _Verbosity = value; DoUpdateVisibleLog(); OnPropertyChanged("Verbosity"); }
        }

        /// <summary>
        /// An entry whose lower-cased RawMessage contains this text is dropped even if it matches
        /// FilterText.
        /// </summary>
        private string _ExcludeText;
        // the exclude text which tells us which data we want to exclude
        public string ExcludeText
        {
            get { return _ExcludeText; }
            set { _ExcludeText = value; DoUpdateVisibleLog(); OnPropertyChanged("ExcludeText"); }
        }

        // How many logs will be shown overall
        private int _LogLength;
        /// <summary>
        /// Upper bound on VisibleLog, with the oldest matching entries dropped first. With 600
        /// matches and a length of 500, the first 100 go and the newest 500 stay.
        /// </summary>
        public int LogLength
        {
            get { return _LogLength; }
            set { _LogLength = value; DoUpdateVisibleLog(); OnPropertyChanged("LogLength"); }
        }

        // This tells the model if it's allowed to update the visible logcat based off the filter or not
        private bool _UpdateVisibleLog;
        public bool UpdateVisibleLog
        {
            get { return _UpdateVisibleLog; }
            set
            {
                _UpdateVisibleLog = value;
                // Only switching on triggers a rebuild. Switching off just stops HandleMessage
                // from rebuilding once per line.
                if (value)
                {
                    DoUpdateVisibleLog();
                }
                OnPropertyChanged("UpdateVisibleLog");
            }
        }


        private long _EntryCounter;
        public long EntryCounter
        {
            get { return _EntryCounter; }
            set
            {
                _EntryCounter = value;
                OnPropertyChanged("EntryCounter");
            }
        }

        private long _VisibleEntryCounter;
        public long VisibleEntryCounter
        {
            get { return _VisibleEntryCounter; }
            set
            {
                _VisibleEntryCounter = value;
                OnPropertyChanged("VisibleEntryCounter");
            }
        }

        

        private string _ProgressMessage;
        public string ProgressMessage
        {
            get { return _ProgressMessage; }
            set
            {
                _ProgressMessage = value;
                OnPropertyChanged("ProgressMessage");
            }
        }

        #endregion

        #endregion

        #region Events

        public event Action LogcatChanged;

        #endregion

        /// <summary>
        /// Our generic construct method
        /// </summary>
        public void Initialize()
        {
            // The lock object and both lists must exist before the defaults below, since setting
            // LogLength already runs a rebuild that locks and reads them.
            _locker = new object();

            // initials our lists
            CompleteLog = new List<LogcatEntry>();
            VisibleLog = new Queue<LogcatEntry>();
            // Empty means no initial-data timeout is registered.
            InitialDataTimeout = "";

            // set up defaults
            LogLength = 500;
            // Assigned after LogLength, so the rebuild it triggered has already run. False here
            // does not rebuild again.
            UpdateVisibleLog = false;
            ProgressMessage = "Ready!";
        }

        /// <summary>
        /// This loads our help text
        /// </summary>
        public void LoadHelpText()
        {
            // load from lines
            LoadLogcatFromLines(Resources.LogcatHelpFile.Split(new []{"\r\n"}, StringSplitOptions.None));

            // update
            DoUpdateVisibleLog();
        }

        /// <summary>
        /// Starts the logcat listener
        /// </summary>
        public void StartListener()
        {
            // Checked before IsRunning changes, so a missing binary leaves the model stopped.
            if (!File.Exists(PathSettings.Instance.ADB))
            {
                Logger.LogError("Can't find ADB binary, make sure you installed ALV correctly or try to put an ADB binary in your PATH variable and restart ALV");
                return;
            }
            // if it's already started, don't start it again
            if(IsRunning) return;

            // set up our progress message
            ProgressMessage = "Retrieving logcat...";

            // let's start the logcat watcher
            InitialDataTransferFinished = false;
            // Both flags are set before the process starts so the first output lines already see
            // the initial-load state.
            IsRunning = true;
            // Switched on so that HandleMessage can switch it off at the first real logcat entry of
            // the initial dump.
            UpdateVisibleLog = true;

            // First clear the old entries
            ClearEntries();

            // Now reset our filter
            DoUpdateVisibleLog();

            // Create process info
            ProcessStartInfo procInfo = new ProcessStartInfo
            {
                FileName = PathSettings.Instance.ADB,
                Arguments = "logcat",
                CreateNoWindow = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // Create the logcat process with this process info
            LogcatProcess = new Process { StartInfo = procInfo };
            LogcatProcess.OutputDataReceived += LogcatProcess_OutputDataReceived;
            // Standard error goes through the same handler, so adb error lines enter the log like
            // normal output.
            LogcatProcess.ErrorDataReceived += LogcatProcess_OutputDataReceived;
            // Start the logcat process!
            LogcatProcess.Start();
            // Asynchronous reading can only begin after Start. The handlers then run on
            // thread-pool threads, not the UI thread.
            LogcatProcess.BeginOutputReadLine();
            LogcatProcess.BeginErrorReadLine();
        }

        /// <summary>
        /// Kills the LogcatProcess
        /// </summary>
        public void StopListener()
        {
            // if it's not running yet, don't stop it again
            if(!IsRunning) return;

            IsRunning = false;
            // Deletes a pending timeout, so it can't mark this stopped session as running, and
            // clears the token so the next start registers a fresh timeout.
            if (!string.IsNullOrEmpty(InitialDataTimeout)) TimeoutHelper.DeleteTimeOut(InitialDataTimeout);
            InitialDataTimeout = "";
            InitialDataTransferFinished = false;
            try
            {
                if (!LogcatProcess.HasExited)
                {
                    LogcatProcess.CancelOutputRead();
                    // Output reading is cancelled before the kill so no further lines from this
                    // process are handled.
                    LogcatProcess.Kill();
                }
            }
            catch (Exception e)
            {
                // HasExited or Kill can throw if the process is already gone. The failure is only
                // logged, and the model still counts as stopped.
                Logger.LogError("Can't stop logcat, error: " + e.Message);
            }
            LogcatProcess.Dispose();
            ProgressMessage = "Ready!";
        }

        /// <summary>
        /// This will clear our logcat entries
        /// </summary>
        public void ClearEntries()
        {
            lock (_locker)
            {
                CompleteLog.Clear();
            }
            EntryCounter = CompleteLog.Count;
            // Now reset our filter
            DoUpdateVisibleLog();
        }

        #region the processing

        // Our main variables which are used for filtering
        private string InitialDataTimeout;
        private bool InitialDataTransferFinished;
        private object _locker;

        /// <summary>
        /// Gets called when we receive output from our logcat process, line by line!
        /// </summary>
        private void LogcatProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Handle this message
            var parsed = HandleMessage(e.Data);

            // adb first sends its buffered history as a fast burst. Each real logcat entry during
            // that burst restarts one shared timeout, and once the 800 timeout elapses with no
            // such line, live redrawing resumes with a single rebuild.
            if (parsed && !InitialDataTransferFinished && IsRunning)
            {
                if (!string.IsNullOrEmpty(InitialDataTimeout))
                {
                    TimeoutHelper.ResetTimeOut(InitialDataTimeout);
                }
                else
                {
                    // Runs when the timeout fires, outside this handler's call. Setting
                    // UpdateVisibleLog to true triggers the rebuild of everything gathered during
                    // the burst.
                    InitialDataTimeout = TimeoutHelper.RegisterTimeOut(800, () =>
                    {
                        InitialDataTransferFinished = true;
                        UpdateVisibleLog = true;
                        ProgressMessage = "Running...";
                        InitialDataTimeout = "";
                    });
                }
            }
        }

        /// <summary>
        /// Handles an input message
        /// </summary>
        /// <param name="msg"></param>
        private bool HandleMessage(string msg)
        {
            bool isRealEntry;
            var entry = LogcatEntry.GenerateEntry(msg, out isRealEntry);
            // During the initial burst, the first real logcat entry turns live redrawing off so the
            // history is not re-filtered once per line. The timeout in the output handler turns it
            // back on.
            if (!InitialDataTransferFinished)
            {
                if (UpdateVisibleLog)
                {
                    // Wait a little bit, don't draw logcat
                    if (isRealEntry)
                    {
                        UpdateVisibleLog = false; // We need to have this flag because we need a bit of time on stance
                    }
                }
            }
            // Lines that yield no entry are dropped, but the counter below is still refreshed.
            if (entry != null)
            {
                lock (_locker)
                {
                    CompleteLog.Add(entry);
                }

                if (UpdateVisibleLog)
                {
                    DoUpdateVisibleLog();
                }
            }
            EntryCounter = CompleteLog.Count;
            // Returns whether the line is a real logcat entry, not whether an entry was added.
            return isRealEntry;
        }

        /// <summary>
        /// Updates the visible log
        /// </summary>
        private void DoUpdateVisibleLog()
        {
            // first update it
            GenerateVisibleLog();

            // now check how long it is
            CutLogLengths();

            // Dispatch the event that the LogcatChanged
            Logcat_Changed();
        }

        /// <summary>
        /// This cuts the logs lengths to the specified length
        /// </summary>
        private void CutLogLengths()
        {
            // first check if the length has been met
            lock (_locker)
            {
                // A LogLength of zero or less empties the visible log.
                while (VisibleLog.Count > LogLength)
                {
                    VisibleLog.Dequeue();
                }
            }

            VisibleEntryCounter = VisibleLog.Count;
        }

        /// <summary>
        /// This generates our visible log based off the filter & exlude text
        /// </summary>
        private void GenerateVisibleLog()
        {
            lock (_locker)
            {
                VisibleLog.Clear();
            }
            // we will first generate a list with the entries since we're going to foreach the source
            List<LogcatEntry> logCopy;
            lock (_locker)
            {
                // Filtering walks a copy, so lines added by the output thread meanwhile don't
                // disturb the loop. They show up on the next rebuild.
                logCopy = CompleteLog.ToList();
            }

            foreach (var log in logCopy)
            {
                // All three checks below compare lower-cased text, which makes them
                // case-insensitive. An entry must pass all of them.
                string logMsg = log.RawMessage.ToLower();

                // check if our filter allows this message
                if (!string.IsNullOrEmpty(FilterText) && !logMsg.Contains(FilterText.ToLower()))
                {
                    continue;
                }

                // check if our exlude doesn't exlude this message 
                if (!string.IsNullOrEmpty(ExcludeText) && logMsg.Contains(ExcludeText.ToLower()))
                {
                    continue;
                }

                // check verbosity
                if (!string.IsNullOrEmpty(Verbosity) && !logMsg.StartsWith(Verbosity.ToLower()))
                {
                    continue;
                }


                // Ok we're here so we can add this to our visible log!
                lock (_locker)
                {
                    VisibleLog.Enqueue(log);
                }
            }
        }

        /// <summary>
        /// This generates a logcat text from the visible log
        /// </summary>
        /// <returns></returns>
        private string GenerateLogcatText()
        {
            // First we will copy the current visible log since we're not gonna foreach the actual filtered visible log
            List<LogcatEntry> visibleLogCopy;

            lock (_locker)
            {
                visibleLogCopy = VisibleLog.ToList();
            }
            
            // apparently StringBuilder.Append + StringBuilder.Tostring() is faster then String += operator
            StringBuilder builder = new StringBuilder();
            foreach (var log in visibleLogCopy)
            {
                // Each entry is written through its ToString, and every line, including the last,
                // ends in CRLF.
                builder.Append(log);
                builder.Append("\r\n");
            }
            return builder.ToString();
        }

        /// <summary>
        /// This loads logcat from lines
        /// </summary>
        private void LoadLogcatFromLines(IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                HandleMessage(line);
            }

            // DoUpdateVisibleLog ignores the UpdateVisibleLog flag, so this one rebuild shows the
            // loaded lines even if HandleMessage switched live redrawing off.
            DoUpdateVisibleLog();
        }

        #region File handling

        /// <summary>
        /// Loads logcat from a file, this is done in a separate thread since loading logcat data from a file is a heavy action!
        /// </summary>
        public void LoadLogcatFromFile(string filePath)
        {
            // Runs on a thread-pool thread. A missing file is ignored with no message.
            Task.Factory.StartNew(() =>
            {
                if (!File.Exists(filePath)) return;
                // Entries are cleared before reading, so a read failure leaves an empty log rather
                // than the previous one.
                ClearEntries();
                try
                {
                    // load the file
                    var fileContents = File.ReadAllLines(filePath);
                    // now send it to a parser
                    LoadLogcatFromLines(fileContents);
                    ModernAlertWindow.ShowDialog("Logcat successfully loaded from file!", "Success", MessageBoxButton.OK);
                }
                catch (Exception e)
                {
                    Logger.LogError("Can't load logcat from file, exception: " + e.Message);
                }
            });
        }

        /// <summary>
        /// This saves logcat to file, also in a different thread for the same reason as loading it.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="filtered"></param>
        /// <param name="showDialog"></param>
        public void SaveLogcatToFile(string filePath, bool filtered, bool showDialog = true)
        {
            Task.Run(() =>
            {
                // Saves a copy taken under the lock, since the listener adds lines meanwhile. Each
                // entry becomes one line via ToString.
                List<LogcatEntry> toSave;
                lock (_locker) toSave = filtered ? VisibleLog.ToList() : CompleteLog.ToList();
                var formatted = toSave.Select(e => e.ToString()).ToList();
                try
                {

                    File.WriteAllLines(filePath, formatted);
                    // False is passed by Open with, which launches another program instead of
                    // showing a success dialog.
                    if (showDialog)
                    {
                        ModernAlertWindow.ShowDialog("Logcat successfully saved to file!", "Success", MessageBoxButton.OK);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("Can't save logcat to file, exception: " + e.Message);
                }
            });
        }

        #endregion

        #region Pastebin handling

        /// <summary>
        /// This uploads our logcat to pastebin
        /// </summary>
        public void UploadLogcatToPastebin(bool filtered)
        {
            Task.Run(() =>
            {
                // set up our vars
                var title = string.Format("Logcat - {0}", DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss]"));
                var credentialDialog = new CredentialDialog
                {
                    Target = "vts_pastebin",
                    MainInstruction = "Please enter your pastebin account details or cancel this window to upload as a guest"
                };
                // Cancelling the dialog returns false, and the log is then uploaded as a guest.
                var auth = credentialDialog.ShowDialog();

                if (auth)
                {
                    // we're going to use authentication
                    Pastebin.Login(credentialDialog.UserName, credentialDialog.Password);
                }

                List<LogcatEntry> toSave;
                lock (_locker) toSave = filtered ? VisibleLog.ToList() : CompleteLog.ToList();
                IEnumerable<string> saving = toSave.Select(e => e.ToString());
                StringBuilder builder = new StringBuilder();
                foreach (var line in saving)
                {
                    builder.Append(line + "\r\n");
                }

                // Upload it now
                string url, statusText;
                // Posted as unlisted. On success url holds the paste address, and on failure
                // statusText holds the reason.
                bool result = Pastebin.Send(builder.ToString(), title, Pastebin.PasteVisibility.Unlisted, out url, out statusText);

                // Open it
                if (result)
                {
                    ModernAlertWindow.ShowDialog("Upload successful! Press 'Okay' to open it.", "Done", MessageBoxButton.OK);
                    try
                    {
                        // Starting a URL goes through the shell, which opens it in the default
                        // browser.
                        Process.Start(url);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Failed to open pastebin entry! Exception: " + e.Message);
                    }
                }
                else // upload failed
                {
                    ModernAlertWindow.ShowDialog("Upload to Pastebin failed! Error: " + statusText, "Error",
                       MessageBoxButton.OK);
                }
            }); // end task
        }
        #endregion 

        #endregion 

        #region Event invokers

        private void Logcat_Changed()
        {
            // With no subscriber there is nothing to notify.
            if (LogcatChanged != null)
                LogcatChanged();
        }

        #endregion

        #region Garbage dispose

        public override void DisposeObject()
        {
        }

        #endregion
    }
}
