/*
 * Exercises ADBTool's static methods against a device whose file system is a local folder, Device,
 * made fresh for every test by the constructor, since xUnit creates a new instance per test. Files
 * placed under Device play the part of files on the phone. Each test checks both the return value
 * and the contents of that folder. The last test points the adb path at a missing file to check
 * the fallbacks.
 */
using System.IO;
using AppSettings;
using ToolWrapper;
using Xunit;

namespace Tests.ToolWrapper
{
    /// <summary>
    /// ADBTool against the adb stand-in with one device.
    /// </summary>
    public class ADBToolTests
    {
        /// <summary>
        /// Root of the device's file system on disk; a device path such as /system/app maps to
        /// Device/system/app.
        /// </summary>
        private readonly string Device;

        public ADBToolTests()
        {
            TestEnvironment.Prepare();
            Device = Path.Combine(TestEnvironment.NewDevices("SERIAL1"), "SERIAL1", "fs");
        }

        [Fact]
        public void PushRemountsAndCopiesAndATargetWithoutSlashIsRefused()
        {
            Directory.CreateDirectory(Path.Combine(Device, "system", "app"));

            // Without a trailing slash the push is refused, and nothing lands either in system/app
            // or as a single file with the path parts run together.
            Assert.False(ADBTool.Push(TestEnvironment.DataFile("hello.apk"), "/system/app"));
            Assert.False(File.Exists(Path.Combine(Device, "system", "app", "hello.apk")));
            Assert.False(File.Exists(Path.Combine(Device, "systemapphello.apk")));

            // With the trailing slash the file keeps its own name inside the target folder.
            Assert.True(ADBTool.Push(TestEnvironment.DataFile("hello.apk"), "/system/app/"));
            Assert.True(File.Exists(Path.Combine(Device, "system", "app", "hello.apk")));
        }

        [Fact]
        public void PullCopiesAFolderAndFailsForAMissingOne()
        {
            Directory.CreateDirectory(Path.Combine(Device, "system", "framework"));
            File.WriteAllText(Path.Combine(Device, "system", "framework", "core.odex"), "odex");
            var target = TestEnvironment.NewTempFolder();

            // The pulled folder is created under target by its last name, so /system/framework
            // ends up as target/framework.
            Assert.True(ADBTool.Pull("/system/framework", target));
            Assert.Equal("odex", File.ReadAllText(Path.Combine(target, "framework", "core.odex")));
            Assert.False(ADBTool.Pull("/system/missing", target));
        }

        [Fact]
        public void InstallPutsAnApkOnTheDeviceAndRefusesOtherFiles()
        {
            // The file has the .apk extension but text content, so the refusal must come from the
            // content, not the name.
            var notAnApk = Path.Combine(TestEnvironment.NewTempFolder(), "notes.apk");
            File.WriteAllText(notAnApk, "text");

            Assert.True(ADBTool.Install(TestEnvironment.DataFile("hello.apk")));
            Assert.True(File.Exists(Path.Combine(Device, "data", "app", "hello.apk")));
            Assert.False(ADBTool.Install(notAnApk));
        }

        [Fact]
        public void ListAppsOnDeviceSortsUserSystemAndFrameworkFiles()
        {
            // One file for each category, plus an odex beside the system apk that must not be
            // listed as an app.
            foreach (var file in new[] { "data/app/User.apk", "system/app/Sys.apk", "system/app/Sys.odex",
                                         "system/framework/framework.jar", "system/framework/framework-res.apk" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Device, file)));
                File.WriteAllText(Path.Combine(Device, file), "");
            }

            var apps = ADBTool.ListAppsOnDevice();

            Assert.Equal(new[] { "/data/app/User.apk" }, apps.UserApps);
            Assert.Equal(new[] { "/system/app/Sys.apk" }, apps.SystemApps);
            // The expected order puts framework-res.apk before framework.jar, which matches
            // character order because '-' comes before '.'.
            Assert.Equal(new[] { "/system/framework/framework-res.apk", "/system/framework/framework.jar" }, apps.FrameworkApps);
        }

        [Fact]
        public void IsBootInsecureReadsRoSecureAndTakesUnreadableAsInsecure()
        {
            var prop = Path.Combine(Device, "default.prop");

            File.WriteAllText(prop, "ro.secure=0\n");
            Assert.True(ADBTool.IsBootInsecure());

            File.WriteAllText(prop, "ro.secure=1\n");
            Assert.False(ADBTool.IsBootInsecure());

            // A default.prop with no ro.secure line counts as insecure, the same as ro.secure=0.
            File.WriteAllText(prop, "ro.debuggable=1\n");
            Assert.True(ADBTool.IsBootInsecure());
        }

        [Fact]
        public void AMissingAdbGivesNoAppsAndAnInsecureBoot()
        {
            // The path is set after the constructor's Prepare, so only this test sees the missing
            // adb.
            PathSettings.Instance.ADB = Path.Combine(Device, "missing-adb.exe");

            var apps = ADBTool.ListAppsOnDevice();

            Assert.Empty(apps.UserApps);
            Assert.Empty(apps.SystemApps);
            Assert.Empty(apps.FrameworkApps);
            // When adb cannot run, the result is three empty lists and an insecure boot, as with
            // an unreadable property.
            Assert.True(ADBTool.IsBootInsecure());
        }
    }
}
