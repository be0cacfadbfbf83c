using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using AppSettings;
using LogFramework;

namespace ToolWrapper
{
    /// <summary>
    /// Runs baksmali (deodex) and smali (assemble) from External\Smali\ through the configured Java
    /// runtime. A failed run carries the tool's messages.
    /// </summary>
    public static class SmaliTool
    {
        private const string SmaliLogTag = "SMALI";

        private static readonly string BaksmaliPath;
        private static readonly string SmaliPath;

        static SmaliTool()
        {
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            BaksmaliPath = Path.Combine(appPath, "External", "Smali", "baksmali.jar");
            SmaliPath = Path.Combine(appPath, "External", "Smali", "smali.jar");
        }

        /// <summary>
        /// Disassembles an odex file into smali files, resolving it against the framework files in
        /// frameworkFolder for the given API level.
        /// </summary>
        /// <param name="verbose">Logs the tool's output also when the run succeeds (baksmali has no
        /// verbose option of its own).</param>
        public static SmaliResult Deodex(string odexFile, string frameworkFolder, int api, string outputFolder, bool verbose)
        {
            Logger.LogDebug(string.Format("Deodexing '{0}' to '{1}'", Path.GetFileName(odexFile), outputFolder), SmaliLogTag);
            string arguments = string.Format("-jar {0} deodex -a {1} -d {2} -o {3} {4}",
                CommandLineArgument.Quote(BaksmaliPath), api, CommandLineArgument.Quote(frameworkFolder),
                CommandLineArgument.Quote(outputFolder), CommandLineArgument.Quote(odexFile));
            return RunJar(BaksmaliPath, arguments, verbose, null);
        }

        /// <summary>
        /// Assembles the smali files in inputFolder into one dex file.
        /// </summary>
        /// <param name="additionalSmaliCommands">Extra smali options, put verbatim after the
        /// "assemble" command.</param>
        /// <param name="verbose">Asks smali for verbose error messages and logs the tool's output
        /// also when the run succeeds.</param>
        public static SmaliResult Smali(string inputFolder, int api, string outputDex, string additionalSmaliCommands, bool verbose)
        {
            Logger.LogDebug(string.Format("Assembling '{0}' to '{1}'", inputFolder, outputDex), SmaliLogTag);
            // smali exits with 0 even when a file has syntax errors; only a written dex file counts
            // as success, so an old one is removed first.
            if (File.Exists(outputDex))
            {
                File.Delete(outputDex);
            }
            string arguments = string.Format("-jar {0} assemble {1} {2} -a {3} -o {4} {5}",
                CommandLineArgument.Quote(SmaliPath), additionalSmaliCommands, verbose ? "--verbose" : "", api,
                CommandLineArgument.Quote(outputDex), CommandLineArgument.Quote(inputFolder));
            return RunJar(SmaliPath, arguments, verbose, outputDex);
        }

        /// <summary>
        /// Runs the jar and collects stdout and stderr. Success needs exit code 0 and, where
        /// expectedOutput is given, that file.
        /// </summary>
        private static SmaliResult RunJar(string jarPath, string arguments, bool verbose, string expectedOutput)
        {
            string javaPath = PathSettings.Instance.Java;
            if (!File.Exists(javaPath))
            {
                Logger.LogError("Can't find java binary! Aborting smali. Java path: " + javaPath, SmaliLogTag);
                return new SmaliResult(false, new[] { "Can't find java binary!" }.ToList());
            }

            if (!File.Exists(jarPath))
            {
                Logger.LogError("Can't find smali binary, path: " + jarPath, SmaliLogTag);
                return new SmaliResult(false, new[] { "Can't find " + Path.GetFileName(jarPath) + "!" }.ToList());
            }

            Logger.LogDebug("Smali args: " + arguments, SmaliLogTag);
            var startInfo = new ProcessStartInfo(javaPath, arguments)
            {
                CreateNoWindow = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            string[] output = { "" };
            var process = new Process { StartInfo = startInfo };

            process.ErrorDataReceived += (s, e) => output[0] += e.Data + "\r\n";
            process.OutputDataReceived += (s, e) => output[0] += e.Data + "\r\n";

            try
            {
                process.Start();
            }
            catch (Exception e)
            {
                Logger.LogError("Can't execute java, exception: " + e.Message, SmaliLogTag);
                return new SmaliResult(false, new[] { e.Message }.ToList());
            }

            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            process.WaitForExit();
            var messages = output[0].Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            bool succeeded = process.ExitCode == 0 && (expectedOutput == null || File.Exists(expectedOutput));
            if (verbose || !succeeded)
            {
                foreach (string message in messages)
                {
                    Logger.Log("Smali: " + message, succeeded ? LogState.Debug : LogState.Error, SmaliLogTag);
                }
            }

            if (!succeeded)
            {
                Logger.LogDebug("Smali failed, exitcode: " + process.ExitCode, SmaliLogTag);
                if (messages.Count == 0)
                {
                    messages.Add("Smali failed, exitcode: " + process.ExitCode);
                }
            }
            return new SmaliResult(succeeded, messages);
        }
    }
}
