/*
 * Signs a file by running the bundled signapk.jar under the Java executable named in the app
 * settings, working on a copy in a random temporary folder. The jar path is resolved once, from
 * the executing assembly directory. Sign checks that both Java and the jar exist, then copies the
 * input to tmp.bin. It runs java with the certificate, key, input and output paths and logs all
 * captured output. On exit code 0 it copies the signed result back over the original, and if that
 * fails it tries a sibling file with a "_signed" suffix. Each return after the temp folder is
 * created deletes it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using AppSettings;

using LogFramework;
using Utilities;

namespace ToolWrapper
{
    public static class SignTool
    {
        private static readonly string SignToolPath;

        static SignTool()
        {
            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            SignToolPath = Path.Combine(exePath, "External\\Sign\\signapk.jar");
        }

        public static bool Sign(string binaryPath, string certPath, string keyPath)
        {
            string javaPath = AppSettings.PathSettings.Instance.Java;

            if (!File.Exists(javaPath))
            {
                Logger.LogError("Can't find java binary! Aborting SignApk... " + javaPath);
                return false;
            }

            if (!File.Exists(SignToolPath))
            {
                Logger.LogError("Can't find SignTool binary");
                return false;
            }

            Logger.Log("Signing file: " + binaryPath);

            //Make a copy to temp folder because signapk.jar seems to alter the name to unsigned when input == output
            var tmpFolderPath = FileSystem.GetRandomTmpFolder(6);
            // The unsigned copy gets a fixed name, while the signed output keeps the original file
            // name, so the jar reads and writes different paths.
            var tmpUnsignedBinaryPath = Path.Combine(tmpFolderPath, "tmp.bin");
            var tmpSignedBinaryPath = Path.Combine(tmpFolderPath, Path.GetFileName(binaryPath));
            Directory.CreateDirectory(tmpFolderPath);
            try
            {
                // File.Copy without overwrite works here because the target is inside the folder
                // that was just created.
                File.Copy(binaryPath, tmpUnsignedBinaryPath);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while copying binary to temp location: " + e.Message);
                Directory.Delete(tmpFolderPath, true);
                return false;
            }

            // Every path is quoted so that spaces survive, and the order is jar, certificate, key,
            // input, output.
            string args = string.Format("-jar \"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\"",
                                        SignToolPath,
                                        certPath,
                                        keyPath,
                                        tmpUnsignedBinaryPath,
                                        tmpSignedBinaryPath);

            Logger.LogDebug("SignTool args: " + args);

            ProcessStartInfo psi = new ProcessStartInfo(javaPath, args)
            {
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            var p = new Process { StartInfo = psi };
            // Both handlers add to one List from different threads, so they lock it.
            var output = new List<string>();
            p.ErrorDataReceived += (s, e) =>
                {
                    lock (output) output.Add(e.Data);
                };
            p.OutputDataReceived += (s, e) =>
                {
                    lock (output) output.Add(e.Data);
                };
            p.Start();
            p.BeginErrorReadLine();
            p.BeginOutputReadLine();

            // The parameterless WaitForExit also waits for the async output handlers to finish, so
            // the list is complete before it is logged.
            p.WaitForExit();
            var exitCode = p.ExitCode;
            p.Dispose();

            // Null entries from end of stream and blank lines are skipped.
            foreach (var outputString in output.Where(s => !String.IsNullOrEmpty(s)))
            {
                Logger.LogDebug("SignTool: " + outputString);
            }

            // A nonzero exit leaves the original file untouched and removes the temp folder.
            if (exitCode != 0)
            {
                Logger.Log("SignTool failed, see log for further information.");
                Logger.LogDebug("Exitcode: " + exitCode);
                Directory.Delete(tmpFolderPath, true);
                return false;
            }

            //Move signed binary back to binary storage
            try
            {
                // Overwrite is true so that the signed file replaces the original in place.
                File.Copy(tmpSignedBinaryPath, binaryPath, true);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Error while moving signed binary back to Binary folder: " + e.Message);

                try
                {
                    // For example, out\app.apk becomes out\app_signed.apk; this copy doesn't
                    // overwrite, so an existing file of that name leads to the error return below.
                    var alternatePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(binaryPath), Path.GetFileNameWithoutExtension(binaryPath) + "_signed" + Path.GetExtension(binaryPath));
                    File.Copy(tmpSignedBinaryPath, alternatePath);
                    Logger.LogWarning(String.Format("Signed binary moved to '{0}' instead! Please rename the binary if required. The following steps might not work properly!", alternatePath));
                }
                catch(Exception e2)
                {
                    Logger.LogError("Error while copying signed binary to alternate location! Exception: " + e2.Message);
                    Directory.Delete(tmpFolderPath, true);
                    return false;
                }
            }

            Logger.LogDebug("Successfully signed file.");
            // This point is reached after either a direct overwrite or the alternate-path
            // fallback, and both return true.
            Directory.Delete(tmpFolderPath, true);
            return true;
        }
    }
}
