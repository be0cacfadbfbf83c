/*
 * Hands license registration and adding or removing a context-menu entry to a separate
 * UACHelperProcess.exe in this assembly's directory. Each public method passes a command and its
 * string arguments to RunUACHelper, which quotes every argument, starts the helper, blocks until
 * it exits and reports success only for exit code zero. Problems are logged and returned as false
 * rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LogFramework;

namespace ToolWrapper
{
    public static class UACHelper
    {
        /// <summary>
        /// Because this constant is true, the helper runs with a visible, normal window.
        /// </summary>
        public const bool DebugMode = true;

        public static bool RegisterLicense(string licensePath)
        {
            return RunUACHelper(UACHelperCommand.RegisterLicense, licensePath);
        }

        public static bool RegisterContextMenuEntry(
            string entryName,
            string extension,
            string entryVisibleName,
            string cmdPath,
            string iconPath)
        {
            return RunUACHelper(UACHelperCommand.RegisterContextMenuEntry, entryName, extension, entryVisibleName, cmdPath, iconPath);
        }

        public static bool UnregisterContextMenuEntry(string entryName, string extension)
        {
            return RunUACHelper(UACHelperCommand.UnregisterContextMenuEntry, entryName, extension);
        }

        private static bool RunUACHelper(UACHelperCommand command, params string[] parameters)
        {
            try
            {
                string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string helperPath = Path.Combine(appPath, "UACHelperProcess.exe");
                if (!File.Exists(helperPath))
                {
                    Logger.LogError("Can't find UAC Helper");
                    return false;
                }

                string paramsString = "";
                foreach (string parameter in parameters)
                {
                    paramsString += CommandLineArgument.Quote(parameter) + " ";
                }

                // The enum member's name comes first, then the quoted arguments with a trailing
                // space, e.g. RegisterLicense "C:\x.lic" followed by a space.
                var startInfo = new ProcessStartInfo(helperPath, string.Format("{0} {1}", command, paramsString))
                {
                    CreateNoWindow = !DebugMode,
                    WindowStyle = DebugMode ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden,
                };

                var p = Process.Start(startInfo);
                p.WaitForExit();
                // The exit code is read before Dispose, since the process object can't report it
                // afterwards.
                int exitCode = p.ExitCode;
                p.Dispose();
                if (exitCode != 0)
                {
                    Logger.LogError("UAC helper failed with exitcode: " + exitCode);
                }
                return exitCode == 0;
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed launch, is logged and turned into a false
                // result.
                Logger.LogError("Error while executing UACHelper, exception: " + ex.Message);
                return false;
            }
        }
    }
}
