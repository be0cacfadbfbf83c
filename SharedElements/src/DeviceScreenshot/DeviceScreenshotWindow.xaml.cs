using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AndroidDebugBridge;
using LogFramework;
using SharedElements.Annotations;
using Utilities;

namespace SharedElements.DeviceScreenshot
{
    /// <summary>
    /// Interaction logic for DeviceScreenshotWindow.xaml
    /// </summary>
    public partial class DeviceScreenshotWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the device monitor.
        /// </summary>
        /// <value>
        /// The device monitor.
        /// </value>
        public DeviceMonitorViewModel DeviceMonitorViewModel { get; private set; }

        private ThreadSafeObservableCollection<ScreenshotViewModel> _FinishedScreenshots;
        public ThreadSafeObservableCollection<ScreenshotViewModel> FinishedScreenshots
        {
            get { return _FinishedScreenshots; }
            private set
            {
                _FinishedScreenshots = value;
                OnPropertyChanged();
            }
        }

        private ScreenshotViewModel _SelectedScreenshot;
        /// <summary>
        /// Gets the selected screenshot.
        /// </summary>
        /// <value>
        /// The selected screenshot.
        /// </value>
        public ScreenshotViewModel SelectedScreenshot
        {
            get { return _SelectedScreenshot; }
            set
            {
                _SelectedScreenshot = value;
                CanDeleteScreenshot = value != null;
                OnPropertyChanged();
            }
        }

        private bool _CanDeleteScreenshot;
        /// <summary>
        /// Gets a value indicating whether this instance can delete screenshot.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can delete screenshot; otherwise, <c>false</c>.
        /// </value>
        public bool CanDeleteScreenshot
        {
            get { return _CanDeleteScreenshot; }
            private set
            {
                _CanDeleteScreenshot = value;
                OnPropertyChanged();
            }
        }

        private string _ImageFolder;
        /// <summary>
        /// Gets the image folder.
        /// </summary>
        /// <value>
        /// The image folder.
        /// </value>
        public string ImageFolder
        {
            get { return _ImageFolder; }
            private set
            {
                _ImageFolder = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Numbers the file names. It is incremented before the capture, so a capture that returns
        /// no data leaves a gap, e.g. Screenshot-1.png then Screenshot-3.png.
        /// </summary>
        private int ImageCounter;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceScreenshotWindow" /> class.
        /// </summary>
        public DeviceScreenshotWindow()
        {
            // Failures are logged rather than thrown so the window can still be shown; properties
            // not yet assigned then stay null.
            try
            {
                DeviceMonitorViewModel = new DeviceMonitorViewModel();
                FinishedScreenshots = new ThreadSafeObservableCollection<ScreenshotViewModel>();
                // The folder name carries month, day, hour and minute, so windows opened within
                // the same minute share a folder. The folder is only created when the first
                // screenshot is taken.
                ImageFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"Screenshots {DateTime.Now.ToString("MM-dd HH-mm")}");
            }
            catch (Exception e) {
                Logger.LogError("Error while initializing window, exception: " + e.Message);
            }

            // The properties are set before InitializeComponent so the first binding pass already
            // sees them.
            InitializeComponent();
        }

        private async void btnNewScreenshot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                byte[] screenshotData;

                // Checked on every capture because the folder may have been changed through the
                // folder dialog.
                if (!Directory.Exists(ImageFolder)) Directory.CreateDirectory(ImageFolder);
                // Replace and Delete stay disabled during the capture and are enabled again
                // afterwards while a screenshot is selected.
                CanDeleteScreenshot = false;
                ImageCounter++;

                // Null when the device cannot be used or a capture is already running.
                screenshotData = await DeviceMonitorViewModel.TakeScreenshotAsync();

                if (screenshotData == null)
                {
                    Logger.LogError("Error while taking screenshot, device did not return any data!");
                    return;
                }

                // Save image
                string path = Path.Combine(ImageFolder, GetNextScreenshotName());
                // The constructor writes the file to disk.
                ScreenshotViewModel viewModel = new ScreenshotViewModel(path, screenshotData);
                FinishedScreenshots.Add(viewModel);
                SelectedScreenshot = viewModel;
            }
            catch (Exception exception)
            {
                Logger.LogError("Error while taking screenshot");
                Logger.LogError(exception);
            }
            finally
            {
                CanDeleteScreenshot = SelectedScreenshot != null;
            }
        }

        private async void btnReplaceScreenshot_Click(object sender, RoutedEventArgs e)
        {
            // SelectedScreenshot is the entry the user picked in the list, or the latest new
            // screenshot; null after a delete.
            if (SelectedScreenshot == null) return;
            try
            {
                CanDeleteScreenshot = false;
                byte[] screenshotData = await DeviceMonitorViewModel.TakeScreenshotAsync();

                if (screenshotData == null)
                {
                    Logger.LogError("Error while taking screenshot, device did not return any data!");
                    return;
                }

                // Save image
                SelectedScreenshot.ReplaceScreenshot(screenshotData);
            }
            catch (Exception exception)
            {
                Logger.LogError("Error while replacing screenshot, exception: " + exception.Message);
            }
            finally
            {
                CanDeleteScreenshot = SelectedScreenshot != null;
            }
        }

        /// <summary>
        /// The file is deleted before the entry is removed; if the delete throws, the entry stays
        /// listed.
        /// </summary>
        private void btnDeleteScreenshot_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedScreenshot == null) return;
            try
            {
                SelectedScreenshot.DeleteScreenshot();
                FinishedScreenshots.Remove(SelectedScreenshot);
                SelectedScreenshot = null;
            }
            catch (Exception exception)
            {
                Logger.LogError("Error while deleting screenshot, exception: " + exception.Message);
            }
        }

        /// <summary>
        /// Gets the name of the next screenshot.
        /// </summary>
        /// <returns></returns>
        private string GetNextScreenshotName()
        {
            // File name from the counter, e.g. 4 gives "Screenshot-4.png". Numbers whose file is
            // already in the folder are skipped, so no earlier screenshot is overwritten.
            while (File.Exists(Path.Combine(ImageFolder, $"Screenshot-{ImageCounter}.png"))) ImageCounter++;
            return $"Screenshot-{ImageCounter}.png";
        }

        private void btnSelectImageFolder_Click(object sender, RoutedEventArgs e)
        {
            ShowDialogResult result = FileSystem.ShowFolderBrowserDialog("Please select the folder where the screenshots will be saved.", ImageFolder);
            // A cancelled dialog keeps the current folder.
            if (!result.Result) return;

            ImageFolder = result.Path;
        }

        private void DeviceScreenshotWindow_OnClosed(object sender, EventArgs e)
        {
            // Device monitoring is stopped when this window closes.
            DeviceMonitorViewModel?.StopListening();
            DeviceMonitor.StopMonitoring();
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
