using System;
using System.Diagnostics;
using System.IO;
using AppSettings;
using LogFramework;
using Utilities;

namespace ToolWrapper.JavaSource
{
    /// <summary>
    /// Runs the dex2jar command line tool in a separate java process and collects its output into
    /// the log.
    /// </summary>
    static class Dex2JarTool
    {
        #region Fields

        const string JMainClass = "com.googlecode.dex2jar.tools.Dex2jarCmd";
        static readonly string ExternalPath = AppDomain.CurrentDomain.BaseDirectory + "External\\Dex2Jar\\";

        /// <summary>
        /// The classpath uses ';' separators, the Windows form, and every entry points into the
        /// External\Dex2Jar folder next to the program.
        /// </summary>
        static readonly string JClassPath = string.Format("{0}jasmin.jar;{0}dx.jar;{0}dex-translator.jar;"
                                                    + "{0}dex-tools.jar;{0}dex-reader.jar;{0}dex-ir.jar;"
                                                    + "{0}commons-lite.jar;{0}commons-cli.jar;{0}asm-all.jar;",
                                                    ExternalPath);

        #endregion

        #region Public methods

        /// <summary>
        ///     Convert a dex file to a class jar using the .NET Process API.
        /// </summary>
        /// <param name="dexFilePath">Path to the binary dex file</param>
        /// <param name="jarTargetPath">Path where the jar file will be written to</param>
        /// <returns>True if the process succeeds and false if not</returns>
        public static bool Dex2Jar(string dexFilePath, string jarTargetPath)
        {
            var java = PathSettings.Instance.Java;
            // Checking up front gives a clearer log message than a failed Process.Start.
            if (!File.Exists(java))
            {
                Logger.LogWarning("Can't find java binary! Aborting dex2jar... " + java);
                return false;
            }

            var arguments = string.Format(
                "-Xmx{0} -classpath \"{1}\" \"{2}\" --topological-sort --output \"{3}\" \"{4}\"",
                ExternalSettings.Instance.Dex2JarMaxHeapSize, JClassPath, JMainClass,
                jarTargetPath, dexFilePath);
            Logger.LogDebug("Dex2Jar args: " + arguments);

            var startInfo = new ProcessStartInfo(java, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true
            };
            // A one element array lets both event lambdas append to the same captured string.
            var output = new[] { "" };

            var process = new Process
            {
                StartInfo = startInfo
            };
            // Standard error and standard output are merged into one buffer, so their lines may
            // interleave; the handlers run on different threads, so they lock it.
            process.ErrorDataReceived += (s, e) => { lock (output) output[0] += e.Data + "\r\n"; };
            process.OutputDataReceived += (s, e) => { lock (output) output[0] += e.Data + "\r\n"; };
            try
            {
                process.Start();
            }
            catch (Exception)
            {
                Logger.LogWarning("Can't execute java. Do you have the java path in your PATH variable?");
                process.Dispose();
                return false;
            }
            // Both streams are read asynchronously, so a tool that writes a lot cannot block on a
            // full pipe.
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();

            // The setting is in seconds; for example 120 becomes a 120000 millisecond wait.
            process.WaitForExit(ExternalSettings.Instance.Dex2JarTimeout * 1000);
            if (!process.HasExited)
            {
                Logger.LogWarning("Aborting dex2jar due to time limits...");
                process.Kill();
            }
            // Kill does not wait for the process to end, and a timed wait does not wait for the
            // output handlers, so this waits for both before ExitCode and the output are read.
            process.WaitForExit();

            // Empty lines, including the ones from the null Data of the final stream events, are
            // dropped before logging.
            foreach (var line in output[0].Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                Logger.LogDebug("Dex2Jar: " + line);
            }
            if (process.ExitCode != 0)
            {
                Logger.LogWarning("Dex2Jar failed, see log for further information.");
                Logger.LogDebug("Exitcode: " + process.ExitCode);
                process.Dispose();
                return false;
            }
            process.Dispose();
            return true;
        }

        #endregion
    }
}
