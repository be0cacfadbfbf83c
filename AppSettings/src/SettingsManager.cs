/*
 * Keeps the settings in one XML file: LoadAllSettings reads it into fresh PathSettings,
 * ExternalSettings and UISettings objects and then publishes them as each class's static Instance,
 * and WriteAllSettingsToDisk serializes the current Instance objects back. The file has a Settings
 * root, one element per settings class and one attribute per value, under the same names in both
 * methods, so a written file loads back to the same values. Read skips missing entries and
 * unparsable values, leaving the new object's default. A missing or unreadable file and a failed
 * write are logged, not thrown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using LogFramework;

namespace AppSettings
{
    /// <summary>
    /// Loads and writes all settings as one XML file in the user's application-data folder.
    /// </summary>
    public static class SettingsManager
    {
        public static string SettingsFilePath
        {
            // Computed on every access and never cached.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AndroidTools", "Settings.xml"); }
        }

        /// <summary>
        /// Replaces every settings instance with one read from the file. A missing file, section or
        /// value, or one that can't be read, keeps its default.
        /// </summary>
        public static void LoadAllSettings()
        {
            // New objects hold the defaults, so anything absent from the file falls back to the
            // default rather than to the value currently in memory.
            var paths = new PathSettings();
            var external = new ExternalSettings();
            var ui = new UISettings();

            XElement root = null;
            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    // Malformed XML throws here and is caught below, leaving root null.
                    root = XDocument.Load(SettingsFilePath).Root;
                }
                else
                {
                    Logger.LogDebug("No settings file found, using the defaults. Path: " + SettingsFilePath);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while loading settings, using the defaults. Exception: " + e.Message);
            }

            if (root != null)
            {
                Read(root, "PathSettings", "ADB", v => paths.ADB = v);
                Read(root, "PathSettings", "Java", v => paths.Java = v);
                Read(root, "ExternalSettings", "AdditionalADBCommands", v => external.AdditionalADBCommands = v);
                Read(root, "ExternalSettings", "ApkToolMaxHeapSize", v => external.ApkToolMaxHeapSize = v);
                Read(root, "ExternalSettings", "Dex2JarMaxHeapSize", v => external.Dex2JarMaxHeapSize = v);
                // Attributes are written through XmlConvert, e.g. 15 as "15" and true as "true",
                // which int.Parse with the invariant culture and bool.Parse read back; a value
                // like "soon" throws FormatException, which Read catches.
                Read(root, "ExternalSettings", "Dex2JarTimeout", v => external.Dex2JarTimeout = int.Parse(v, CultureInfo.InvariantCulture));
                Read(root, "ExternalSettings", "JadTimeout", v => external.JadTimeout = int.Parse(v, CultureInfo.InvariantCulture));
                Read(root, "ExternalSettings", "UseJdGui", v => external.UseJdGui = bool.Parse(v));
                Read(root, "UISettings", "ApplyBaseColorToSelectionBackground", v => ui.ApplyBaseColorToSelectionBackground = bool.Parse(v));
                Read(root, "UISettings", "BaseColor", v => ui.BaseColorCode = v);
            }

            // Published only after every read, so the three Instance values are never assigned
            // from a half-read file.
            PathSettings.Instance = paths;
            ExternalSettings.Instance = external;
            UISettings.Instance = ui;
        }

        /// <summary>
        /// Writes every setting to the file, creating its folder when needed.
        /// </summary>
        public static void WriteAllSettingsToDisk()
        {
            var paths = PathSettings.Instance;
            var external = ExternalSettings.Instance;
            var ui = UISettings.Instance;
            var root = new XElement("Settings",
                new XElement("PathSettings",
                    new XAttribute("ADB", paths.ADB),
                    new XAttribute("Java", paths.Java)),
                new XElement("ExternalSettings",
                    new XAttribute("AdditionalADBCommands", external.AdditionalADBCommands),
                    new XAttribute("ApkToolMaxHeapSize", external.ApkToolMaxHeapSize),
                    new XAttribute("Dex2JarMaxHeapSize", external.Dex2JarMaxHeapSize),
                    new XAttribute("Dex2JarTimeout", external.Dex2JarTimeout),
                    new XAttribute("JadTimeout", external.JadTimeout),
                    new XAttribute("UseJdGui", external.UseJdGui)),
                new XElement("UISettings",
                    new XAttribute("ApplyBaseColorToSelectionBackground", ui.ApplyBaseColorToSelectionBackground),
                    new XAttribute("BaseColor", ui.BaseColorCode)));
            try
            {
                // Does nothing when the folder exists; on the first save it creates it, without
                // which Save would fail.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
                root.Save(SettingsFilePath);
                Logger.LogDebug("Settings written to: " + SettingsFilePath);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while writing settings! Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Hands the value of section/name to assign; a value that assign can't parse is logged and
        /// skipped.
        /// </summary>
        private static void Read(XElement root, string section, string name, Action<string> assign)
        {
            // The ?. covers a missing section and the string cast turns a missing attribute into
            // null; an empty attribute still reaches assign, setting "" on a string setting or
            // failing to parse on an int or bool one.
            var value = (string)root.Element(section)?.Attribute(name);
            if (value == null)
            {
                return;
            }
            try
            {
                assign(value);
            }
            catch (FormatException)
            {
                Logger.LogWarning(string.Format("Can't read setting {0}.{1}: '{2}', using the default.", section, name, value));
            }
        }
    }
}
