/*
 * Zipaligns an APK in place with the bundled External\Misc\zipalign.exe. The original is copied to
 * a .bak file and deleted, and zipalign then writes aligned output from that backup back to the
 * original path. The backup is deleted on success or copied back on a non-zero exit code.
 * Failures, including exceptions, are logged and reported as false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LogFramework;

namespace ToolWrapper
{
    public static class ZipalignTool
    {
        /// <summary>
        /// Resolved once, in the static constructor, from the directory of the executing assembly.
        /// </summary>
        private static readonly string ZipalignPath;

        static ZipalignTool()
        {
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            ZipalignPath = Path.Combine(appPath, "External\\Misc\\zipalign.exe");
        }

        public static bool Zipalign(string apkPath)
        {
            Logger.Log("Zipaligning file: " + apkPath);

            if (!File.Exists(ZipalignPath))
            {
                Logger.LogError("Error: zipalign.exe not found!");
                return false;
            }
            try
            {
                string backupFilePath = apkPath + ".bak";

                // A leftover backup is removed first because File.Copy without overwrite throws
                // when the target exists.
                if (File.Exists(backupFilePath))
                    File.Delete(backupFilePath);

                File.Copy(apkPath, backupFilePath);
                // The original path must be free for zipalign's output; from here its content
                // lives only in the .bak file.
                File.Delete(apkPath);

                string arguments = string.Format("-v 4 {0} {1}", CommandLineArgument.Quote(backupFilePath), CommandLineArgument.Quote(apkPath));
                Logger.LogDebug("ZipalignTool args: " + arguments);

                var startInfo = new ProcessStartInfo(ZipalignPath, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                var process = Process.Start(startInfo);


                process.WaitForExit();
                // Standard error is collected only for the debug log; the exit code alone decides
                // success.
                var error = process.StandardError.ReadToEnd();
                if (!string.IsNullOrEmpty(error))
                {
                    Logger.LogDebug(error);
                }

                if (process.ExitCode != 0)
                {
                    Logger.LogError("Zipaligning failed, restoring backup...");
                    Logger.LogDebug("Exitcode: " + process.ExitCode);
                    // Overwrites a partial output file that zipalign may have left.
                    File.Copy(backupFilePath, apkPath, true);
                    File.Delete(backupFilePath);
                    return false;
                }
                else
                {
                    Logger.LogDebug("Deleting backup-file...");
                    File.Delete(backupFilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while ziplaligning: " + ex.Message);
                return false;
            }

            Logger.LogDebug("Successfully zipaligned: " + apkPath);
            return true;
        }
    }
}
