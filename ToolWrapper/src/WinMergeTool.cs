/*
 * Launches the WinMerge executable bundled under External/WinMerge in this assembly's directory,
 * either on a built comparison of two paths or with no arguments. Both methods first check that
 * the directory and executable exist, log and return early if not, and catch launch exceptions the
 * same way. Neither waits for WinMerge to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LogFramework;

namespace ToolWrapper
{
    public static class WinMergeTool
    {
        public static void Compare(string left, string right, bool includeSubFolders, bool leftReadOnly, bool rightReadOnly, string leftDescription, string rightDescription)
        {
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // GetDirectoryName gives null for a root or null location, leaving no base path to
            // combine with.
            if(appPath == null)
            {
                Logger.LogError("Can't get application directory!");
                return;
            }

            string winMergePath = Path.Combine(appPath, "External/WinMerge/WinMergeU.exe");
            if (!File.Exists(winMergePath))
            {
                Logger.LogError("Can't find WinMerge! Path: " + winMergePath);
                return;
            }

            // These fixed switches always come first; the optional ones follow, and both paths go
            // last.
            string command = "/e /x /u /f *.* ";

            if (includeSubFolders)
                command += "/r ";
            if (leftReadOnly)
                command += "/wl ";
            if (rightReadOnly)
                command += "/wr ";
            // A null or empty description adds no /dl or /dr switch at all.
            if (leftDescription != null && leftDescription != "")
                command += string.Format("/dl {0} ", CommandLineArgument.Quote(leftDescription));
            if (rightDescription != null && rightDescription != "")
                command += string.Format("/dr {0} ", CommandLineArgument.Quote(rightDescription));

            // E.g. subfolders and left read-only set, no descriptions, and paths C:\a and C:\b
            // give /e /x /u /f *.* /r /wl "C:\a" "C:\b" with a trailing space.
            command += string.Format("{0} {1} ", CommandLineArgument.Quote(left), CommandLineArgument.Quote(right));

            var startInfo = new ProcessStartInfo(winMergePath, command);

            try
            {
                // Only the Process handle is released; WinMerge keeps running, and ?. covers a
                // null return from Start.
                Process.Start(startInfo)?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't open WinMerge, exception: " + ex.Message);
            }
        }

        public static void OpenWinMerge()
        {
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (appPath == null)
            {
                Logger.LogError("Can't get application directory!");
                return;
            }
            string winMergePath = Path.Combine(appPath, "External/WinMerge/WinMergeU.exe");
            if (!File.Exists(winMergePath))
            {
                Logger.LogError("Can't find WinMerge! Path: " + winMergePath);
                return;
            }

            try
            {
                Process.Start(winMergePath);
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't open WinMerge, exception: " + ex.Message);
            }
        }

    }
}
