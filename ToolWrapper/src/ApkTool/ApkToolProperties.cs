namespace ToolWrapper.ApkTool
{
    /// <summary>
    /// What ApkTool found about its environment.
    /// </summary>
    public class ApkToolProperties
    {
        /// <summary>
        /// The folder holding the installed framework files; null until one is found.
        /// </summary>
        public string FrameworkPath { get; set; }
    }
}
