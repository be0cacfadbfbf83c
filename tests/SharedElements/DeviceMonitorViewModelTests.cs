using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidDebugBridge;
using AppSettings;
using SharedElements.DeviceScreenshot;
using Xunit;

namespace Tests.SharedElements
{
    /// <summary>
    /// The screenshot job through the screenshot window's view model, on stand-in devices.
    /// </summary>
    public class DeviceMonitorViewModelTests : IDisposable
    {
        public DeviceMonitorViewModelTests()
        {
            TestEnvironment.Prepare();
        }

        public void Dispose()
        {
            DeviceMonitor.StopMonitoring();
        }

        [Fact]
        public async Task TwoDevicesAreListedAndTheSelectedOnesScreenIsTaken()
        {
            var devices = TestEnvironment.NewDevices("HT4A1", "ZX1G2");
            var screen = TestEnvironment.Png(8, 12);
            var secondScreen = TestEnvironment.Png(6, 4);
            File.WriteAllBytes(Path.Combine(devices, "HT4A1", "screen.png"), screen);
            File.WriteAllBytes(Path.Combine(devices, "ZX1G2", "screen.png"), secondScreen);

            var viewModel = new DeviceMonitorViewModel();

            Assert.Equal(new[] { "HT4A1 (device)", "ZX1G2 (device)" }, viewModel.Devices.Select(d => d.ToString()));
            Assert.Equal("HT4A1", viewModel.SelectedDevice.SerialNumber);
            Assert.True(viewModel.CanTakeScreenshot);
            Assert.Equal(screen, await viewModel.TakeScreenshotAsync());
            // True again once a capture has finished.
            Assert.True(viewModel.CanTakeScreenshot);

            viewModel.SelectedDevice = viewModel.Devices[1];
            Assert.Equal(secondScreen, await viewModel.TakeScreenshotAsync());
        }

        [Fact]
        public async Task AnOfflineDeviceGivesNoScreenshotUntilTheMonitorSeesItOnline()
        {
            var devices = TestEnvironment.NewDevices("HT4A1");
            File.WriteAllText(Path.Combine(devices, "HT4A1", "state"), "offline");
            File.WriteAllBytes(Path.Combine(devices, "HT4A1", "screen.png"), TestEnvironment.Png(4, 4));

            var viewModel = new DeviceMonitorViewModel();
            Assert.True(viewModel.SelectedDevice.IsOffline);
            Assert.False(viewModel.CanTakeScreenshot);
            Assert.Null(await viewModel.TakeScreenshotAsync());

            File.WriteAllText(Path.Combine(devices, "HT4A1", "state"), "device");
            // Polls up to 50 times 100 ms, five seconds, for the monitor to report the device
            // online.
            for (var i = 0; i < 50 && !viewModel.CanTakeScreenshot; i++)
            {
                await Task.Delay(100);
            }
            Assert.False(viewModel.SelectedDevice.IsOffline);
            Assert.NotNull(await viewModel.TakeScreenshotAsync());
        }

        [Fact]
        public async Task AFailedCaptureAllowsTheNextOne()
        {
            var devices = TestEnvironment.NewDevices("HT4A1");
            var screen = TestEnvironment.Png(4, 4);
            File.WriteAllBytes(Path.Combine(devices, "HT4A1", "screen.png"), screen);
            var viewModel = new DeviceMonitorViewModel();
            // The monitor's thread ends at its next look at the devices, before adb is broken.
            DeviceMonitor.StopMonitoring();
            await Task.Delay(1500);

            var adb = PathSettings.Instance.ADB;
            // The adb path points at a data file that is not a program, so the capture throws; the
            // real path is restored before the next one.
            PathSettings.Instance.ADB = TestEnvironment.DataFile("hello.apk");
            await Assert.ThrowsAnyAsync<Exception>(() => viewModel.TakeScreenshotAsync());
            PathSettings.Instance.ADB = adb;

            // The failed capture must not leave the view model busy.
            Assert.True(viewModel.CanTakeScreenshot);
            Assert.Equal(screen, await viewModel.TakeScreenshotAsync());
        }

        [Fact]
        public async Task ADeviceWithoutAScreenGivesNoData()
        {
            TestEnvironment.NewDevices("HT4A1");

            Assert.Null(await new DeviceMonitorViewModel().TakeScreenshotAsync());
        }
    }
}
