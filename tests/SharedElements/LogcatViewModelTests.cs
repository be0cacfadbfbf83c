/*
 * Runs the logcat view model end to end: a log file written for one device serial is read back
 * through the listener, counted, and filtered by exclude text, verbosity and length. The listener
 * is then stopped, and its adb child process must be gone. A second test checks that an unusable
 * adb path leaves the listener off, and a third checks the built-in help text. Each test creates
 * the view model and calls Initialize before anything else.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SharedElements.LogcatViewer;
using Xunit;

namespace Tests.SharedElements
{
    /// <summary>
    /// The logcat job through the logcat window's view model, on a stand-in device.
    /// </summary>
    public class LogcatViewModelTests
    {
        /// <summary>
        /// Six lines in the level/tag(pid) format; two carry level E and the AndroidRuntime tag, so
        /// the filters below leave 4 and 2 of them.
        /// </summary>
        private static readonly string[] DeviceLog =
        {
            "I/ActivityManager(  512): Start proc com.example.hello",
            "D/dalvikvm( 1033): GC_CONCURRENT freed 200K",
            "W/PackageManager(  512): Unknown permission",
            "E/AndroidRuntime( 1033): FATAL EXCEPTION: main",
            "E/AndroidRuntime( 1033): java.lang.NullPointerException",
            "I/Process( 1033): Sending signal. PID: 1033"
        };

        /// <summary>
        /// Polls up to 100 times at 100 ms, about ten seconds in all, then asserts once more, so a
        /// condition still false after the last sleep fails the test instead of passing silently.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        [Fact]
        public void TheDevicesLogIsReceivedCountedAndFiltered()
        {
            TestEnvironment.Prepare();
            var devices = TestEnvironment.NewDevices("HT4A1");
            File.WriteAllLines(Path.Combine(devices, "HT4A1", "logcat.txt"), DeviceLog);
            var viewModel = new LogcatViewModel();
            viewModel.Initialize();
            var changes = 0;
            viewModel.LogcatChanged += () => changes++;

            viewModel.StartListener();
            // The process id is read by reflection from the non-public LogcatProcess field right
            // after start, so it can be checked after StopListener that the process has exited.
            var adbId = ((Process)typeof(LogcatViewModel).GetField("LogcatProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewModel)).Id;
            try
            {
                Assert.True(viewModel.IsRunning);
                // Lines arrive from the process asynchronously, so the status and counter are
                // waited on rather than read at once.
                WaitFor(() => viewModel.ProgressMessage == "Running..." && viewModel.VisibleEntryCounter == DeviceLog.Length);
                Assert.Equal(DeviceLog.Length, viewModel.EntryCounter);
                Assert.True(changes > 0);
                Assert.All(DeviceLog, line => Assert.Contains(line, viewModel.LogcatText));

                // Exclusion ignores case: the lowercase text still hides both AndroidRuntime
                // lines, leaving 6 - 2 = 4 visible.
                viewModel.ExcludeText = "androidruntime";
                Assert.Equal(4, viewModel.VisibleEntryCounter);
                Assert.DoesNotContain("FATAL", viewModel.LogcatText);
                viewModel.ExcludeText = "";

                // Each filter is cleared before the next one is tried so the counts stay
                // independent; verbosity E keeps only the two error lines.
                viewModel.Verbosity = "E";
                Assert.Equal(2, viewModel.VisibleEntryCounter);
                viewModel.Verbosity = "";

                // A length of 2 keeps the newest entries, the last two lines of DeviceLog;
                // EndsWith allows each visible line to carry a prefix.
                viewModel.LogLength = 2;
                var visible = viewModel.LogcatText.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(2, visible.Length);
                Assert.EndsWith(DeviceLog[4], visible[0]);
                Assert.EndsWith(DeviceLog[5], visible[1]);
            }
            finally
            {
                // Stopping in finally ends the adb process even when an assertion above fails.
                viewModel.StopListener();
            }

            Assert.False(viewModel.IsRunning);
            WaitFor(() => Process.GetProcesses().All(p => p.Id != adbId));
            Assert.Equal("Ready!", viewModel.ProgressMessage);
        }

        [Fact]
        public void WithoutAdbTheListenerDoesNotStart()
        {
            TestEnvironment.Prepare();
            global::AppSettings.PathSettings.Instance.ADB = Path.Combine(TestEnvironment.BinFolder, "missing-adb.exe");
            var viewModel = new LogcatViewModel();
            viewModel.Initialize();

            viewModel.StartListener();

            Assert.False(viewModel.IsRunning);
            TestEnvironment.Prepare();
        }

        [Fact]
        public void TheHelpTextIsShownLineByLine()
        {
            var viewModel = new LogcatViewModel();
            viewModel.Initialize();

            viewModel.LoadHelpText();

            var lines = viewModel.LogcatText.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(12, viewModel.VisibleEntryCounter);
            Assert.EndsWith("Logcat viewer help", lines.First());
            Assert.Contains(lines, l => l.EndsWith("Exclude: hides the entries that contain this text, ignoring case."));
        }
    }
}
