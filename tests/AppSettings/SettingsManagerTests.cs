using System.IO;
using AppSettings;
using Xunit;

namespace Tests.AppSettings
{
    public class SettingsManagerTests
    {
        [Fact]
        public void WrittenValuesComeBackAfterLoadingAndAMissingFileGivesTheDefaults()
        {
            File.Delete(SettingsManager.SettingsFilePath);
            try
            {
                SettingsManager.LoadAllSettings();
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
                ExternalSettings.Instance.JadTimeout = 99;
                PathSettings.Instance.ADB = "";

                SettingsManager.LoadAllSettings();

                Assert.Equal("/opt/adb/adb.exe", PathSettings.Instance.ADB);
                Assert.Equal("/usr/bin/java", PathSettings.Instance.Java);
                Assert.Equal("-s SERIAL", ExternalSettings.Instance.AdditionalADBCommands);
                Assert.Equal(15, ExternalSettings.Instance.JadTimeout);
                Assert.True(ExternalSettings.Instance.UseJdGui);
                Assert.True(UISettings.Instance.ApplyBaseColorToSelectionBackground);
                Assert.Equal("1024m", ExternalSettings.Instance.Dex2JarMaxHeapSize);
            }
            finally
            {
                File.Delete(SettingsManager.SettingsFilePath);
                SettingsManager.LoadAllSettings();
            }
        }

        [Fact]
        public void AnUnreadableValueKeepsItsDefaultAndTheOthersLoad()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsManager.SettingsFilePath));
            File.WriteAllText(SettingsManager.SettingsFilePath,
                "<Settings><ExternalSettings JadTimeout=\"soon\" Dex2JarTimeout=\"30\" /></Settings>");
            try
            {
                SettingsManager.LoadAllSettings();

                Assert.Equal(60, ExternalSettings.Instance.JadTimeout);
                Assert.Equal(30, ExternalSettings.Instance.Dex2JarTimeout);
            }
            finally
            {
                File.Delete(SettingsManager.SettingsFilePath);
                SettingsManager.LoadAllSettings();
            }
        }
    }
}
