/*
 * Wraps the adb executable at PathSettings.Instance.ADB so callers can push, install, pull,
 * reboot, forward ports and query a device. Every public operation goes through one of two routes.
 * Execute passes one argument string to adb and reports success as exit code 0. The private Shell
 * opens an interactive "adb shell" and types commands on its standard input. Both routes first run
 * "adb start-server" and wait for it. They then prefix
 * ExternalSettings.Instance.AdditionalADBCommands, changing that shared setting to end in a space
 * if it lacks one. Lines from stdout and stderr are collected together and logged under the "ADB"
 * tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AppSettings;
using LogFramework;

namespace ToolWrapper
{
    public static class ADBTool
    {
        private const string ADBLogTag = "ADB";

        /// <summary>
        /// The file name of apk is appended directly to targetDir, so targetDir must end with '/'.
        /// For example, "/system/app/" plus "Foo.apk" gives "/system/app/Foo.apk". Any other
        /// targetDir returns false before adb is run at all.
        /// </summary>
        public static bool Push(string apk, string targetDir)
        {
            Logger.LogDebug(String.Format("Pushing '{0}' to '{1}'", Path.GetFileName(apk), targetDir), ADBLogTag);

            if (!targetDir.EndsWith("/"))
            {
                Logger.LogError("Pushpath does not end with '/', this might lead to serious damage on your device, aborting push!", ADBLogTag);
                return false;
            }

            Logger.LogDebug("Mounting /system...", ADBLogTag);
            // A failed remount only logs a warning; the return value depends on the push alone.
            bool retVal = Execute("remount");

            if (!retVal)
            {
                Logger.LogWarning("System remount failed, trying to push anyway. Consider a manual remount in case of failure.", ADBLogTag);
            }

            Logger.LogDebug("Pushing apk...", ADBLogTag);

            targetDir += Path.GetFileName(apk);
            // Both paths are quoted so spaces in them stay inside one argument.
            retVal = Execute(String.Format("push \"{0}\" \"{1}\"", apk, targetDir));

            if (retVal)
            {
                Logger.LogSuccess("Apk successfully pushed", ADBLogTag);
            }
            else
            {
                Logger.LogError("Pushing apk failed!", ADBLogTag);
            }

            return retVal;
        }

        public static bool Install(string apkPath)
        {
            Logger.LogDebug("Installing apk: " + apkPath, ADBLogTag);

            // "-r" tells adb install to replace an already installed copy of the package.
            bool retVal = Execute(String.Format("install -r \"{0}\"", apkPath));

            if (retVal)
            {
                Logger.LogSuccess("Apk successfully installed", ADBLogTag);
            }
            else
            {
                Logger.LogError("Installing apk failed!", ADBLogTag);
            }

            return retVal;
        }

        public static bool Reboot()
        {
            Logger.Log("Rebooting", LogState.Default, ADBLogTag);

            bool retVal = Execute("reboot");

            return retVal;
        }

        /// <summary>
        /// Runs su and then a case-insensitive find for .apk and .jar files under three
        /// directories, all in one shell session. Each returned line is sorted into the user,
        /// system or framework list by its path prefix.
        /// </summary>
        public static DeviceApplications ListAppsOnDevice()
        {
            List<string> output = Shell(new List<string>
            {
                "su",
                "find /data/app /system/app /system/framework -type f \\( -iname \"*.apk\" -o -iname \"*.jar\" \\)"
            }) ?? new List<string>();

            var userApps = new List<string>();
            var systemApps = new List<string>();
            var frameworkApps = new List<string>();

            // Shell returns null when adb.exe is missing, which leaves all three lists empty. Lines
            // from stderr, such as su or find errors, are in the output too but match no prefix.
            foreach (string path in output)
            {
                // Trimming is only for the prefix test; the stored line keeps its original
                // whitespace.
                if (path.Trim().StartsWith("/data/app/"))
                {
                    userApps.Add(path);
                }

                if (path.Trim().StartsWith("/system/app/"))
                {
                    systemApps.Add(path);
                }

                if (path.Trim().StartsWith("/system/framework/"))
                {
                    frameworkApps.Add(path);
                }
            }

            return new DeviceApplications(userApps, systemApps, frameworkApps);
        }

        /// <summary>
        /// Copies sourceFile from the device into destinationFolder and returns true only on exit
        /// code 0.
        /// </summary>
        public static bool Pull(string sourceFile, string destinationFolder)
        {
            Logger.LogDebug(String.Format("Pulling sourecfile: '{0}' to destination: '{1}'", sourceFile, destinationFolder), ADBLogTag);

            // One trailing backslash is cut off, so "C:\out\" becomes "C:\out". Otherwise the
            // closing quote would follow a backslash, and Windows argument parsing reads that as
            // an escaped quote.
            if (destinationFolder.EndsWith(@"\"))
            {
                destinationFolder = destinationFolder.Substring(0, destinationFolder.LastIndexOf(@"\", StringComparison.Ordinal));
            }

            return Execute("pull \"" + sourceFile + "\" \"" + destinationFolder + "\"");
        }

        /// <summary>
        /// Returns true when the first output line made only of "0" or "1" is "0". Lines with any
        /// other text, such as stderr messages, are skipped.
        /// </summary>
        public static bool IsBootInsecure()
        {
            Logger.LogDebug("Getting boot security status", ADBLogTag);

            // A missing adb.exe gives no output, which counts as unreadable below.
            var processOutput = Shell("getprop ro.secure") ?? new List<string>();

            foreach (var line in processOutput)
            {
                Match match = Regex.Match(line, "^[0-1]$");

                if (match.Success)
                {
                    bool isInsecure = match.Value == "0";

                    Logger.LogDebug("Is boot insecure: " + isInsecure, ADBLogTag);

                    return isInsecure;
                }
            }

            // If we reach this, something went wrong.

            Logger.LogDebug("Can't determine ro.secure status for current boot image. Output from getprop following.", ADBLogTag);

            // Every raw line is logged so the unreadable output can be inspected.
            foreach (var line in processOutput)
            {
                Logger.LogDebug(line, ADBLogTag);
            }

            return true; // Less damage we do this way, instead of adb push whole boot image and break device if set to secure
        }

        /// <summary>
        /// local and remote are inserted unquoted, so each must be a single token such as
        /// "tcp:8080".
        /// </summary>
        public static bool Forward(string local, string remote)
        {
            var adbArgs = string.Format("forward {0} {1}", local, remote);

            return Execute(adbArgs);
        }

        /// <summary>
        /// Returns null when adb.exe is missing. Otherwise it returns the non-blank lines from both
        /// streams, even if the shell failed.
        /// </summary>
        public static List<string> Shell(string cmd)
        {
            return Shell(new List<string> {cmd});
        }

        /// <summary>
        /// Starts the adb server and waits for it to finish launching before opening the shell
        /// session.
        /// </summary>
        private static List<string> Shell(List<string> commands)
        {
            if (!File.Exists(PathSettings.Instance.ADB))
            {
                Logger.LogError("Can't find adb.exe. Path: " + PathSettings.Instance.ADB, ADBLogTag);
                return null;
            }

            Logger.LogDebug("Starting Adb...", ADBLogTag);

            using (var server = Process.Start(new ProcessStartInfo(PathSettings.Instance.ADB, "start-server")
            {
                CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden
            }))
            {
                server.WaitForExit();
            }


            // The setting itself is changed, so the added space stays for later calls. An empty
            // setting becomes " ", giving " shell".
            if (!ExternalSettings.Instance.AdditionalADBCommands.EndsWith(" "))
            {
                ExternalSettings.Instance.AdditionalADBCommands += " ";
            }

            string adbArguments = ExternalSettings.Instance.AdditionalADBCommands + "shell";

            Logger.LogDebug("ADB args: " + adbArguments, ADBLogTag);

            // Stdin is redirected so commands can be typed into the shell. Stdout and stderr are
            // redirected for asynchronous reading.
            var startInfo = new ProcessStartInfo(PathSettings.Instance.ADB, adbArguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };

            var output = new List<string>();

            var process = new Process
            {
                StartInfo = startInfo
            };

            // Both handlers run on thread pool threads and add to the same List, so they lock it.
            // Blank and whitespace-only lines are dropped.
            process.ErrorDataReceived +=
                delegate(object sender, DataReceivedEventArgs e)
                {
                    if (e.Data != null && e.Data.Trim().Length > 0)
                    {
                        lock (output) output.Add(e.Data);
                    }
                };

            process.OutputDataReceived +=
                delegate(object sender, DataReceivedEventArgs e)
                {
                    if (e.Data != null && e.Data.Trim().Length > 0)
                    {
                        lock (output) output.Add(e.Data);
                    }
                };

            process.Start();

            // Reading starts before any command is written, so neither output pipe can fill up and
            // stall adb while input is being sent.
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();

            StreamWriter stream = process.StandardInput;

            // Each command goes on its own line; after "su", the later lines run inside that root
            // shell.
            foreach (string s in commands)
            {
                stream.Write(s);
                stream.Write(stream.NewLine);                
            }            

            // We really want to exit...
            stream.Write("exit");
            stream.Write(stream.NewLine);

            // ... and again
            stream.Write("exit");
            stream.Write(stream.NewLine);

            // Two exits are sent because after su, one exit only leaves the root shell. This wait
            // returns only once the adb shell process itself ends.
            process.WaitForExit();

            foreach (var line in output)
            {
                // The log level depends only on the exit code; stderr lines are not marked apart
                // from stdout lines.
                Logger.Log("ADB shell: " + line, (process.ExitCode == 0) ? LogState.Success : LogState.Error, ADBLogTag);
            }

            if (process.ExitCode != 0)
            {
                Logger.LogError(String.Format("ADB shell failed, Exitcode: {0}", process.ExitCode), ADBLogTag);

                foreach (var s in commands)
                {
                    Logger.LogError(String.Format("Shell command '{0}' failed", s), ADBLogTag);
                }
            }

            // The collected lines are returned whether or not the exit code was 0.
            process.Dispose();
            return output;
        }

        /// <summary>
        /// A missing adb.exe yields exit code -1, so this returns false.
        /// </summary>
        public static bool Execute(string cmd)
        {
            int exitcode;
            var output = ExecuteWithOutput(cmd, out exitcode);

            foreach (var s in output)
            {
                Logger.LogDebug("ADB: " + s, ADBLogTag);
            }

            return exitcode == 0;
        }

        /// <summary>
        /// cmd is the raw adb argument string. If adb.exe is missing, exitcode is -1 and an empty
        /// list is returned.
        /// </summary>
        public static List<string> ExecuteWithOutput(string cmd, out int exitcode)
        {
            if (!File.Exists(PathSettings.Instance.ADB))
            {
                Logger.LogError("Can't find adb.exe. Path: " + PathSettings.Instance.ADB, ADBLogTag);
                exitcode = -1;
                return new List<string>();
            }

            Logger.LogDebug("Starting Adb...", ADBLogTag);

            using (var server = Process.Start(new ProcessStartInfo(PathSettings.Instance.ADB, "start-server")
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }))
            {
                server.WaitForExit();
            }


            if (!ExternalSettings.Instance.AdditionalADBCommands.EndsWith(" "))
            {
                ExternalSettings.Instance.AdditionalADBCommands += " ";
            }

            cmd = ExternalSettings.Instance.AdditionalADBCommands + cmd;

            Logger.LogDebug("ADB args: " + cmd, ADBLogTag);

            var startInfo = new ProcessStartInfo(PathSettings.Instance.ADB, cmd)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true
            };

            // A one-element array lets both handlers append to one string; the handlers may run on
            // different threads, so they lock it.
            string[] output = new[] {""};

            var process = new Process
            {
                StartInfo = startInfo
            };

            process.ErrorDataReceived +=
                delegate(object sender, DataReceivedEventArgs e)
                {
                    // e.Data is null at end of stream, which appends only "\r\n". Lines from both
                    // streams interleave in the order they arrive.
                    lock (output) output[0] += e.Data + "\r\n";
                };

            process.OutputDataReceived +=
                delegate(object sender, DataReceivedEventArgs e)
                {
                    lock (output) output[0] += e.Data + "\r\n";
                };

            process.Start();

            process.BeginErrorReadLine();
            process.BeginOutputReadLine();

            // Because output is read asynchronously, the parameterless WaitForExit also waits for
            // both streams to reach their end. The string is therefore complete before it is
            // split.
            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                Logger.LogError(String.Format("ADB '{0}' failed, Exitcode: {1}", cmd, process.ExitCode), ADBLogTag);
            }

            exitcode = process.ExitCode;
            process.Dispose();

            // RemoveEmptyEntries drops blank lines, including those added when a stream ends.
            return output[0].Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
        
    }
}
