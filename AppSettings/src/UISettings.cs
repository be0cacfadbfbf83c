using System.Windows.Media;

namespace AppSettings
{
    /// <summary>
    /// Appearance of the windows.
    /// </summary>
    public class UISettings
    {
        public static UISettings Instance { get; internal set; } = new UISettings();

        public bool ApplyBaseColorToSelectionBackground { get; set; }

        /// <summary>
        /// The base colour as stored, "#AARRGGBB". Kept as text so that the settings load without
        /// the WPF assemblies.
        /// </summary>
        internal string BaseColorCode { get; set; } = "#FF1BA1E2";

        public Color BaseColor
        {
            get { return (Color)ColorConverter.ConvertFromString(BaseColorCode); }
            set { BaseColorCode = value.ToString(); }
        }
    }
}
