using System;
using System.IO;
using AppSettings;
using LogFramework;
using Utilities;

namespace ToolWrapper.JavaSource
{
    public static class JavaGenerator
    {
        #region Public methods

        /// <summary>
        ///     Generate java sources from dex file using the jar lib
        /// </summary>
        /// <param name="binaryFilePath">Path to the dex binary</param>
        /// <param name="outputPath">Target directory for generated files</param>
        /// <returns>true if successful, false on error occurrence</returns>
        public static bool GenerateJavaSources(string binaryFilePath, string outputPath)
        {
            var tmpJarFile = FileSystem.GetRandomTmpFile(6, ".jar");
            var dex2JarSucceed = Dex2JarTool.Dex2Jar(binaryFilePath, tmpJarFile);
            if (!dex2JarSucceed)
            {
                Logger.LogError("Dex2Jar failed, aborting java generation!");
                return false;
            }
            try
            {
                if (Directory.Exists(outputPath))
                {
                    Logger.LogDebug("Deleting old java sources");
                    // The delete is recursive, so sources from an earlier run don't mix with the
                    // new ones.
                    Directory.Delete(outputPath, true);
                }
                Directory.CreateDirectory(outputPath);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Deleting old java sources failed! Exception: " + e.Message);
            }

            IJavaDecompiler decompilationTool = ExternalSettings.Instance.UseJdGui
                ? (IJavaDecompiler)JdGuiTool.Instance
                : JadTool.Instance;
            var decompilationSucceed = decompilationTool.DecompileJar(tmpJarFile, outputPath);
            if (!decompilationSucceed)
            {
                Logger.LogError("Java decompilation failed, aborting process!");
                return false;
            }
            return true;
        }

        #endregion
    }
}
