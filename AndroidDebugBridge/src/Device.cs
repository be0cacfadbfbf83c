using LogFramework;

namespace AndroidDebugBridge
{
    /// <summary>
    /// One device as adb lists it: its serial number and its state ("device", "offline", ...).
    /// </summary>
    public class Device
    {
        public Device(string serialNumber, string state)
        {
            SerialNumber = serialNumber;
            State = state;
        }

        public string SerialNumber { get; private set; }

        public string State { get; private set; }

        public bool IsOffline
        {
            get { return State == "offline"; }
        }

        /// <summary>
        /// The device's screen as PNG bytes, or null if adb failed.
        /// </summary>
        public byte[] GetScreenshotData()
        {
            Logger.LogDebug("Taking screenshot of device " + SerialNumber, DeviceMonitor.LogTag);
            int exitCode;
            string errors;
            var screenshot = DeviceMonitor.ExecuteAdb(string.Format("-s {0} exec-out screencap -p", SerialNumber), out exitCode, out errors);
            if (exitCode != 0 || screenshot.Length == 0)
            {
                Logger.LogError(string.Format("Taking screenshot of device {0} failed, exitcode: {1}, output: {2}", SerialNumber, exitCode, errors.Trim()), DeviceMonitor.LogTag);
                return null;
            }
            return screenshot;
        }

        /// <summary>
        /// For example "HT4A1JT00123 (device)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", SerialNumber, State);
        }
    }
}
