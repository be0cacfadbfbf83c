/*
 * At startup, loads the saved settings, makes sure a path to adb.exe is set, then opens a log
 * window and the screenshot window. The ADB lookup tries, in order, the stored setting, an
 * External folder next to the executable, the PATH variable and finally a file dialog. Closing the
 * screenshot window saves the settings and ends the process.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using AppSettings;
using LogFramework;
using SharedElements;
using SharedElements.DeviceScreenshot;
using Utilities;

namespace StandaloneScreenshotTaker
{
    public partial class App
    {
        #region StartUp & Exit

        /// <summary>
        /// Settings must load before the search, so that a stored ADB path is seen and kept.
        /// </summary>
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            SettingsManager.LoadAllSettings();
            SearchDefaultExternals();

            ThreadHelper.SetUIContext();
            var logWindow = new SharedElements.StandaloneHelpers.StandaloneLogWindow { Icon = new BitmapImage(new Uri("pack://application:,,,/SharedElements;component/ASC_64.png")) };
            logWindow.Show();
            var mainWindow = new DeviceScreenshotWindow();
            var version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            mainWindow.Title = string.Format("Advanced Screenshot Creator - {0}{1}", version, AdminRightsHelper.IsElevated() ? " - Elevated" : "");
            mainWindow.Closed += mainWindow_Closed;
            mainWindow.Show();
        }

        private void SearchDefaultExternals()
        {
            // A stored path to a file that still exists wins, and no search runs.
            if (System.IO.File.Exists(PathSettings.Instance.ADB))
                return;

            // First check in "External" folder
            var path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            path = System.IO.Path.Combine(path, @"External\ADB\adb.exe");
            if (System.IO.File.Exists(path))
            {
                PathSettings.Instance.ADB = path;
                return;
            }

            // Secondly check in all paths system variable
            path = FileSystem.FindBinaryInPathVariable("adb.exe");
            if (System.IO.File.Exists(path))
            {
                PathSettings.Instance.ADB = path;
                return;
            }

            // As last resort ask the user with an open file dialog
            var result = FileSystem.ShowOpenFileDialog("*.exe", "ADB binary", "adb.exe", "", false);
            // A cancelled dialog or a path to a missing file falls through to the error below.
            if (result.Result && System.IO.File.Exists(result.Path))
            {
                PathSettings.Instance.ADB = result.Path;
                return;
            }

            // Startup continues even when no binary is found.
            Logger.LogError("Can't find any adb binary! ASC might not work properly!");
        }

        private void mainWindow_Closed(object sender, EventArgs e)
        {
            SettingsManager.WriteAllSettingsToDisk();
            // The process ends here even though the log window is still open.
            Environment.Exit(0);
        }
        #endregion
    }
}
