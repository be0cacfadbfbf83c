using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AppSettings;
using LogFramework;
using Utilities;

namespace ToolWrapper.ApkTool
{
    public static class ApkTool
    {
        #region Members

        public static ThreadSafeObservableCollection<ApkToolFrameworkViewModel> Frameworks { get; private set; }

        public static ThreadSafeObservableCollection<string> Tags { get; private set; }

        public static ThreadSafeObservableCollection<ApkToolModel> ApkToolModels { get; private set; }

        public static ApkToolProperties Properties { get; private set; }

        private static string ApkToolFolder;

        private static FileSystemWatcher Watcher;

        #endregion

        #region Constructor
        
        /// <summary>
        /// Properties must exist before LoadFrameworks, because SearchForFrameworkPath writes into
        /// it.
        /// </summary>
        static ApkTool()
        {
            Frameworks = new ThreadSafeObservableCollection<ApkToolFrameworkViewModel>();
            Tags = new ThreadSafeObservableCollection<string>();
            Properties = new ApkToolProperties();
            ApkToolModels = new ThreadSafeObservableCollection<ApkToolModel>();

            // A missing tool folder only logs an error, so the class still initializes with empty
            // collections.
            LoadApkToolModels();
            LoadFrameworks();
        }
        
        #endregion

        #region Initialization

        private static void SearchForFrameworkPath()
        {
            // The parent of the Desktop folder is taken as the user profile folder, and the
            // framework folder is expected beneath it.
            string basePath = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            
            string frameworkPathTest = Path.Combine(basePath, @"apktool\framework");
            if (!Directory.Exists(frameworkPathTest))
            {
                Logger.LogWarning("Can't find ApkTool framework path! Try installing a framework file from the settings to fix this.");
                Logger.LogWarning("Expected ApkTool framework path: " + frameworkPathTest);
                return;
            }

            Logger.LogDebug("Using ApkTool framework path: " + frameworkPathTest);
            Properties.FrameworkPath = frameworkPathTest;
        }

        private static void LoadApkToolModels()
        {
            string basepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            
            if (basepath == null)
            {
                Logger.LogError("Can't get basepath from assembly location!");
                return;
            }

            ApkToolFolder = Path.Combine(basepath, @"External\ApkTool\");
            if (!Directory.Exists(ApkToolFolder))
            {
                Logger.LogError(string.Format("Can't find ApkTool directory: '{0}', please reinstall VTS!", ApkToolFolder));
                return;
            }

            var binaries = Directory.EnumerateFiles(ApkToolFolder, "*apktool*.jar").ToList();
            var models = new List<ApkToolModel>();
            Logger.LogDebug(string.Format("Found {0} apktool binaries", binaries.Count));
            foreach (string binary in binaries)
            {
                //Get the version
                string version;

                //Is there a .version file next to it?
                string versionFile = Path.ChangeExtension(binary, ".version");
                if (File.Exists(versionFile))
                {
                    Logger.LogDebug("Found dedicated apktool version file: " + versionFile);
                    // The file content is used verbatim, including any trailing newline.
                    // HasApkToolVersion and GetApkToolPath match versions by exact string
                    // equality, so the text must equal what callers pass in.
                    version = File.ReadAllText(versionFile);
                }
                else
                {
                    //Try to parse the apktool output
                    string output = ExecuteApkTool(binary, "-version", Path.GetDirectoryName(binary));
                    if (output == null)
                    {
                        Logger.LogWarning("Executing apktool to get its version failed! Path: " + binary);
                        continue;
                    }

                    version = GetApkToolVersion(output);
                    if (string.IsNullOrEmpty(version))
                    {
                        Logger.LogWarning("Parsing apktool output for version number failed! Output: " + output.Replace("\n", " ").Replace("\r", " "));
                        continue;
                    }
                }

                Logger.LogDebug("Found apktool with version: " + version);

                var model = new ApkToolModel(version, binary);
                models.Add(model);
            }
            ApkToolModels.Clear();
            // Versions are ordered newest first, number by number, so 2.10 comes before 2.9.
            // GetNewestApkTool orders the same way, so both pick the same first entry.
            models = models.OrderByDescending(a => VersionOrderKey(a.Version), StringComparer.Ordinal).ToList();
            foreach (ApkToolModel apkToolModel in models)
            {
                ApkToolModels.Add(apkToolModel);
            }

            if (!ApkToolModels.Any())
            {
                Logger.LogError("Can't find any apktool binary, please consider the log for further information or try to reinstall VTS!");
            }

            // Any create, change or delete of a jar in the tool folder triggers a full reload of
            // the models. The events arrive on a worker thread, so the collections here must
            // tolerate updates from outside the UI thread. One watcher serves every reload.
            if (Watcher != null) return;
            Watcher = new FileSystemWatcher(ApkToolFolder, "*.jar");
            Watcher.Changed += watcher_Changed;
            Watcher.Created += watcher_Changed;
            Watcher.Deleted += watcher_Changed;

            Watcher.EnableRaisingEvents = true;
        }

        private static void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            Logger.LogDebug("Detected change in ApkTool folder, reloading all ApkTool binaries");
            LoadApkToolModels();
        }

        /// <summary>
        /// Loads the frameworks in the given frameworks directory
        /// </summary>
        public static void LoadFrameworks()
        {
            // The framework path is detected again on every load. A folder created by installing a
            // framework is picked up by the LoadFrameworks call at the end of InstallFramework.
            SearchForFrameworkPath();
            string frameworkPath = Properties.FrameworkPath;
            
            Frameworks.Clear();
            Tags.Clear();

            // If the folder was never found, FrameworkPath keeps its previous value, possibly
            // null. Directory.Exists returns false for null, so this also covers that case.
            if (!Directory.Exists(frameworkPath))
            {
                Logger.LogWarning("Can't find ApkTool framework directory. Can't load frameworks. Apktool may work anyway.");
                return;
            }
            
            var frameworks = Directory.EnumerateFiles(frameworkPath, "*.apk");
            var frameworkModels = new List<ApkToolFrameworkViewModel>();
            foreach (var frameworkFile in frameworks)
            {
                var info = new FileInfo(frameworkFile);
                string fileName = Path.GetFileName(frameworkFile);
                string tag = "";

                if (!string.IsNullOrEmpty(fileName))
                {
                    for (int i = 0; i < fileName.Length; i++)
                    {
                        if (!char.IsDigit(fileName[i]))
                        {
                            int index = fileName.IndexOf(".apk", StringComparison.Ordinal);
                            // The tag is taken from after the first non-digit character up to
                            // ".apk". For example, "1-htc.apk" gives i = 1 and index = 5, so
                            // length = 5 - 2 = 3 and the tag is "htc".
                            int length = index - (i + 1);
                            // If nothing lies between the separator and ".apk", the tag stays
                            // empty. For example, "1.apk" gives i = 1 and index = 1, so length =
                            // -1. Frameworks with an empty tag are listed but never added to Tags.
                            if (length <= 0)
                                break;

                            tag = Path.GetFileName(fileName.Substring(i + 1, length));
                            break;
                        }
                    }
                }


                frameworkModels.Add(new ApkToolFrameworkViewModel(Path.GetFileName(frameworkFile), tag, info));
            }
            
            //Sorting
            foreach (var framework in frameworkModels.OrderBy(a=>a.Tag).ThenBy(a=>a.FileName))
            {
                Frameworks.Add(framework);
                string frameworkTag = framework.Tag;
                if (!string.IsNullOrEmpty(frameworkTag) && !Tags.Contains(frameworkTag))
                    Tags.Add(frameworkTag);
            }
        }

        #endregion
        #region Execution

        /// <summary>
        /// Decompiles the given apk with ApkTool and returns its status
        /// </summary>
        /// <param name="apk">The path to the apk file to get decompiled.</param>
        /// <param name="outputPath">The path where the decompiled apk gets into.</param>
        /// <param name="useCustomVersion">Set this to true to use the given custom version below.</param>
        /// <param name="customVersion">The custom version of ApkTool (only used if previous parameter is set to true)</param>
        /// <param name="frameworkTag">The tag of the framework to use (for example: miui, htc or samsung). Set this to null/empty if you don't want to use a framework.</param>
        /// <param name="decompileResources">Decompile also resources?</param>
        /// <param name="additionalApkToolDecompileCommands">Additional apktool commands</param>
        /// <returns>An instance holding the status of the process  and if neccessary the error message.</returns>
        public static ApkToolResult DecompileApk(string apk, string outputPath, bool useCustomVersion, string customVersion, string frameworkTag, bool decompileResources, string additionalApkToolDecompileCommands)
        {
            Logger.Log("Decompiling apk: " + Path.GetFileName(apk));
            // GetNewestApkTool returns "" when no models are loaded, and GetApkToolPath returns
            // null for an unknown version. File.Exists is false for both, so either case ends
            // here.
            string apkToolPath = !useCustomVersion ? GetNewestApkTool() : GetApkToolPath(customVersion);
            if (!File.Exists(apkToolPath))
            {
                Logger.LogError("Can't find apktool, path: " + apkToolPath);
                return new ApkToolResult(false, "Couldn't find apktool!", null);
            }

            string javaPath = PathSettings.Instance.Java;
            if (!File.Exists(javaPath))
            {
                Logger.LogError("Can't find java binary! Aborting apktool. Java path: " + javaPath);
                return new ApkToolResult(false, "Can't find java binary!", null);
            }
            
            // The tag is passed unquoted, so it has to be a single token.
            string usedFramework = !string.IsNullOrEmpty(frameworkTag) ? string.Format("-t {0}", frameworkTag) : "";
            string noResources = decompileResources ? "" : "--no-res";
            // Placeholder 6 inserts the caller's extra options verbatim, right after the "d"
            // command. The framework and no-resources options are empty strings when unused, which
            // leaves only extra spaces in the command line.
            string arguments = string.Format("-Xmx{5} -jar \"{0}\" d {6} -s {4} {1} -f \"{2}\" -o \"{3}\"", apkToolPath, usedFramework, apk, outputPath, noResources, ExternalSettings.Instance.ApkToolMaxHeapSize, additionalApkToolDecompileCommands);
            Logger.LogDebug("ApkTool args: " + arguments);
            var startInfo = new ProcessStartInfo(javaPath, arguments)
                                {
                                    CreateNoWindow         = true,
                                    RedirectStandardError  = true,
                                    RedirectStandardOutput = true,
                                    UseShellExecute        = false,
                                    WorkingDirectory       = Path.GetDirectoryName(apkToolPath)
                                };

            // The buffer is a one-element array so both handler lambdas can append to the same
            // string; they run on different threads, so they lock it. Lines from stderr and stdout
            // land in it in the order the events fire, interleaved.
            string[] output = {""};
            var process = new Process { StartInfo = startInfo };

            process.ErrorDataReceived  += (s, e) => { lock (output) output[0] += e.Data + "\r\n"; };
            process.OutputDataReceived += (s, e) => { lock (output) output[0] += e.Data + "\r\n"; };

            try
            {
                process.Start();
            }
            catch (Exception)
            {
                Logger.LogError("Can't execute java. Do you have the java path in your PATH variable?");
                return new ApkToolResult(false, "Can't execute java!", null);
            }

            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            // The parameterless WaitForExit also waits for the asynchronous output handlers to
            // drain. Because of that, the buffer is complete when it is split.
            process.WaitForExit();
            // When a redirected stream closes, the handler receives null Data, which still appends
            // "\r\n". RemoveEmptyEntries drops those blank entries so only real tool lines are
            // logged and returned.
            var messages = output[0].Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            //logging the messages
            foreach (string message in messages)
            {
                // Every output line is logged at the same level, Success or Error, chosen by the
                // exit code rather than by the line's content.
                Logger.Log("ApkTool: " + message, process.ExitCode == 0 ? LogState.Success :LogState.Error, "APKTOOL");
            }

            if (process.ExitCode != 0)
            {
                Logger.LogDebug("ApkTool failed, see log for further details");
                Logger.LogDebug("Exitcode: " + process.ExitCode);
                // Only a failed result carries the tool messages, while a successful one returns
                // null Messages. Callers must check Succeeded before reading Messages.
                return new ApkToolResult(false, "ApkTool failed, see log for further details", messages);
            }
            Logger.LogDebug("Apk decompiled!");
            return new ApkToolResult(true, null, null);
        }

        /// <summary>
        /// Compiles the given apk with ApkTool and returns its status
        /// </summary>
        /// <param name="apkDir">The path to the apk folder to get compiled.</param>
        /// <param name="outputApk">The path to output the apk file to.</param>
        /// <param name="useCustomVersion">Set this to true to use the given custom version below.</param>
        /// <param name="customVersion">The custom version of ApkTool (only used if previous parameter is set to true)</param>
        /// <param name="useDedicatedAapt">Use a dedicated aapt version? (location has to be defined in the settings)</param>
        /// <param name="additionalApkToolCompileCommands">Additional apktool commands</param>
        public static ApkToolResult CompileApk(string apkDir, string outputApk, bool useCustomVersion, string customVersion, bool useDedicatedAapt, string additionalApkToolCompileCommands)
        {
            Logger.Log("Compiling apk");
            string apkToolPath = !useCustomVersion ? GetNewestApkTool() : GetApkToolPath(customVersion);
            if (!File.Exists(apkToolPath))
            {
                Logger.LogError("Can't find apktool, path: " + apkToolPath);
                return new ApkToolResult(false, "Can't find apktool!", null);
            }

            // The aapt path is always resolved next to the chosen jar. It is only passed to the
            // tool when useDedicatedAapt is true, so the warning below does not stop the build.
            string aaptPath = Path.Combine(Path.GetDirectoryName(apkToolPath), "aapt.exe");
            if (!File.Exists(aaptPath))
            {
                Logger.LogWarning("Can't find dedicated aapt.exe, falling back to PATH.");
            }

            string javaPath = PathSettings.Instance.Java;
            if (!File.Exists(javaPath))
            {
                Logger.LogError("Can't find java binary! Aborting apktool. Java path: " + javaPath);
                return new ApkToolResult(false, "Can't find java binary!", null);
            }

            string customAapt = useDedicatedAapt ? string.Format("-a \"{0}\"", aaptPath) : "";
            // Placeholder 5 inserts the extra build options verbatim, right after the "b" command
            // and before the aapt option.
            string arguments = string.Format("-Xmx{4} -jar \"{0}\" b {5} {3} \"{1}\" -o \"{2}\"", apkToolPath, apkDir, outputApk, customAapt, ExternalSettings.Instance.ApkToolMaxHeapSize, additionalApkToolCompileCommands);
            Logger.LogDebug("ApkTool args: " + arguments);
            var startInfo = new ProcessStartInfo(javaPath, arguments)
            {
                CreateNoWindow         = true,
                RedirectStandardError  = true,
                RedirectStandardOutput = true,
                UseShellExecute        = false,
                WorkingDirectory       = Path.GetDirectoryName(apkToolPath)
            };

            string[] output = {""};
            var process = new Process { StartInfo = startInfo };

            process.ErrorDataReceived  += (s, e) => { lock (output) output[0] += e.Data + "\r\n"; };
            process.OutputDataReceived += (s, e) => { lock (output) output[0] += e.Data + "\r\n"; };

            process.Start();
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            process.WaitForExit();
            var messages = output[0].Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            //logging the messages
            foreach (string message in messages)
            {
                Logger.Log("ApkTool: " + message, process.ExitCode == 0 ? LogState.Success : LogState.Error, "APKTOOL");
            }

            if (process.ExitCode != 0)
            {
                Logger.LogDebug("ApkTool failed, see log for further details");
                Logger.LogDebug("Exitcode: " + process.ExitCode);
                return new ApkToolResult(false, "ApkTool failed, see log for further details", messages);
            }
            Logger.LogDebug("Apk compiled!");
            return new ApkToolResult(true, null, null);
        }

        /// <summary>
        /// Installs a framework with the given tag
        /// </summary>
        /// <param name="frameworkApk">The framework file to install.</param>
        /// <param name="tag">The tag to 'name' the framework.</param>
        /// <returns>Returns true if the process succeeded. False if something went wrong.</returns>
        public static bool InstallFramework(string frameworkApk, string tag)
        {
            Logger.Log(string.Format("Installing framework, tag: {0}, file: {1}", tag, Path.GetFileName(frameworkApk)));
            string apkToolPath = GetNewestApkTool();
            if (!File.Exists(apkToolPath))
            {
                Logger.LogError("Can't find apktool, path: " + apkToolPath);
                return false;
            }

            string javaPath = PathSettings.Instance.Java;
            if (!File.Exists(javaPath))
            {
                Logger.LogError("Can't find java binary! Aborting apktool. Java path: " + javaPath);
                return false;
            }

            // Unlike the other calls, this one sets no heap size and no working directory. The tag
            // is passed unquoted with -t, and only when there is one.
            string arguments = string.Format("-jar \"{0}\" if \"{1}\" {2}", apkToolPath, frameworkApk, string.IsNullOrEmpty(tag) ? "" : "-t " + tag);
            var startInfo = new ProcessStartInfo(javaPath, arguments)
            {
                CreateNoWindow = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };

            string[] output = {""};
            var process = new Process { StartInfo = startInfo };

            process.ErrorDataReceived += (s, e) => { lock (output) output[0] += e.Data + "\r\n"; };
            process.OutputDataReceived += (s, e) => { lock (output) output[0] += e.Data + "\r\n"; };

            process.Start();
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            process.WaitForExit();
            string messages = output[0];
            foreach (string message in messages.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                Logger.Log("ApkTool: " + message, process.ExitCode == 0 ? LogState.Success : LogState.Error, "APKTOOL");
            }

            if (process.ExitCode != 0)
            {
                Logger.LogError("ApkTool install framework failed, see log for further details. ");
                Logger.LogDebug("Exitcode: " + process.ExitCode);
                return false;
            }
            Logger.LogSuccess("Framework installed!");
            // A reload is needed after a successful install so the new file appears in Frameworks
            // and its tag in Tags.
            LoadFrameworks();
            return true;
        }

        /// <summary>
        /// Try to remove a framework's file
        /// </summary>
        /// <param name="framework">The framework to remove.</param>
        public static void RemoveFramework(ApkToolFrameworkViewModel framework)
        {
            try
            {
                // The file is deleted before the view model is removed, so a failed delete leaves
                // the entry in the list.
                framework.Info.Delete();
                Frameworks.Remove(framework);
            }
            catch (Exception ex)
            {
                Logger.LogError("Couldn't remove framework! Error: " + ex.Message);
            }
            // This reload runs whether or not the delete succeeded, so the list always mirrors
            // what is on disk.
            LoadFrameworks();
        }

        public static void RemoveAllFrameworks()
        {
            // This counts down because each RemoveFramework call removes the entry and reloads
            // Frameworks. Walking from the end keeps i inside the current count as the list
            // shrinks, including when a delete fails and the count stays the same.
            for (int i = Frameworks.Count() - 1; i >= 0; i--)
            {
                RemoveFramework(Frameworks[i]);
            }
        }

        /// <summary>
        /// Gets the console output and the return value of the given apktool version when executing the given args
        /// </summary>
        /// <param name="apkToolPath">The path to apktool.</param>
        /// <param name="arguments">The args passed to apktool.</param>
        /// <param name="workingDir">The working directory of apktool / java.</param>
        /// <returns>The apktool output</returns>
        private static string ExecuteApkTool(string apkToolPath, string arguments, string workingDir)
        {
            string javaPath = PathSettings.Instance.Java;
            if (!File.Exists(javaPath))
            {
                Logger.LogError("Can't find java binary! Aborting apktool. Java path: " + javaPath);
                return null;
            }

            Logger.LogDebug("ApkTool args: " + arguments);

            // The heap size comes from settings and is used as the -Xmx suffix as is.
            var startInfo = new ProcessStartInfo(javaPath, string.Format("-Xmx{2} -jar \"{0}\" {1}", apkToolPath, arguments, ExternalSettings.Instance.ApkToolMaxHeapSize))
            {
                CreateNoWindow         = true,
                RedirectStandardError  = true,
                RedirectStandardOutput = true,
                UseShellExecute        = false,
                WorkingDirectory       = workingDir //Only needed for the -version command
            };

            string[] output = {""};
            var process = new Process { StartInfo = startInfo };

            process.ErrorDataReceived  += (s, e) => { lock (output) output[0] += e.Data + "\r\n"; };
            process.OutputDataReceived += (s, e) => { lock (output) output[0] += e.Data + "\r\n"; };

            try
            {
                process.Start();
            }
            catch (Exception)
            {
                Logger.LogError("Can't execute java. Do you have the java path in your PATH variable?");
                return null;
            }

            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            process.WaitForExit();

            // This returns the raw text, including blank "\r\n" entries, and ignores the exit
            // code. Callers judge success only by parsing the text.
            return output[0];
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Gets the newest path of the apktool jar file in the default directory
        /// </summary>
        /// <returns>The newest apktool jar file</returns>
        public static string GetNewestApkTool()
        {
            var orderedTools = ApkToolModels.OrderByDescending(a => VersionOrderKey(a.Version), StringComparer.Ordinal);
            var tool = orderedTools.FirstOrDefault();
            if (tool == null)
            {
                Logger.LogError("Can't find any apktool binary!");
                return "";
            }
            return tool.Path;
        }

        /// <summary>
        /// Sort key for a version string: every number is padded to ten digits, so the key of
        /// "2.10" sorts after the key of "2.9".
        /// </summary>
        private static string VersionOrderKey(string version)
        {
            return Regex.Replace(version, @"\d+", m => m.Value.PadLeft(10, '0'));
        }

        //Only need to match at the beginning of the line, but just to be sure
        private static readonly List<string> VersionRegexStrings = new List<string>
                                                                  {
                                                                      @"(?<=Apktool v)(([0-9]{1,2})\.){1,5}([0-9a-zA-Z]*)(?=\s)",
                                                                      @"(?<!.)(([0-9]{1,2})\.){1,5}([0-9a-zA-Z]*)",
                                                                  };

        /// <summary>
        /// Parses the apktool output (by executing its version command) for its version string
        /// </summary>
        /// <param name="output">The apktool output.</param>
        private static string GetApkToolVersion(string output)
        {
            // The patterns are tried in list order, and the first success wins, so the prefixed
            // form takes precedence over a bare number at a line start.
            foreach(string regex in VersionRegexStrings)
            {
                var matcher = Regex.Match(output, regex, RegexOptions.IgnoreCase);
                if (matcher.Success)
                {
                    return matcher.Value;
                }
            }

            // An empty result tells LoadApkToolModels to skip this binary.
            return "";
        }

        /// <summary>
        /// Determines whether the given apktool version is existant.
        /// </summary>
        /// <param name="version">The apktool version.</param>
        /// <returns>
        ///   <c>true</c> if the version is existant; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasApkToolVersion(string version)
        {
            // The comparison is exact and case-sensitive, on the same version string the model was
            // built with.
            return ApkToolModels.Any(a=>a.Version == version);
        }


        /// <summary>
        /// Gets the full path of the given version of Apktool
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>Path to apktool with the given version</returns>
        public static string GetApkToolPath(string version)
        {
            var model = ApkToolModels.FirstOrDefault(a => a.Version == version);
            // Returns null when no loaded model has exactly this version.
            if (model == null)
                return null;
            return model.Path;
        }

        #endregion
    }

    #region Other models

    public class ApkToolResult
    {
        public ApkToolResult(bool result, string errorMessage, List<string> messages)
        {
            Succeeded = result;
            ErrorMessage = errorMessage;
            Messages = messages;
        }

        public bool Succeeded { get; private set; }

        public string ErrorMessage { get; private set; }

        public List<string> Messages { get; private set; }
    }

    public class ApkToolModel
    {
        public ApkToolModel(string version, string path)
        {
            Version = version;
            Path = path;
        }

        public string Version { get; private set; }

        public string Path { get; private set; }
    }

    public class ApkToolFrameworkViewModel
    {
        public ApkToolFrameworkViewModel(string name, string tag, FileInfo info)
        {
            FileName = name;
            Tag = tag;
            // LastChanged is a snapshot taken when the view model is built. It is refreshed only
            // by a new LoadFrameworks.
            LastChanged = info.LastWriteTime;
            Info = info;
        }

        public string FileName { get; private set; }
        public string Tag { get; private set; }
        public DateTime LastChanged { get; private set; }
        public FileInfo Info { get; private set; }
    }

    #endregion

}
