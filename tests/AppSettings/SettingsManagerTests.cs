/*
 * Round-trips settings through SettingsManager's real file: each test starts with the file removed
 * by the constructor, and Dispose removes what the test wrote, puts back the saved bytes if there
 * were any and reloads, so the static Instance objects hold the user's settings again for later
 * code.
 */
using System;
using System.IO;
using AppSettings;
using Xunit;

namespace Tests.AppSettings
{
    /// <summary>
    /// Works on the real settings file; a file that was there before is put back afterwards.
    /// </summary>
    public class SettingsManagerTests : IDisposable
    {
        private readonly byte[] SavedSettings;

        public SettingsManagerTests()
        {
            if (File.Exists(SettingsManager.SettingsFilePath))
            {
                SavedSettings = File.ReadAllBytes(SettingsManager.SettingsFilePath);
            }
            File.Delete(SettingsManager.SettingsFilePath);
        }

        public void Dispose()
        {
            File.Delete(SettingsManager.SettingsFilePath);
            if (SavedSettings != null)
            {
                File.WriteAllBytes(SettingsManager.SettingsFilePath, SavedSettings);
            }
            SettingsManager.LoadAllSettings();
        }

        [Fact]
        public void WrittenValuesComeBackAfterLoadingAndAMissingFileGivesTheDefaults()
        {
            SettingsManager.LoadAllSettings();
            // With no file, these are the defaults of fresh settings objects.
            Assert.Equal("1024m", ExternalSettings.Instance.ApkToolMaxHeapSize);
            Assert.Equal(120, ExternalSettings.Instance.Dex2JarTimeout);
            Assert.Equal("", PathSettings.Instance.ADB);

            PathSettings.Instance.ADB = "/opt/adb/adb.exe";
            PathSettings.Instance.Java = "/usr/bin/java";
            ExternalSettings.Instance.AdditionalADBCommands = "-s SERIAL";
            ExternalSettings.Instance.JadTimeout = 15;
            ExternalSettings.Instance.UseJdGui = true;
            UISettings.Instance.ApplyBaseColorToSelectionBackground = true;
            SettingsManager.WriteAllSettingsToDisk();
            // Changed after writing, so the asserts below can only pass if the values come from
            // the file.
            ExternalSettings.Instance.JadTimeout = 99;
            PathSettings.Instance.ADB = "";

            SettingsManager.LoadAllSettings();

            Assert.Equal("/opt/adb/adb.exe", PathSettings.Instance.ADB);
            Assert.Equal("/usr/bin/java", PathSettings.Instance.Java);
            Assert.Equal("-s SERIAL", ExternalSettings.Instance.AdditionalADBCommands);
            Assert.Equal(15, ExternalSettings.Instance.JadTimeout);
            Assert.True(ExternalSettings.Instance.UseJdGui);
            Assert.True(UISettings.Instance.ApplyBaseColorToSelectionBackground);
            // Never set by the test, so this checks that a default is written and read back
            // unchanged.
            Assert.Equal("1024m", ExternalSettings.Instance.Dex2JarMaxHeapSize);
        }

        [Fact]
        public void AnUnreadableValueKeepsItsDefaultAndTheOthersLoad()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsManager.SettingsFilePath));
            File.WriteAllText(SettingsManager.SettingsFilePath,
                "<Settings><ExternalSettings JadTimeout=\"soon\" Dex2JarTimeout=\"30\" /></Settings>");

            SettingsManager.LoadAllSettings();

            // "soon" makes int.Parse throw FormatException, which Read catches, so JadTimeout
            // keeps its default while Dex2JarTimeout in the same element still loads; PathSettings
            // and UISettings, absent from this file, keep theirs.
            Assert.Equal(60, ExternalSettings.Instance.JadTimeout);
            Assert.Equal(30, ExternalSettings.Instance.Dex2JarTimeout);
        }
    }
}
