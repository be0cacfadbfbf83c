using Utilities;

namespace AppSettings
{
    /// <summary>
    /// Paths of the external programs the tools run.
    /// </summary>
    public class PathSettings
    {
        public static PathSettings Instance { get; internal set; } = new PathSettings();

        /// <summary>
        /// Full path of adb.exe; empty until found or chosen.
        /// </summary>
        public string ADB { get; set; } = "";

        private string _Java = "";
        /// <summary>
        /// Full path of java.exe. An empty path is looked up once with
        /// <see cref="FileSystem.GetJavaInstallationPath"/> and the result is kept.
        /// </summary>
        public string Java
        {
            get
            {
                if (string.IsNullOrEmpty(_Java))
                {
                    _Java = FileSystem.GetJavaInstallationPath();
                }
                return _Java;
            }
            set { _Java = value; }
        }
    }
}
