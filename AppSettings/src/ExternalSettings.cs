namespace AppSettings
{
    /// <summary>
    /// Options passed to the external programs.
    /// </summary>
    public class ExternalSettings
    {
        public static ExternalSettings Instance { get; internal set; } = new ExternalSettings();

        /// <summary>
        /// Put before every adb command, for example "-s SERIAL".
        /// </summary>
        public string AdditionalADBCommands { get; set; } = "";

        /// <summary>
        /// The -Xmx suffix for apktool's java, for example "1024m".
        /// </summary>
        public string ApkToolMaxHeapSize { get; set; } = "1024m";

        /// <summary>
        /// The -Xmx suffix for dex2jar's java, for example "1024m".
        /// </summary>
        public string Dex2JarMaxHeapSize { get; set; } = "1024m";

        /// <summary>
        /// Seconds dex2jar may run before it is killed.
        /// </summary>
        public int Dex2JarTimeout { get; set; } = 120;

        /// <summary>
        /// Seconds jad may run before it is killed.
        /// </summary>
        public int JadTimeout { get; set; } = 60;

        /// <summary>
        /// Decompile java with JD-GUI instead of jad.
        /// </summary>
        public bool UseJdGui { get; set; }
    }
}
