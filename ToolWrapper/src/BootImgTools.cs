/*
 * Wraps a native boot-image library behind a static class. The static constructor initializes the
 * library once. After that, UnpackBootImg and RePackBootImg call into it under one shared lock and
 * turn its integer result into true for 0 or false otherwise. An access violation from any native
 * call shows a message box and ends the process.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Windows;
using LogFramework;

namespace ToolWrapper
{
    public static class BootImgTools
    {
        /// <summary>
        /// Runs once, before the first call to UnpackBootImg or RePackBootImg, so BI_Init always
        /// comes before any unpack or repack; the mutex field initializer has already run by then.
        /// </summary>
        static BootImgTools()
        {
            Initialize();
        }

        /// <summary>
        /// Without this attribute the .NET Framework does not let the catch below see an
        /// AccessViolationException, which is a corrupted-state exception, so the process would
        /// fail without showing the message.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void Initialize()
        {
            try
            {
                NativeImports.BI_Init(DebugMode);
            }
            catch (AccessViolationException)
            {
                MessageBox.Show(
                    "Initializing the boot tools dll failed with a very serious issue. VTS needs to be restarted." +
                    "\r\nPlease inform the developer about this problem.",
                    "Access Violation Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
                Environment.Exit(-1);
                // Environment.Exit does not return in practice, so this rethrow only gives the
                // catch path an ending.
                throw;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static bool UnpackBootImg(string bootImgPath, string targetFolder)
        {
            // Unpack and repack share this lock, so only one native unpack or pack call runs at a
            // time across threads.
            lock (mutex)
            {
                try
                {
                    Logger.LogDebug(
                        string.Format("Unpacking boot.img '{0}' to folder: '{1}'", bootImgPath, targetFolder));
                    var result = NativeImports.BI_Unpack(bootImgPath, targetFolder);
                    // The native call signals success with 0; any other value, for example -1, is
                    // logged as the exit code and reported as false.
                    if (result == 0)
                        return true;

                    Logger.LogError("Unpacking boot.img failed, exitcode: " + result);
                    return false;
                }
                catch (AccessViolationException)
                {
                    MessageBox.Show("The boot tools dll encountered a very serious issue. VTS needs to be restarted." +
                                    "\r\nPlease inform the developer about this problem.",
                        "Access Violation Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Environment.Exit(-1);
                    // The compiler does not know Exit never returns, so this throw lets the bool
                    // method end the catch path without a return value.
                    throw;
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static bool RePackBootImg(string bootImgFolder, string targetPath)
        {
            lock (mutex)
            {
                try
                {
                    Logger.LogDebug(string.Format("Repacking boot.img to: '{0}'", targetPath));
                    var result = NativeImports.BI_Pack(bootImgFolder, targetPath);
                    if (result == 0)
                        return true;

                    Logger.LogError("Repacking boot.img failed, exitcode: " + result);
                    return false;
                }
                catch (AccessViolationException)
                {
                    MessageBox.Show("The boot tools dll encountered a very serious issue. VTS needs to be restarted." +
                                    "\r\nPlease inform the developer about this problem.",
                        "Access Violation Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Environment.Exit(-1);
                    throw;
                }
            }
        }

        #region Fields

        /// <summary>
        /// Passed to BI_Init; because it is const, its value is compiled directly into the
        /// Initialize call.
        /// </summary>
        private const uint DebugMode = 0;

        private static readonly object mutex = new object();

        #endregion
    }
}
