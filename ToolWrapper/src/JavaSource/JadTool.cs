/*
 * Turns a jar into Java sources by unpacking its class files into a random temporary folder and
 * running the bundled jad.exe on them. The output goes under the target path. The external process
 * is bounded by a configurable timeout, and its stdout and stderr are gathered into one string
 * that is logged after exit. The result is true only when the executable exists, starts, and exits
 * with code zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LogFramework;
using Utilities;

namespace ToolWrapper.JavaSource
{
    internal class JadTool : IJavaDecompiler
    {
        #region Singelton
        /// <summary>
        /// Created by the first read of Instance and reused for every later call.
        /// </summary>
        private static JadTool _Instance;

        public static IJavaDecompiler Instance
        {
            get { return _Instance ?? (_Instance = new JadTool()); }
        }
        #endregion

        private readonly string JadPath;

        private JadTool()
        {
            string CurrentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            JadPath = Path.Combine(CurrentPath, "External\\JavaDecompiler\\jad.exe");
        }

        public bool DecompileJar(string jarPath, string targetPath)
        {
            Logger.Log("Using JAD for java generation");
            if (!File.Exists(JadPath))
            {
                Logger.LogError("Can't find JAD binary, aborting java generation!");
                return false;
            }

            // Unpack the class files of the jar
            string ClassPath = FileSystem.GetRandomTmpFolder(6);
            Directory.CreateDirectory(ClassPath);
            ZipTool.Unzip(jarPath, ClassPath);

            // Both paths are wrapped in quotes so that spaces keep each one a single argument; the
            // input pattern matches .class files at any depth under the unpacked folder.
            string JadArgs = string.Format("-o -s .java -noctor -space -ff -r -d \"{0}\" \"{1}/**/*.class\"", targetPath, ClassPath);
            Logger.LogDebug("Jad args: " + JadArgs);

            ProcessStartInfo startInfo = new ProcessStartInfo(JadPath, JadArgs)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true
            };

            string Output = "";
            object OutputLock = new object();
            Process JadProcess = new Process { StartInfo = startInfo };
            // At end of stream, Data is null and appends only a line break. The split below drops
            // those empty lines. The handlers run on different threads, so they lock the output.
            JadProcess.ErrorDataReceived += (s, e) => { lock (OutputLock) Output += e.Data + "\r\n"; };
            JadProcess.OutputDataReceived += (s, e) => { lock (OutputLock) Output += e.Data + "\r\n"; };

            try
            {
                JadProcess.Start();
            }
            catch (Exception)
            {
                Logger.LogWarning("Can't execute jad.exe.");
                return false;
            }

            // Asynchronous reading can only begin after Start. It keeps both pipes drained, so the
            // tool cannot stall on a full buffer while this thread waits.
            JadProcess.BeginErrorReadLine();
            JadProcess.BeginOutputReadLine();
            // The setting is multiplied by 1000 because WaitForExit takes milliseconds; a setting
            // of 60 allows 60000 ms.
            JadProcess.WaitForExit(AppSettings.ExternalSettings.Instance.JadTimeout * 1000);
            if (!JadProcess.HasExited)
            {
                Logger.LogWarning("Aborting jad due to time limits...");
                JadProcess.Kill();
            }
            // Kill does not wait for the end, so this waits before ExitCode is read below.
            JadProcess.WaitForExit();

            foreach (string Line in Output.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                Logger.LogDebug("Jad: " + Line);
            }

            try
            {
                // The input jar is removed whether the run succeeded or not, and a failed delete
                // only logs a warning.
                File.Delete(jarPath);
            }
            catch (Exception)
            {
                Logger.LogWarning("Unable to delete: " + jarPath);
            }

            if (JadProcess.ExitCode != 0)
            {
                Logger.LogWarning("Jad failed, see log for further information.");
                Logger.LogDebug("Exitcode: " + JadProcess.ExitCode);
                return false;
            }
            return true;
        }
    }
}
