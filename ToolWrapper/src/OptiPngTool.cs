/*
 * Runs the bundled optipng executable over a list of PNG files in batches, each batch passed as
 * one command line of quoted paths. The static constructor resolves the executable path once, next
 * to the executing assembly. OptimizePngs checks that the executable exists, then pops files off a
 * stack so each file goes into one batch. It runs one process per batch, gathering stdout and
 * stderr into a shared string, and stops at the first nonzero exit code after logging that output.
 * It returns true only when every batch exits with 0, and false on any exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

using LogFramework;

namespace ToolWrapper
{
    public static class OptiPngTool
    {
        static readonly string OptiPngPath;

        /// <summary>
        /// If the assembly directory can't be found, OptiPngPath stays null, and OptimizePngs then
        /// fails its File.Exists check and returns false.
        /// </summary>
        static OptiPngTool()
        {
            var exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (String.IsNullOrEmpty(exePath))
            {
                Logger.LogError("Can't get base path!");
                return;
            }
            OptiPngPath = Path.Combine(exePath, "External\\Misc\\optipng.exe");
        }

        public static bool OptimizePngs(List<string> pngFiles)
        {
            if (!File.Exists(OptiPngPath))
            {
                Logger.LogError("Can't find optipng.exe");
                return false;
            }

            Logger.Log(String.Format("Optimizing {0} png files.", pngFiles.Count));

            // Pushing onto a stack hands the files to optipng in reverse list order; the
            // Peek-before-Pop below leaves a file that doesn't fit on the stack for the next run.
            var files = new Stack<string>();
            foreach (var file in pngFiles)
            {
                files.Push(file);
            }

            try
            {
                int i = 1;
                while (files.Count > 0)
                {
                    Logger.LogDebug("OptiPng run #" + i);
                    i++;

                    var argsString = "";
                    // A batch keeps growing while it is under 30000 characters, and a file is
                    // added only if the total stays below 32768; for example, at 29990 characters
                    // a 52-character entry gives 30042, so it is taken and the batch then ends.
                    while (argsString.Length < 30000)
                    {
                        if (files.Count < 1)
                        {
                            break;
                        }

                        var nextFile = files.Peek();
                        // Quoting each path and adding a trailing space keeps paths with spaces as
                        // single arguments.
                        string nextFileString = String.Format("\"{0}\" ", nextFile);
                        if ((argsString + nextFileString).Length >= 32768)
                        {
                            break;
                        }

                        files.Pop();
                        argsString += nextFileString;
                    }

                    Logger.LogDebug("OptiPng arg length: " + argsString.Length);

                    ProcessStartInfo pngStartInfo = new ProcessStartInfo(OptiPngPath, argsString)
                    {
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };

                    // The array lets both handlers append to one shared string; the two handlers
                    // can run on different threads, so they lock it.
                    string[] output = new string[] { "" };
                    var pngProcess = new Process { StartInfo = pngStartInfo };
                    pngProcess.ErrorDataReceived += (s, e) =>
                        {
                            lock (output) output[0] += e.Data + "\r\n";
                        };
                    pngProcess.OutputDataReceived += (s, e) =>
                        {
                            lock (output) output[0] += e.Data + "\r\n";
                        };
                    pngProcess.Start();
                    pngProcess.BeginErrorReadLine();
                    pngProcess.BeginOutputReadLine();

                    // The parameterless WaitForExit also waits for the redirected async output to
                    // reach both handlers, so output[0] is complete when it is read below.
                    pngProcess.WaitForExit();
                    // ExitCode is read before Dispose, because the process object can't be queried
                    // after it is released.
                    var exitCode = pngProcess.ExitCode;
                    pngProcess.Dispose();

                    // A failed batch ends the whole run, so files still on the stack are not
                    // optimized.
                    if (exitCode != 0)
                    {
                        // At end of stream each handler receives null Data and appends only
                        // "\r\n"; RemoveEmptyEntries drops those blank pieces.
                        var splitOutput = output[0].Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        foreach (var outputLine in splitOutput)
                        {
                            Logger.LogDebug("OptiPng: " + outputLine);
                        }
                        Logger.LogDebug("OptiPng failed, see log for further information.");
                        Logger.LogDebug("Exitcode: " + exitCode);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as the process failing to start, is logged as a warning and
                // ends the run with false.
                Logger.LogWarning("Error while optimizing png files. Exception: " + e.Message);
                return false;
            }
            Logger.LogDebug("Successfully optimized png files.");
            return true;
        }
    }
}
