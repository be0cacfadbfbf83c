using System.Globalization;
using System.Resources;

namespace SharedElements.Properties
{
    /// <summary>
    /// The string resources of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _ResourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                return _ResourceManager ?? (_ResourceManager = new ResourceManager("SharedElements.Properties.Resources", typeof(Resources).Assembly));
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// The logcat viewer's help text, lines separated by CRLF.
        /// </summary>
        internal static string LogcatHelpFile
        {
            get { return ResourceManager.GetString("LogcatHelpFile", Culture); }
        }
    }
}
