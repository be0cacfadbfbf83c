using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AppSettings;
using LogFramework;

namespace AndroidDebugBridge
{
    /// <summary>
    /// Keeps the list of connected devices from "adb devices", read again every second while
    /// monitoring, and tells when it changes.
    /// </summary>
    public static class DeviceMonitor
    {
        internal const string LogTag = "ADB";
        private const int PollInterval = 1000;

        private static readonly object Locker = new object();
        private static List<Device> _Devices = new List<Device>();
        private static Thread MonitorThread;
        private static volatile bool Monitoring;

        /// <summary>
        /// Raised on the monitoring thread (or the caller of StartMonitoring) after Devices changed.
        /// </summary>
        public static event Action DeviceListChanged;

        /// <summary>
        /// A copy of the devices adb listed last, in adb's order.
        /// </summary>
        public static List<Device> Devices
        {
            get
            {
                lock (Locker)
                {
                    return new List<Device>(_Devices);
                }
            }
        }

        /// <summary>
        /// Reads the device list once, then keeps watching it until StopMonitoring. Throws when adb
        /// can't be found.
        /// </summary>
        public static void StartMonitoring()
        {
            if (!File.Exists(PathSettings.Instance.ADB))
            {
                throw new FileNotFoundException("Can't find adb.exe", PathSettings.Instance.ADB);
            }
            lock (Locker)
            {
                if (Monitoring)
                {
                    return;
                }
                Monitoring = true;
            }
            RefreshDevices();
            // A thread left over from an earlier start ends once it is no longer the current one.
            MonitorThread = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(PollInterval);
                    if (!Monitoring || MonitorThread != Thread.CurrentThread)
                    {
                        return;
                    }
                    RefreshDevices();
                }
            }) { IsBackground = true, Name = "DeviceMonitor" };
            MonitorThread.Start();
            Logger.LogDebug("Device monitoring started", LogTag);
        }

        /// <summary>
        /// Stops watching; the last list stays in Devices.
        /// </summary>
        public static void StopMonitoring()
        {
            Monitoring = false;
            Logger.LogDebug("Device monitoring stopped", LogTag);
        }

        private static void RefreshDevices()
        {
            int exitCode;
            string errors;
            var output = Encoding.UTF8.GetString(ExecuteAdb("devices", out exitCode, out errors));
            if (exitCode != 0)
            {
                Logger.LogDebug(string.Format("Listing devices failed, exitcode: {0}, output: {1}", exitCode, errors.Trim()), LogTag);
                return;
            }

            // Lines look like "SERIAL<tab>device"; the header and daemon messages have no tab.
            var devices = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split('\t'))
                .Where(parts => parts.Length == 2)
                .Select(parts => new Device(parts[0].Trim(), parts[1].Trim()))
                .ToList();
            lock (Locker)
            {
                if (devices.Select(d => d.ToString()).SequenceEqual(_Devices.Select(d => d.ToString())))
                {
                    return;
                }
                _Devices = devices;
            }
            Logger.LogDebug("Devices: " + string.Join(", ", devices), LogTag);
            DeviceListChanged?.Invoke();
        }

        /// <summary>
        /// Runs adb with the arguments and returns what it wrote to stdout, unchanged; stderr is
        /// returned as text. A missing adb gives exit code -1.
        /// </summary>
        internal static byte[] ExecuteAdb(string arguments, out int exitCode, out string errors)
        {
            var adb = PathSettings.Instance.ADB;
            if (!File.Exists(adb))
            {
                Logger.LogError("Can't find adb.exe. Path: " + adb, LogTag);
                exitCode = -1;
                errors = "Can't find adb.exe";
                return new byte[0];
            }

            var startInfo = new ProcessStartInfo(adb, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            var errorText = new StringBuilder();
            var process = new Process { StartInfo = startInfo };
            process.ErrorDataReceived += (s, e) => errorText.AppendLine(e.Data);
            process.Start();
            process.BeginErrorReadLine();

            // Stdout is read as bytes, since "exec-out" hands on binary data such as a PNG.
            var output = new MemoryStream();
            process.StandardOutput.BaseStream.CopyTo(output);
            process.WaitForExit();

            exitCode = process.ExitCode;
            errors = errorText.ToString();
            return output.ToArray();
        }
    }
}
