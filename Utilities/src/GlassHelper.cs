using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Utilities
{
    /// <summary>
    /// Contains helper methods for controlling an apps UI using the desktop window manager.
    /// </summary>
    public static class GlassHelper
    {
        /// <summary>
        /// Called to extend the glass frame into the desktop.
        /// </summary>
        /// <param name="hwnd">A handle to the window</param>
        /// <param name="margins">A reference to a Margins Struct which indicates the width to be
        /// used for the margins.</param>
        [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

        /// <summary>
        /// Called to check if the current Desktop Window Manager (DWM) composition is enabled.
        /// </summary>
        /// <returns>True if Desktop Window Manager (DWM) composition is enabled;
        /// otherwise, false.</returns>
        [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();

        /// <summary>
        /// Allows glass to be drawn behind a window using the desktop window manager.
        ///
        /// If composition is not enabled, nothing occurs and the window
        /// just remains as normal.
        /// </summary>
        /// <param name="window">The window to extend glass under.</param>
        /// <param name="margin">The margin.</param>
        /// <exception cref="System.InvalidOperationException">Throws an exception if the window
        /// hasn't yet been shown.</exception>
        public static void ExtendGlassFrame(Window window, Thickness margin)
        {
            // Version 6 or higher means Windows Vista or later, where dwmapi.dll exists. Minor is
            // never negative, so only the major check matters.
            OperatingSystem OS = Environment.OSVersion;

            if (OS.Version.Major >= 6 && OS.Version.Minor >= 0)
            {
                // PreserveSig is false, so a failing HRESULT from these imports is thrown as an
                // exception, not returned.
                if (!DwmIsCompositionEnabled())
                {
                    return;
                }

                // The handle is zero until the window's source exists, so this must run from
                // SourceInitialized or later.
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                if (hwnd == IntPtr.Zero)
                {
                    throw new InvalidOperationException("The Window must be shown before extending glass.");
                }

                // Set the background to transparent to catch mouse messages.
                window.Background = Brushes.Transparent;
                HwndSource source = HwndSource.FromHwnd(hwnd);

                if (source != null && source.CompositionTarget != null)
                {
                    source.CompositionTarget.BackgroundColor = Colors.Transparent;

                    // Margins are truncated to whole pixels. Passing -1 on every side extends the
                    // glass over the entire client area.
                    MARGINS margins = new MARGINS(margin);
                    DwmExtendFrameIntoClientArea(hwnd, ref margins);
                }
            }
        }
    }

    /// <summary>
    /// Declares a set of margin values.
    /// </summary>
    struct MARGINS
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MARGINS"/> struct.
        /// </summary>
        /// <param name="t">The Thickness to use for the margins.</param>
        public MARGINS(Thickness t)
        {
            // The field order of MARGINS is Left, Right, Top, Bottom in the native struct, and the
            // sequential layout marshals the fields in the order declared below.
            Left = (int)t.Left;
            Right = (int)t.Right;
            Top = (int)t.Top;
            Bottom = (int)t.Bottom;
        }

        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }
}
