/*
 * Wires a LogcatViewModel to an AvalonEdit text editor and to the window's buttons. The
 * constructor creates and initializes the view model, subscribes to its LogcatChanged event,
 * builds the controls, attaches a colorizer shared with the view model, and then loads the help
 * text. Every change event is marshalled onto the UI thread, replaces the editor's whole text with
 * the view model's generated text, and optionally scrolls to the end. The buttons start or stop
 * the adb listener, keeping the button label in step, and pass SaveFilteredLog to save, upload and
 * open-with, which picks the filtered or the complete log.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using ICSharpCode.AvalonEdit.Document;
using LogFramework;
using SharedElements.Annotations;
using Utilities;
using Brushes = System.Windows.Media.Brushes;

namespace SharedElements.LogcatViewer
{
    /// <summary>
    /// Interaction logic for LogcatWindow.xaml
    /// </summary>
    public partial class LogcatWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// Created and owned by this window; its event handler is attached only in the constructor.
        /// </summary>
        public LogcatViewModel LogcatViewModel { get; private set; }

        private bool _AutoScroll;
        public bool AutoScroll
        {
            get { return _AutoScroll; }
            private set { _AutoScroll = value; PropertyChange("AutoScroll"); }
        }

        #region Buttons

        private string _ToggleButtonText;

        public string ToggleButtonText
        {
            get { return _ToggleButtonText; }
            set
            {
                _ToggleButtonText = value;
                PropertyChange("ToggleButtonText");
            }
        }

        /// <summary>
        /// The toggle button label switches between these two texts as the listener is started and
        /// stopped.
        /// </summary>
        private const string StartButtonText = "Start logcat receiver";
        private const string StopButtonText = "Stop logcat receiver";

        private bool _SaveFilteredLog;
        public bool SaveFilteredLog
        {
            get { return _SaveFilteredLog; }
            private set { _SaveFilteredLog = value; PropertyChange("SaveFilteredLog"); }
        }

        #endregion

        public LogcatWindow()
        {
            // Initialize it
            LogcatViewModel = new LogcatViewModel();
            ToggleButtonText = StartButtonText;
            
            // Initialize creates the lists and the lock, so it must run before any other
            // view-model call. Its default settings raise change notifications before the handler
            // below is attached, so no editor update is tried before the editor exists.
            LogcatViewModel.Initialize();

            // register change events
            LogcatViewModel.LogcatChanged += LogcatViewModel_LogcatChanged;

            InitializeComponent();

            AutoScroll = true;
            // True means save, upload and open-with use the filtered, length-capped visible log
            // rather than the complete log.
            SaveFilteredLog = true;

            // Set our syntax highlighter
            var transformer = new LogcatColorizerLineTransformer(texteditor.Document);
            texteditor.TextArea.TextView.LineTransformers.Add(transformer);
            // Must be set before FilterText is assigned, because the FilterText setter writes
            // straight into the transformer.
            LogcatViewModel.Transformer = transformer;

            ApplyBaseColorToSelection();

            // Load our help
            LogcatViewModel.LoadHelpText();
        }

        /// <summary>
        /// Applies our base color to the selection background if required
        /// </summary>
        private void ApplyBaseColorToSelection()
        {
            // With the setting off, the editor keeps its default selection look.
            if (!AppSettings.UISettings.Instance.ApplyBaseColorToSelectionBackground) return;

            // Called from the constructor on the UI thread, so Invoke runs this block at once.
            Dispatcher.Invoke(() =>
                                                              {
                                                                  texteditor.TextArea.SelectionCornerRadius = 0;
                                                                  texteditor.TextArea.SelectionBrush =
                                                                      new System.Windows.Media.SolidColorBrush(
                                                                          AppSettings.UISettings.Instance.BaseColor);
                                                                  texteditor.TextArea.SelectionBorder =
                                                                      new System.Windows.Media.Pen(
                                                                          new System.Windows.Media.SolidColorBrush(
                                                                              AppSettings.UISettings.Instance.BaseColor),
                                                                          1);
                                                              });
        }

        /// <summary>
        /// Occurs when the logcat changes
        /// </summary>
        private void LogcatViewModel_LogcatChanged()
        {
            // The event can be raised from adb output callbacks or from the file-loading task, so
            // the editor is only touched through the dispatcher. Invoke blocks the raising thread
            // until the update is done.
            Dispatcher.Invoke(() =>
                                        {
                                            // LogcatText rebuilds the whole string from the
                                            // visible log on each read, so each change replaces
                                            // the entire document.
                                            texteditor.Text = LogcatViewModel.LogcatText;
                                            texteditor.TextArea.TextView.Redraw();
                                            if (AutoScroll)
                                            {
                                                texteditor.ScrollToEnd();
                                            }
                                        });
        }

        /// <summary>
        /// Occurs when the start / stop button is pressed
        /// </summary>
        private void Toggle_Click(object sender, RoutedEventArgs e)
        {
            // IsRunning is the view model's own flag, so the label follows whatever state
            // StartListener or StopListener leaves behind.
            if (!LogcatViewModel.IsRunning)
            {
                LogcatViewModel.StartListener();
                ToggleButtonText = StopButtonText;
            }
            else
            {
                LogcatViewModel.StopListener();
                ToggleButtonText = StartButtonText;
            }
            
        }

        /// <summary>
        /// This clears our logcat entries
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            LogcatViewModel.ClearEntries();
        }

        private void LoadLogcatFromFile_Click(object sender, RoutedEventArgs e)
        {
            // select the file
            var result = FileSystem.ShowOpenFileDialog("*.*", "All files");
            if (!result.Result) return;

            // Live capture is stopped first so adb lines don't mix with the file's lines.
            // StopListener does nothing when nothing is running.
            LogcatViewModel.StopListener();
            ToggleButtonText = StartButtonText;
            // Loading runs on a background task and returns at once, and the old entries are
            // cleared inside that task.
            LogcatViewModel.LoadLogcatFromFile(result.Path);
        }

        private void SaveLogcatToFile_Click(object sender, RoutedEventArgs e)
        {
            // select the file
            var result = FileSystem.ShowSaveFileDialog("*.txt", "Text files");
            if (!result.Result) return;

            // The save runs on a background task, and its success dialog is requested here.
            LogcatViewModel.SaveLogcatToFile(result.Path, SaveFilteredLog, true);
        }

        private void UploadLogcatToPastebin_Click(object sender, RoutedEventArgs e)
        {
            LogcatViewModel.UploadLogcatToPastebin(SaveFilteredLog);
        }

        #region Handle window close

        private void window_Closing(object sender, CancelEventArgs e)
        {
            // Ends the adb process together with the window. This has no effect when the listener
            // isn't running.
            LogcatViewModel.StopListener();
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void PropertyChange(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        private void OpenLogcatWith_Click(object sender, RoutedEventArgs e)
        {
            // Generate temporary random folder
            var tmpDir = FileSystem.GetRandomTmpFolder(6);
            // The folder is created before the file is written into it.
            Directory.CreateDirectory(tmpDir);
            
            // Generate temporary file!
            var filePath = Path.Combine(tmpDir, String.Format("logcat_{0}.txt", DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")));

            // Now save it to the text file
            LogcatViewModel.SaveLogcatToFile(filePath, SaveFilteredLog, false);

            // Now open the open_with dialog
            var psi = new ProcessStartInfo("rundll32.exe")
            {
                UseShellExecute = false,
                Arguments = "shell32.dll,OpenAs_RunDLL " + filePath
            };
            // Runs rundll32 with shell32's OpenAs_RunDLL entry, which shows the Windows "Open
            // with" dialog for the temporary file.
            Process.Start(psi);

        }
    }
}
