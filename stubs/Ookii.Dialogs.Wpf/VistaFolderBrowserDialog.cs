// Stand-in for Ookii.Dialogs.Wpf.VistaFolderBrowserDialog (the package is not served here). It
// hands on to the Windows Forms folder browser and has only the members this project calls.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; }

        public string SelectedPath { get; set; }

        /// <summary>
        /// True when a folder was chosen; SelectedPath then holds it.
        /// </summary>
        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog
            {
                Description = Description ?? "",
                SelectedPath = SelectedPath ?? "",
                ShowNewFolderButton = true
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
