/*
 * Shows a modal alert window that covers its owner window and offers a caller-chosen list of
 * buttons, returning the index of the one pressed. The static ShowDialog overloads run on the
 * application dispatcher, pick a parent (the given one, else the active window, else the main
 * window), build the dialog and block until it closes. The MessageBoxButton overload maps button
 * indexes to MessageBoxResult values. While open, the dialog follows its parent's moves and state
 * changes by recomputing its bounds, and a window-message hook blocks the system Move command.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;

namespace Utilities
{
    public partial class ModernAlertWindow
    {
        /// <summary>
        /// If the parent is smaller than this width or the height below, the dialog takes this
        /// minimum size, centred on the parent.
        /// </summary>
        private const int MinContentWidth = 400;
        private const int MinContentHeight = 180;
        /// <summary>
        /// Its LocationChanged and StateChanged events are subscribed in the constructor and
        /// unsubscribed when the dialog closes.
        /// </summary>
        private readonly Window ParentWindow;

        public string DialogTitle { get; private set; }
        public string Text { get; private set; }
        /// <summary>
        /// Stays -1 unless a button click or Escape sets it; ShowDialog reads it after the window
        /// closes.
        /// </summary>
        private int SelectedButton = -1;

        /// <summary>
        /// Returns the handle of the active window attached to the calling thread's message queue,
        /// or zero if there is none.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        private ModernAlertWindow(Window parent, string text, string title, params string[] buttonStrings)
        {
            // Setting up variables
            ParentWindow = parent;
            // Owning the dialog keeps it above the parent window.
            Owner = parent;
            DialogTitle = title;
            Text = text;
            // Setting up event handlers
            ParentWindow.LocationChanged += Parent_LocationChanged;
            ParentWindow.StateChanged += ParentWindow_StateChanged;
            // Removing the handlers on close stops the parent from raising position updates into a
            // closed dialog and from holding it in its event lists.
            Closed += (sender, e) =>
            {
                ParentWindow.LocationChanged -= Parent_LocationChanged;
                ParentWindow.StateChanged -= ParentWindow_StateChanged;
            };
            // Setting up window chrome
            WindowChrome.SetWindowChrome(this, new WindowChrome()
            {
                CornerRadius = new CornerRadius(0),
                NonClientFrameEdges = NonClientFrameEdges.None
            });
            // Initializing stuff
            InitializeComponent();
            // buttonHost comes from the XAML, so buttons can only be added after
            // InitializeComponent; CalculatePosition then sets the first bounds.
            AddButtons(buttonStrings);
            CalculatePosition();
        }

        /// <summary>
        /// Each string becomes a button whose Tag is its index in the array, docked to the right
        /// edge, so the first string sits rightmost.
        /// </summary>
        private void AddButtons(string[] buttonStrings)
        {
            // Add buttons
            var tag = 0;
            foreach (var buttonName in buttonStrings)
            {
                var button = new Button
                {
                    Content = buttonName,
                    Margin = new Thickness(2),
                    FontSize = 14,
                    FontWeight = FontWeights.Bold,
                    Padding = new Thickness(10, 2, 10, 2),
                    Tag = tag
                };
                // The boxed index is read back from Tag, and Close ends the blocking ShowDialog
                // call.
                button.Click += (sender, e) => { SelectedButton = (int) (sender as Button).Tag; Close(); };
                button.SetValue(DockPanel.DockProperty, Dock.Right);
                // The last button becomes the default, reached with Enter, and gets focus; for
                // "Cancel", "OK" that is OK, index 1.
                if (tag == buttonStrings.Length - 1)
                {
                    button.IsDefault = true;
                    button.Focus();
                }
                buttonHost.Children.Add(button);
                tag++;
            }
        }

        private void ParentWindow_StateChanged(object sender, EventArgs e)
        {
            CalculatePosition();
        }

        private void Parent_LocationChanged(object sender, EventArgs e)
        {
            CalculatePosition();
        }

        /// <summary>
        /// Mirrors a maximized or minimized parent; otherwise the dialog covers the parent exactly.
        /// For a parent of 300x100 at (500, 400), remWidth is 100 and remHeight 80, giving Left
        /// 450, Top 360 and size 400x180. A negative remainder moves the edge inward, so a 600-wide
        /// parent still gets a centred 400-wide dialog.
        /// </summary>
        private void CalculatePosition()
        {
            switch (ParentWindow.WindowState)
            {
                case WindowState.Maximized:
                    WindowState = WindowState.Maximized;
                    break;
                case WindowState.Minimized:
                    WindowState = WindowState.Minimized;
                    break;
                default:
                    if (ParentWindow.ActualWidth >= MinContentWidth && ParentWindow.ActualHeight >= MinContentHeight)
                    {
                        Top = ParentWindow.Top;
                        Left = ParentWindow.Left;
                        Width = ParentWindow.ActualWidth;
                        Height = ParentWindow.ActualHeight;
                    }
                    else
                    {
                        var remWidth = MinContentWidth - ParentWindow.ActualWidth;
                        var remHeight = MinContentHeight - ParentWindow.ActualHeight;
                        Left = ParentWindow.Left - remWidth / 2;
                        Top = ParentWindow.Top - remHeight / 2;
                        Width = MinContentWidth;
                        Height = MinContentHeight;
                    }
                    break;
            }
            // Forces layout now, so the content is arranged for the new bounds before the next
            // render.
            InvalidateMeasure();
            InvalidateArrange();
            UpdateLayout();
        }

        /// <summary>
        /// Hides Window.ShowDialog, which returns bool?, and returns the pressed index instead.
        /// </summary>
        private new int ShowDialog()
        {
            base.ShowDialog();
            return SelectedButton;
        }

        /// <summary>
        /// Dispatcher.Invoke makes this callable from any thread and blocks the caller until the
        /// dialog closes. Returns the button index, or -1 if the window closed another way.
        /// </summary>
        public static int ShowDialog(Window parent, string text, string title, params string[] buttonStrings)
        {
            var buttonPressed = -1;
            Application.Current.Dispatcher.Invoke(() => {
                if (parent == null) parent = Application.Current.MainWindow;
                var dialog = new ModernAlertWindow(parent, text, title, buttonStrings);
                buttonPressed = dialog.ShowDialog();
            });
            return buttonPressed;
        }

        /// <summary>
        /// OK always yields OK, whatever happened. In YesNoCancel, -1 matches no inner case and
        /// falls through to the final Cancel.
        /// </summary>
        public static MessageBoxResult ShowDialog(Window parent, string text, string title, MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    ShowDialog(parent, text, title, "OK");
                    return MessageBoxResult.OK;
                case MessageBoxButton.OKCancel:
                    // Buttons are listed cancel-first so Escape, which yields index 0, maps to
                    // Cancel or No; closing without a button (-1) does too.
                    var result1 = ShowDialog(parent, text, title, "Cancel", "OK");
                    return result1 == 1 ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                case MessageBoxButton.YesNoCancel:
                    var result2 = ShowDialog(parent, text, title, "Cancel", "No", "Yes");
                    switch (result2)
                    {
                        case 0:
                            return MessageBoxResult.Cancel;
                        case 1:
                            return MessageBoxResult.No;
                        case 2:
                            return MessageBoxResult.Yes;
                    }
                    break;
                case MessageBoxButton.YesNo:
                    // An index of 0 (No or Escape) and -1 both give No.
                    var result3 = ShowDialog(parent, text, title, "No", "Yes");
                    return result3 == 1 ? MessageBoxResult.Yes : MessageBoxResult.No;

            }
            // Reached for YesNoCancel when no button was pressed, and for any enum value not
            // listed above.
            return MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Picks the currently active application window as parent.
        /// </summary>
        public static MessageBoxResult ShowDialog(string text, string title, MessageBoxButton buttons = MessageBoxButton.OK)
        {
            Window activeWindow = null;
            Application.Current.Dispatcher.Invoke(() => {
                var active = GetActiveWindow();
                // Null when none of this application's windows is active; the parent then falls
                // back to the main window. Windows not shown yet have no handle and never match.
                activeWindow =
                 Application.Current.Windows.OfType<Window>().SingleOrDefault(
                     w => active != IntPtr.Zero && new WindowInteropHelper(w).Handle == active);
            });
            // A null activeWindow makes the other overload use the main window.
            return ShowDialog(activeWindow, text, title, buttons);
        }

        /// <summary>
        /// The window handle exists once the source is initialized, so the message hook can be
        /// attached here.
        /// </summary>
        private void ModernAlertWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            var windowSource = new WindowInteropHelper(this);
            var source = HwndSource.FromHwnd(windowSource.Handle);
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_SYSCOMMAND = 0x0112;
            const int SC_MOVE = 0xF010;

            int wParamInt;

            switch (msg)
            {
                case WM_SYSCOMMAND:
                    // The low four bits of a WM_SYSCOMMAND wParam are used by the system, so they
                    // are masked off before comparing with SC_MOVE.
                    wParamInt = wParam.ToInt32() & 0xFFF0;
                    // Marking SC_MOVE handled stops the system Move command, for example from the
                    // window menu, so the dialog stays aligned with its parent. Other messages
                    // pass on unchanged.
                    handled = wParamInt == SC_MOVE;
                    break;
            }
            return IntPtr.Zero;
        }

        private void ModernAlertWindow_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape picks index 0, which the MessageBoxButton overloads treat as Cancel or
                // No.
                SelectedButton = 0;
                Close();
            }
        }
    }
}
