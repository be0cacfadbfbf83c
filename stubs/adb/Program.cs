// Stand-in for adb together with the devices it talks to, for running the project's device code
// where no Android device exists. Each device is a folder named by its serial number under the
// folder named by the environment variable ADB_STANDIN_DEVICES (else "devices" beside this program):
//   state        "device" (the default when missing), "offline", ...
//   fs/          the device's file system; fs/system stays read-only until "adb remount"
//   logcat.txt   the device's log lines
//   screen.png   the device's screen
// Properties for getprop are read from fs/default.prop and fs/system/build.prop (key=value lines).
// It answers the commands the project sends, working on those folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace AdbStandIn
{
    public static class Program
    {
        private static string DeviceFolder;
        private static bool Root;

        public static int Main(string[] args)
        {
            var arguments = new List<string>(args);
            string serial = null;
            // Options other than -s are dropped unused; one that takes a value in real adb, such
            // as -P, leaves that value to be read as the command, and ANDROID_SERIAL is not
            // consulted when -s is missing.
            while (arguments.Count > 0 && arguments[0].StartsWith("-"))
            {
                if (arguments[0] == "-s" && arguments.Count > 1)
                {
                    serial = arguments[1];
                    arguments.RemoveAt(0);
                }
                arguments.RemoveAt(0);
            }
            if (arguments.Count == 0)
            {
                return Fail("adb: usage: no command");
            }

            var command = arguments[0];
            arguments.RemoveAt(0);
            switch (command)
            {
                // No server is started or stopped here; real adb runs a background server for
                // these.
                case "start-server":
                case "kill-server":
                    return 0;
                case "devices":
                    Console.WriteLine("List of devices attached");
                    foreach (var device in Devices())
                    {
                        Console.WriteLine("{0}\t{1}", Path.GetFileName(device), State(device));
                    }
                    Console.WriteLine();
                    return 0;
            }

            var selectError = SelectDevice(serial);
            if (selectError != null)
            {
                return Fail(selectError);
            }
            switch (command)
            {
                case "push":
                    return Push(arguments[0], arguments[1]);
                case "pull":
                    return Pull(arguments[0], arguments.Count > 1 ? arguments[1] : ".");
                case "install":
                    return Install(arguments.Last(), arguments.Contains("-r"));
                case "remount":
                    // Real adb remounts the system partition writable; here only a marker that
                    // IsReadOnly looks for is written.
                    File.WriteAllText(Path.Combine(DeviceFolder, "remounted"), "");
                    Console.WriteLine("remount succeeded");
                    return 0;
                case "reboot":
                    // The device stays listed and usable at once, whereas a real reboot drops it
                    // from adb until it has booted; deleting the marker makes /system read-only
                    // again.
                    File.Delete(Path.Combine(DeviceFolder, "remounted"));
                    return 0;
                case "forward":
                    File.AppendAllText(Path.Combine(DeviceFolder, "forwards"), string.Join(" ", arguments) + "\n");
                    return 0;
                case "logcat":
                    // Any arguments, -d included, are ignored and lines appended to logcat.txt
                    // later are never printed, so the process always waits until killed, whereas
                    // real logcat -d exits after dumping the log.
                    return Logcat();
                case "exec-out":
                    return ExecOut(arguments);
                case "shell":
                    return arguments.Count > 0 ? RunShellCommand(string.Join(" ", arguments)) : Shell();
                default:
                    return Fail("adb: unknown command " + command);
            }
        }

        #region Devices

        private static string DevicesRoot()
        {
            return Environment.GetEnvironmentVariable("ADB_STANDIN_DEVICES")
                   ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices");
        }

        private static IEnumerable<string> Devices()
        {
            var root = DevicesRoot();
            return Directory.Exists(root) ? Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        private static string State(string device)
        {
            var stateFile = Path.Combine(device, "state");
            return File.Exists(stateFile) ? File.ReadAllText(stateFile).Trim() : "device";
        }

        /// <summary>
        /// Picks the device a command goes to, as adb does; returns adb's error text or null.
        /// </summary>
        private static string SelectDevice(string serial)
        {
            var devices = Devices().ToList();
            if (serial != null)
            {
                DeviceFolder = devices.FirstOrDefault(d => Path.GetFileName(d) == serial);
                if (DeviceFolder == null)
                {
                    return string.Format("error: device '{0}' not found", serial);
                }
            }
            else if (devices.Count == 0)
            {
                return "error: no devices/emulators found";
            }
            else if (devices.Count > 1)
            {
                return "error: more than one device/emulator";
            }
            else
            {
                DeviceFolder = devices[0];
            }
            var state = State(DeviceFolder);
            return state == "device" ? null : "error: device " + state;
        }

        /// <summary>
        /// The host path of a device path, e.g. /system/app/A.apk is fs/system/app/A.apk.
        /// </summary>
        private static string HostPath(string devicePath)
        {
            return Path.Combine(DeviceFolder, "fs", devicePath.TrimStart('/'));
        }

        private static bool IsReadOnly(string devicePath)
        {
            return (devicePath + "/").StartsWith("/system/") && !File.Exists(Path.Combine(DeviceFolder, "remounted"));
        }

        #endregion

        #region File transfer

        private static int Push(string local, string remote)
        {
            if (!File.Exists(local))
            {
                return Fail(string.Format("adb: error: cannot stat '{0}': No such file or directory", local));
            }
            if (remote.EndsWith("/") || Directory.Exists(HostPath(remote)))
            {
                remote = remote.TrimEnd('/') + "/" + Path.GetFileName(local);
            }
            if (IsReadOnly(remote))
            {
                return Fail(string.Format("adb: error: failed to copy '{0}' to '{1}': remote couldn't create file: Read-only file system", local, remote));
            }
            var target = HostPath(remote);
            // A missing parent folder fails here, while real adb push creates the missing folders
            // on the device.
            if (!Directory.Exists(Path.GetDirectoryName(target)))
            {
                return Fail(string.Format("adb: error: failed to copy '{0}' to '{1}': remote No such file or directory", local, remote));
            }
            File.Copy(local, target, true);
            Console.WriteLine("{0}: 1 file pushed.", local);
            return 0;
        }

        private static int Pull(string remote, string local)
        {
            var source = HostPath(remote);
            var target = Directory.Exists(local) ? Path.Combine(local, Path.GetFileName(source.TrimEnd('/'))) : local;
            if (File.Exists(source))
            {
                File.Copy(source, target, true);
                Console.WriteLine("{0}: 1 file pulled.", remote);
                return 0;
            }
            if (!Directory.Exists(source))
            {
                return Fail(string.Format("adb: error: failed to stat remote object '{0}': No such file or directory", remote));
            }
            var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                var copy = Path.Combine(target, file.Substring(source.TrimEnd('/').Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
            Console.WriteLine("{0}/: {1} files pulled.", remote.TrimEnd('/'), files.Length);
            return 0;
        }

        private static int Install(string apk, bool replace)
        {
            if (!File.Exists(apk))
            {
                return Fail(string.Format("adb: error: failed to stat '{0}': No such file or directory", apk));
            }
            var header = new byte[4];
            using (var stream = File.OpenRead(apk))
            {
                stream.Read(header, 0, 4);
            }
            if (Encoding.ASCII.GetString(header) != "PK\x03\x04")
            {
                return Fail("Failure [INSTALL_FAILED_INVALID_APK]");
            }
            // Installed apps are keyed by the APK's file name, whereas a device identifies them by
            // the package name in the manifest; only the zip signature of the file is checked.
            var target = HostPath("/data/app/" + Path.GetFileName(apk));
            if (File.Exists(target) && !replace)
            {
                return Fail("Failure [INSTALL_FAILED_ALREADY_EXISTS]");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(apk, target, true);
            Console.WriteLine("Success");
            return 0;
        }

        #endregion

        #region Logcat & screen

        /// <summary>
        /// Writes the device's log, then waits like a running logcat until it is killed.
        /// </summary>
        private static int Logcat()
        {
            var log = Path.Combine(DeviceFolder, "logcat.txt");
            if (File.Exists(log))
            {
                foreach (var line in File.ReadLines(log))
                {
                    Console.WriteLine(line);
                }
            }
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static int ExecOut(List<string> arguments)
        {
            if (string.Join(" ", arguments) != "screencap -p")
            {
                return Fail("/system/bin/sh: " + string.Join(" ", arguments) + ": not found");
            }
            var screen = Path.Combine(DeviceFolder, "screen.png");
            if (!File.Exists(screen))
            {
                return Fail("Error opening display");
            }
            var bytes = File.ReadAllBytes(screen);
            using (var output = Console.OpenStandardOutput())
            {
                output.Write(bytes, 0, bytes.Length);
            }
            return 0;
        }

        #endregion

        #region Shell

        /// <summary>
        /// Runs the commands read from standard input, one a line, until "exit".
        /// </summary>
        private static int Shell()
        {
            string line;
            var exitCode = 0;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim() == "exit")
                {
                    break;
                }
                exitCode = RunShellCommand(line);
            }
            return exitCode;
        }

        private static int RunShellCommand(string line)
        {
            var words = SplitWords(line);
            if (words.Count == 0)
            {
                return 0;
            }
            switch (words[0])
            {
                // Root is granted without a check, unlike on an unrooted device, and lasts until
                // this process ends.
                case "su":
                    Root = true;
                    return 0;
                case "getprop":
                    var properties = Properties();
                    if (words.Count == 1)
                    {
                        foreach (var property in properties)
                        {
                            Console.WriteLine("[{0}]: [{1}]", property.Key, property.Value);
                        }
                    }
                    else
                    {
                        string value;
                        Console.WriteLine(properties.TryGetValue(words[1], out value) ? value : "");
                    }
                    return 0;
                case "find":
                    return Find(words.Skip(1).ToList());
                default:
                    // Commands other than su, getprop and find fail here, where a device's shell
                    // would run them.
                    return Fail("/system/bin/sh: " + words[0] + ": not found", 127);
            }
        }

        private static Dictionary<string, string> Properties()
        {
            var properties = new Dictionary<string, string>();
            foreach (var file in new[] { "/default.prop", "/system/build.prop" }.Select(HostPath).Where(File.Exists))
            {
                foreach (var line in File.ReadAllLines(file).Where(l => l.Contains("=") && !l.TrimStart().StartsWith("#")))
                {
                    var split = line.IndexOf('=');
                    properties[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
            return properties;
        }

        /// <summary>
        /// find PATH... [-type f] [\( -iname PATTERN [-o -iname PATTERN]... \)]: lists the files
        /// below the paths whose names match one of the patterns (all files without a pattern).
        /// /data can only be read as root.
        /// </summary>
        private static int Find(List<string> words)
        {
            var paths = words.TakeWhile(w => !w.StartsWith("-") && w != "(").ToList();
            var patterns = new List<Regex>();
            for (var i = 0; i < words.Count - 1; i++)
            {
                if (words[i] == "-iname" || words[i] == "-name")
                {
                    var regex = "^" + Regex.Escape(words[i + 1]).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                    patterns.Add(new Regex(regex, words[i] == "-iname" ? RegexOptions.IgnoreCase : RegexOptions.None));
                }
            }
            var exitCode = 0;
            foreach (var path in paths)
            {
                var hostPath = HostPath(path);
                if ((path + "/").StartsWith("/data/") && !Root)
                {
                    exitCode = Fail(string.Format("find: '{0}': Permission denied", path));
                    continue;
                }
                if (!Directory.Exists(hostPath))
                {
                    exitCode = Fail(string.Format("find: '{0}': No such file or directory", path));
                    continue;
                }
                // Only files are printed, as with -type f; real find without -type f also prints
                // the start folder and its subfolders.
                foreach (var file in Directory.GetFiles(hostPath, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (patterns.Count == 0 || patterns.Any(p => p.IsMatch(Path.GetFileName(file))))
                    {
                        Console.WriteLine(path.TrimEnd('/') + "/" + file.Substring(hostPath.TrimEnd('/').Length + 1).Replace('\\', '/'));
                    }
                }
            }
            return exitCode;
        }

        /// <summary>
        /// Splits a shell line into words: double quotes group, a backslash takes the next
        /// character as it is.
        /// </summary>
        private static List<string> SplitWords(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            var inWord = false;
            var quoted = false;
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (c == '\\' && i + 1 < line.Length)
                {
                    word.Append(line[++i]);
                    inWord = true;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    inWord = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (inWord)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    inWord = false;
                }
                else
                {
                    word.Append(c);
                    inWord = true;
                }
            }
            if (inWord)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        #endregion

        private static int Fail(string message, int exitCode = 1)
        {
            Console.Error.WriteLine(message);
            return exitCode;
        }
    }
}
