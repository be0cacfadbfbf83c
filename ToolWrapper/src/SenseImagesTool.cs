/*
 * Wraps native image encode and decode calls for one fixed image type code. The native calls take
 * no handle, so their input and output buffers are shared native state, and both methods run under
 * one lock. Each method asks for an input buffer the size of the data and copies the bytes in. It
 * then runs the native call and copies out as many bytes as the call reports. M10_FinalizeData is
 * always called in finally. An access violation inside native code shows an error box and
 * terminates the process.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

using LogFramework;

namespace ToolWrapper
{
    public static class SenseImagesTool
    {
        /// <summary>
        /// Serializes both methods so that one call's buffer setup, native call, copy-out and
        /// FinalizeData never interleave with another call's.
        /// </summary>
        private static readonly object _locker = new object();

        private const int JGIFType = 42;

        /// <summary>
        /// This attribute lets the catch block below receive AccessViolationException, which the
        /// runtime otherwise doesn't deliver to managed catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static byte[] DecompileJGIF(byte[] data)
        {
            lock (_locker)
            {
                try
                {
                    var inputPtr = NativeImports.M10_GetInputArray(data.Length);
                    Marshal.Copy(data, 0, inputPtr, data.Length);

                    // A positive return value is the byte count of the decoded result; -3 returns
                    // null silently, while other values below 1 are logged as a warning first.
                    var ret = NativeImports.M10_DecodeImage(0, 0, data.Length, JGIFType);
                    var outputPtr = NativeImports.M10_GetOutputArray();
                    if (ret == -3)
                    {
                        return null;
                    }
                    if (ret < 1)
                    {
                        Logger.LogWarning("Decompiling image failed, return code: " + ret + ", type: " + JGIFType);
                        return null;
                    }

                    // For example, a return value of 1024 copies 1024 bytes from the native output
                    // buffer into a new managed array.
                    var output = new byte[ret];
                    Marshal.Copy(outputPtr, output, 0, ret);
                    return output;
                }
                catch (AccessViolationException)
                {
                    System.Windows.MessageBox.Show(
                        "The image decoder encountered a very serious issue. VTS needs to be restarted.\r\nPlease inform the developer about this problem.",
                        "Access Violation Exception",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error
                    );
                    Environment.Exit(-1);
                    // Environment.Exit does not return; the rethrow only gives the catch block an
                    // exit path the language accepts.
                    throw;
                }
                finally
                {
                    // This runs on every path, including the null returns and the exception path,
                    // so native state is finalized after each call.
                    NativeImports.M10_FinalizeData();
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static byte[] CompileJGIF(byte[] data)
        {
            lock (_locker)
            {
                try
                {
                    var inputPtr = NativeImports.M10_GetInputArray(data.Length);
                    Marshal.Copy(data, 0, inputPtr, data.Length);

                    // Unlike decoding, encoding fetches the output pointer only after success and
                    // gives -3 no special case.
                    var ret = NativeImports.M10_EncodeImage(JGIFType, false);
                    if (ret < 1)
                    {
                        Logger.LogWarning("Compiling image failed, return code: " + ret + ", type: " + JGIFType);
                        return null;
                    }
                    var outputPtr = NativeImports.M10_GetOutputArray();

                    var output = new byte[ret];
                    Marshal.Copy(outputPtr, output, 0, ret);
                    return output;
                }
                catch (AccessViolationException)
                {
                    System.Windows.MessageBox.Show(
                        "The image encoder encountered a very serious issue. VTS needs to be restarted.\r\nPlease inform the developer about this problem.",
                        "Access Violation Exception",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error
                    );
                    Environment.Exit(-1);
                    throw;
                }
                finally
                {
                    NativeImports.M10_FinalizeData();
                }
            }
        }
    }
}
