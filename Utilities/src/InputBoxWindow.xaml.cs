using System;
using System.Windows;
using System.Windows.Input;

namespace Utilities
{
    /// <summary>
    /// Input box window
    /// </summary>
    public partial class InputBoxWindow
    {
        /// <summary>
        /// Sets the message.
        /// </summary>
        /// <value>The message.</value>
        private string Message
        {
            set { txtMessage.Text = value; }
        }

        /// <summary>
        /// Gets or sets the input.
        /// </summary>
        /// <value>The input.</value>
        private string Input
        {
            get { return tbxInput.Text; }
            set { tbxInput.Text = value; }
        }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InputBoxWindow" /> class.
        /// </summary>
        public InputBoxWindow()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Requests an user input.
        /// </summary>
        /// <param name="message">The window message.</param>
        /// <param name="defaultInput">The default input string.</param>
        /// <returns>Returns the input string or null in case of a error.</returns>
        public static string RequestInput(string message, string defaultInput = "")
        {
            string resultString = null;

            // The window is created and shown on the UI thread, so this can be called from worker
            // threads. Invoke blocks until the dialog closes.
            ThreadHelper.UIDispatcher.Invoke(new Action(delegate
            {
                var inputBox = new InputBoxWindow
                {
                    Message = message,
                    Input = defaultInput
                };

                bool result = inputBox.ShowDialog() ?? false;
                // Cancel and Escape give null; OK always gives a non-empty string.
                resultString = result ? inputBox.Input : null;
            }));

            return resultString;
        }

        #region Event handler

        private void window_SourceInitialized_1(object sender, EventArgs e)
        {
            // A thickness of -1 extends the glass over the whole client area. This runs in
            // SourceInitialized because the handle must already exist.
            GlassHelper.ExtendGlassFrame(this, new Thickness(-1));

            tbxInput.SelectAll();
            tbxInput.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            RequestOKClose();
        }

        /// <summary>
        /// Called when the OK button was pressed.
        /// </summary>
        private void RequestOKClose()
        {
            // OK is refused on empty text, so an accepted result is never empty.
            if (String.IsNullOrEmpty(Input))
            {
                ModernAlertWindow.ShowDialog("Please enter a valid text!", "Enter text", MessageBoxButton.OK);
                return;
            }

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Called when the Cancel button was pressed.
        /// </summary>
        private void CloseCancel()
        {
            DialogResult = false;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseCancel();
        }

        private void tbxInput_KeyUp_1(object sender, KeyEventArgs e)
        {
            // Return is handled on KeyUp, so a dialog opened by a KeyDown Return does not close at
            // once.
            if (e.Key == Key.Return)
            {
                this.RequestOKClose();
            }
        }

        private void window_PreviewKeyUp_1(object sender, KeyEventArgs e)
        {
            // Escape is caught in the preview phase, so it cancels even while the text box has
            // focus.
            if (e.Key == Key.Escape)
            {
                CloseCancel();
            }
        }

        #endregion
    }
}
