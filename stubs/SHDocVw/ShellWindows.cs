// Stand-in for the SHDocVw interop assembly: the shell's window list and its windows, reached late
// bound through the shell's own ShellWindows COM object. Only the members this project calls.
using System;
using System.Collections;
using System.Reflection;

namespace SHDocVw
{
    /// <summary>
    /// The open shell windows (explorer folders and browser windows), each as an
    /// <see cref="InternetExplorer"/>.
    /// </summary>
    public class ShellWindows : IEnumerable
    {
        private static readonly Guid ShellWindowsClassId = new Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39");

        private readonly object Windows;

        public ShellWindows()
        {
            Windows = Activator.CreateInstance(Type.GetTypeFromCLSID(ShellWindowsClassId, true));
        }

        public IEnumerator GetEnumerator()
        {
            var count = (int)ComObject.Get(Windows, "Count");
            for (var i = 0; i < count; i++)
            {
                // Item returns null for a window that closed while the list was walked.
                var window = Windows.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, Windows, new object[] { i });
                if (window != null)
                {
                    yield return new InternetExplorer(window);
                }
            }
        }
    }

    /// <summary>
    /// One shell window.
    /// </summary>
    public class InternetExplorer
    {
        private readonly object Window;

        internal InternetExplorer(object window)
        {
            Window = window;
        }

        /// <summary>
        /// Path of the program hosting the window, e.g. C:\Windows\explorer.exe.
        /// </summary>
        public string FullName => (string)ComObject.Get(Window, "FullName");

        /// <summary>
        /// The shown location as a URL, e.g. file:///C:/Users.
        /// </summary>
        public string LocationURL => (string)ComObject.Get(Window, "LocationURL");

        public void Quit()
        {
            Window.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, Window, null);
        }
    }

    internal static class ComObject
    {
        internal static object Get(object target, string property)
        {
            return target.GetType().InvokeMember(property, BindingFlags.GetProperty, null, target, null);
        }
    }
}
