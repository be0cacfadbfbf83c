using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using LogFramework;

namespace ToolWrapper
{
    /// <summary>
    /// Wraps the native M10 image codec. The library keeps one shared input and output buffer, so
    /// every call runs under _locker.
    /// </summary>
    public static class M10ImageTool
    {
        /// <summary>
        ///     Decompress an image to raw data
        /// </summary>
        /// <param name="data">Compressed data to decompress</param>
        /// <param name="width">Width of the compressed image</param>
        /// <param name="height">Height of the compressed image</param>
        /// <param name="type">Type of the compressed image</param>
        /// <param name="payload">Length of the compressed image (as can be fetched from header)</param>
        /// <param name="wasZipped">Whether or not the decompressed data was zipped or not</param>
        /// <returns>The raw image data</returns>
        [HandleProcessCorruptedStateExceptions]
        public static byte[] DecompressImage(byte[] data, Int32 width, Int32 height, Int32 type, Int32 payload,
            out bool wasZipped)
        {
            lock (_locker)
            {
                try
                {
                    // The library hands out its own input buffer sized to the data, and the
                    // managed bytes are copied into it before decoding.
                    var inputArray = NativeImports.M10_GetInputArray(data.Length);
                    Marshal.Copy(data, 0, inputArray, data.Length);

                    // A positive return code is the number of decoded bytes in the output buffer;
                    // 0 or less means failure.
                    var returnCode = NativeImports.M10_DecodeImage(width, height, payload, type);
                    var resultArrayPtr = NativeImports.M10_GetOutputArray();

                    if (returnCode < 1)
                    {
                        Logger.LogWarning("Decoding image failed, return code: " + returnCode + ", type: " + type);
                        wasZipped = false;
                        return null;
                    }

                    var result = new byte[returnCode];
                    // The bytes are copied out while the lock is held, because M10_FinalizeData in
                    // the finally block releases the native buffers.
                    Marshal.Copy(resultArrayPtr, result, 0, returnCode);

                    // The zip flag is read after decoding, since the library sets it while
                    // decoding.
                    wasZipped = NativeImports.M10_WasZipped() > 0;
                    return result;
                }
                catch (AccessViolationException)
                {
                    MessageBox.Show("The m10 image decoder encountered a very serious issue. VTS needs to be restarted." +
                                    "\r\nPlease inform the developer about this problem.",
                        "Access Violation Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Environment.Exit(-1);
                    throw;
                }
                finally
                {
                    // Runs on success, failure and exceptions alike, so the native buffers are
                    // released before the next call takes the lock.
                    NativeImports.M10_FinalizeData();
                }
            } 
        }

        /// <summary>
        ///     Compress raw data to compressed image
        /// </summary>
        /// <param name="data">The raw image data to compress</param>
        /// <param name="type">The target type for the compressed image</param>
        /// <param name="shouldZip">Whether or not the compressed data should be zipped</param>
        /// <returns>The compressed image</returns>
        [HandleProcessCorruptedStateExceptions]
        public static byte[] CompressImage(byte[] data, Int32 type, bool shouldZip)
        {
            lock (_locker)
            {
                try
                {
                    var inputArray = NativeImports.M10_GetInputArray(data.Length);
                    Marshal.Copy(data, 0, inputArray, data.Length);

                    // As with decoding, a positive return code is the length of the encoded
                    // output.
                    var returnCode = NativeImports.M10_EncodeImage(type, shouldZip);
                    if (returnCode < 1)
                    {
                        Logger.LogWarning("Encoding image failed, return code: " + returnCode + ", type: " + type);
                        return null;
                    }

                    var resultArrayPtr = NativeImports.M10_GetOutputArray();

                    var result = new byte[returnCode];
                    Marshal.Copy(resultArrayPtr, result, 0, returnCode);

                    return result;
                }
                catch (AccessViolationException)
                {
                    MessageBox.Show(
                        "The m10 image encoder encountered a very serious issue. VTS needs to be restarted." +
                        "\r\nPlease inform the developer about this problem.",
                        "Access Violation Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Environment.Exit(-1);
                    throw;
                }
                finally
                {
                    NativeImports.M10_FinalizeData();
                }
            }
        }

        /// <summary>
        ///     Can the underlying decoder lib handle images of type <paramref name="type" />
        /// </summary>
        public static bool CanHandleImageType(int type)
        {
            // This call takes no lock because it does not use the shared buffers.
            return NativeImports.M10_CanHandle(type) > 0;
        }

        #region Fields

        static readonly object _locker = new object();

        #endregion
    }
}
