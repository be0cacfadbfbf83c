/*
 * Opens an image in the draw9patch Java tool. It launches the jar found under External\Misc beside
 * the executing assembly with the configured Java binary and does not wait for it. Missing paths
 * and launch errors are only logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using AppSettings;
using LogFramework;

namespace ToolWrapper
{
    public static class Draw9PatchTool
    {
        public static void Draw9Patch(string imagePath)
        {
            var appLoc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // GetDirectoryName returns null for a root path, leaving no folder to look for the jar
            // in.
            if (appLoc == null)
            {
                Logger.LogError("Can't get basepath from assembly location!");
                return;
            }
            var draw9PatchJarPath = Path.Combine(appLoc, "External\\Misc\\draw9patch.jar");

            if (!File.Exists(draw9PatchJarPath))
            {
                Logger.LogWarning("Can't find draw9patch.jar. Path: " + draw9PatchJarPath);
                return;
            }

            var processStartInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                FileName = PathSettings.Instance.Java,
                Arguments = String.Format("-jar \"{0}\" \"{1}\"", draw9PatchJarPath, imagePath)
            };

            try
            {
                // Dispose releases only the handle; the Java process keeps running and its exit is
                // never observed.
                Process.Start(processStartInfo).Dispose();
            }
            catch (Exception e)
            {
                Logger.LogWarning("Error executing draw9patch.jar. Exception: " + e.Message);
            }
        }
    }
}
