/*
 * Shows an Ookii task dialog with command-link buttons, expandable details that start collapsed,
 * and hyperlinks opened through the shell. Returns the clicked button, one of those passed in, or
 * null without showing anything on Windows versions below major version 6.
 */
using System;
using System.Diagnostics;
using LogFramework;
using Ookii.Dialogs.Wpf;

namespace Utilities
{
    public static class TaskDialogHelper
    {
        public static TaskDialogButton ShowNewTaskDialog(string title, string mainInstruction, string content,
            string expandedInformation, params TaskDialogButton[] buttons)
        {
            // Major version 6 is Windows Vista, the first version with the native task dialog.
            if (Environment.OSVersion.Version.Major < 6)
            {
                Logger.LogFatalError("Can't use TaskDialog under Windows XP or older!!!");
                return null;
            }
            var dlg = new TaskDialog
            {
                ButtonStyle = TaskDialogButtonStyle.CommandLinks,
                CenterParent = true,
                EnableHyperlinks = true,
                ExpandedByDefault = false,
                ExpandFooterArea = true,
                MinimizeBox = false,
                ExpandedInformation = expandedInformation,
                MainInstruction = mainInstruction,
                Content = content,
                WindowTitle = title
            };
            foreach (var button in buttons)
            {
                dlg.Buttons.Add(button);
            }
            dlg.HyperlinkClicked += dlg_HyperlinkClicked;
            // Blocks until the dialog closes.
            var result = dlg.Show();
            return result;
        }

        private static void dlg_HyperlinkClicked(object sender, HyperlinkClickedEventArgs e)
        {
            try
            {
                // UseShellExecute opens the link with its default handler, such as the browser; a
                // failure is only logged.
                Process.Start(new ProcessStartInfo(e.Href) { UseShellExecute = true });
            }
            catch (Exception)
            {
                Logger.LogError("Can't open hyperlink: " + e.Href);
            }
        }
    }
}
