using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AndroidDebugBridge;
using LogFramework;
using SharedElements.Annotations;
using Utilities;

namespace SharedElements.DeviceScreenshot
{
    /// <summary>
    /// A view model which helps with listing connected devices.
    /// </summary>
    public class DeviceMonitorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced wholesale only through the setter; DeviceMonitor_DeviceListChanged clears and
        /// refills this same instance.
        /// </summary>
        private ThreadSafeObservableCollection<Device> _Devices;
        /// <summary>
        /// Gets all devices.
        /// </summary>
        /// <value>
        /// All devices.
        /// </value>
        public ThreadSafeObservableCollection<Device> Devices
        {
            get { return _Devices; }
            private set
            {
                _Devices = value;
                OnPropertyChanged();
            }
        }

        private Device _SelectedDevice;
        /// <summary>
        /// Gets the selected device.
        /// </summary>
        /// <value>
        /// The selected device.
        /// </value>
        public Device SelectedDevice
        {
            get { return _SelectedDevice; }
            set
            {
                _SelectedDevice = value;
                // Selecting a device also sets whether a screenshot is allowed: only a non-null
                // device that is not offline enables it.
                CanTakeScreenshot = value != null && !value.IsOffline;
                OnPropertyChanged();
            }
        }

        private bool _IsTakingScreenshot;
        /// <summary>
        /// Gets a value indicating whether this instance is taking a screenshot.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is taking a screenshot; otherwise, <c>false</c>.
        /// </value>
        public bool IsTakingScreenshot
        {
            get { return _IsTakingScreenshot; }
            private set
            {
                _IsTakingScreenshot = value;
                OnPropertyChanged();
            }
        }

        private bool _CanTakeScreenshot;
        /// <summary>
        /// Gets a value indicating whether a screenshot can be taken.
        /// </summary>
        /// <value>
        /// <c>true</c> if the screenshot can be taken; otherwise, <c>false</c>.
        /// </value>
        public bool CanTakeScreenshot
        {
            get { return _CanTakeScreenshot; }
            private set
            {
                _CanTakeScreenshot = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Makes checking and clearing CanTakeScreenshot one step, so only one capture runs.
        /// </summary>
        private readonly object ScreenshotLocker = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceMonitorViewModel" /> class.
        /// </summary>
        public DeviceMonitorViewModel()
        {
            CanTakeScreenshot = false;
            IsTakingScreenshot = false;
            Devices    = new ThreadSafeObservableCollection<Device>();

            // Subscribing before StartMonitoring means no list change raised during start-up is
            // missed.
            DeviceMonitor.DeviceListChanged += DeviceMonitor_DeviceListChanged;
            try
            {
                DeviceMonitor.StartMonitoring();
            }
            catch (Exception e)
            {
                Logger.LogError("Error while starting device monitor, exception: " + e.Message);
            }
            // Fills the list once from the current devices, even when StartMonitoring threw or
            // raised no event.
            DeviceMonitor_DeviceListChanged();
        }

        /// <summary>
        /// Rebuilds Devices from DeviceMonitor.Devices on every change and resets the selection to
        /// the first device, so an earlier choice is not kept. On an empty list SelectedDevice
        /// keeps its previous value.
        /// </summary>
        private void DeviceMonitor_DeviceListChanged()
        {
            Devices.Clear();
            foreach (Device d in DeviceMonitor.Devices)
            {
                Devices.Add(d);
            }

            if (Devices.Count > 0)
            {
                SelectedDevice = Devices.First();
            }
        }

        /// <summary>
        /// Stops handling the device monitor's list changes; the window calls this when it closes.
        /// </summary>
        public void StopListening()
        {
            DeviceMonitor.DeviceListChanged -= DeviceMonitor_DeviceListChanged;
        }

        /// <summary>
        /// Takes a screenshot.
        /// </summary>
        /// <returns></returns>
        public async Task<byte[]> TakeScreenshotAsync()
        {
            // The device call runs on a thread pool thread so the UI stays responsive; the
            // property changes below are raised from that thread. Returns null when no screenshot
            // is allowed.
            return await Task.Run(() =>
            {
                lock (ScreenshotLocker)
                {
                    if (!CanTakeScreenshot) return null;

                    // Cleared while capturing so the bound button is disabled and a second request
                    // returns null instead of starting another capture.
                    CanTakeScreenshot = false;
                }
                IsTakingScreenshot = true;
                try
                {
                    return SelectedDevice.GetScreenshotData();
                }
                finally
                {
                    // Also after a failed capture, so the next one is allowed.
                    IsTakingScreenshot = false;
                    CanTakeScreenshot = true;
                }
            });
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
