// Stand-in for Ookii.Dialogs.Wpf.CredentialDialog (the package is not served here). A small
// Windows Forms form asks for a user name and a password; only the members this project calls.
using System.Drawing;
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class CredentialDialog
    {
        /// <summary>
        /// The name the credentials are for; shown in the window title.
        /// </summary>
        public string Target { get; set; }

        public string MainInstruction { get; set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// True when the user confirmed with OK; false when the window was cancelled or closed.
        /// </summary>
        public bool ShowDialog()
        {
            using (var form = new Form
            {
                Text = Target,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                MaximizeBox = false,
                ClientSize = new Size(360, 150)
            })
            {
                var instruction = new Label { Text = MainInstruction, Location = new Point(10, 10), Size = new Size(340, 36) };
                var userLabel = new Label { Text = "User name:", Location = new Point(10, 52), AutoSize = true };
                var userBox = new TextBox { Location = new Point(100, 50), Width = 250, Text = UserName ?? "" };
                var passwordLabel = new Label { Text = "Password:", Location = new Point(10, 82), AutoSize = true };
                var passwordBox = new TextBox { Location = new Point(100, 80), Width = 250, UseSystemPasswordChar = true };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(194, 114) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 114) };
                form.Controls.AddRange(new Control[] { instruction, userLabel, userBox, passwordLabel, passwordBox, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                UserName = userBox.Text;
                Password = passwordBox.Text;
                return true;
            }
        }
    }
}
