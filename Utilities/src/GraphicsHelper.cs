using System;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using LogFramework;
using Image = System.Drawing.Image;

namespace Utilities
{
    /// <summary>
    /// Basic graphics helper.
    /// </summary>
    public static class GraphicsHelper
    {
        /// <summary>
        /// The brush converter
        /// </summary>
        private static readonly System.Windows.Media.BrushConverter BrushConverter;

        /// <summary>
        /// Initializes the <see cref="GraphicsHelper"/> class.
        /// </summary>
        static GraphicsHelper()
        {
            // A single converter is shared by all calls.
            BrushConverter = new System.Windows.Media.BrushConverter();
        }

        /// <summary>
        /// Gets a brush from an hex color string e.g. #FF01FF.
        /// </summary>
        /// <param name="hexColor">Color in hex (e.g. #FF01FF).</param>
        /// <returns>Returns the brush instance or null in case of an error.</returns>
        public static System.Windows.Media.SolidColorBrush GetBrushFromHex(string hexColor)
        {
            // This is only a length pre-check. Null input throws here, before the try block.
            if (!MightBeBrush(hexColor))
            {
                return null;
            }

            try
            {
                return (System.Windows.Media.SolidColorBrush)BrushConverter.ConvertFrom(hexColor);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Determines whether the given parameter might be a valid color hex string (e.g. #FF01FF; or #FF00FF80)
        /// </summary>
        /// <param name="hexColor">Hex string of the color.</param>
        /// <returns>true if it represents a valid hex color string; otherwise false.</returns>
        public static bool MightBeBrush(string hexColor)
        {
            // Length 7 is "#RRGGBB" and 9 is "#AARRGGBB"; the characters themselves are not
            // checked.
            return hexColor.Length == 9 || hexColor.Length == 7;
        }


        /// <summary>
        /// Converts the indexed to RGB image.
        /// </summary>
        /// <param name="data">The given image data.</param>
        /// <returns>Returns the RGB image data or the given data in case of a error.</returns>
        public static byte[] ConvertIndexedToRGBImage(byte[] data)
        {
            Bitmap srcimg = null;
            Bitmap dstimg = null;

            try
            {
                srcimg = new Bitmap(new MemoryStream(data));

                // check is image indexed 
                if (srcimg.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                {
                    // Only 8-bit indexed images are converted; any other format is returned as the
                    // same array.
                    return data;
                }

                var ms = new MemoryStream();
                // Clone with a new pixel format re-encodes the pixels into 32-bit ARGB.
                dstimg = srcimg.Clone(new Rectangle(0, 0, srcimg.Width, srcimg.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                dstimg.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // ToArray copies only the bytes written, not the stream's whole internal buffer.
                return ms.ToArray();
            }
            catch (Exception e)
            {
                Logger.LogWarning(string.Format("Error while converting non RGB image. Exception: '{0}'", e.Message));
                return data;
            }
            finally
            {
                if (srcimg != null)
                {
                    srcimg.Dispose();
                }

                if (dstimg != null)
                {
                    dstimg.Dispose();
                }
            }
        }


        /// <summary>
        /// Converts the RGB image to indexed image.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="targetFormat">The target format.</param>
        /// <returns>Returns true at success; otherwise false.</returns>
        public static bool ConvertRGBToIndexedImage(string path, System.Drawing.Imaging.PixelFormat targetFormat)
        {
            Bitmap srcimg = null;
            Bitmap dstimg = null;

            try
            {
                Logger.LogDebug(string.Format("Trying to convert RGB image to '{0}'. Path: '{1}'", targetFormat, path));
                // The file is read into memory first so the bitmap does not lock the file,
                // allowing Save to overwrite the same path.
                srcimg = new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
                dstimg = srcimg.Clone(new Rectangle(0, 0, srcimg.Width, srcimg.Height), targetFormat);
                // Save with no format argument uses the bitmap's RawFormat; on failure the file
                // may be left partly written.
                dstimg.Save(path);

                return true;
            }
            catch (Exception e)
            {
                Logger.LogError("Error while converting RGB image: " + e.Message);
                return false;
            }
            finally
            {
                if (srcimg != null)
                {
                    srcimg.Dispose();
                }

                if (dstimg != null)
                {
                    dstimg.Dispose();
                }
            }
        }
    }
}
