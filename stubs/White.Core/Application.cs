// Stand-in for White.Core (UI automation of another program's windows), which is not served here.
// It hands on to System.Windows.Automation and has only the members this project calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Automation;
using White.Core.Configuration;
using White.Core.UIItems.WindowItems;

namespace White.Core
{
    /// <summary>
    /// A running program whose top-level windows can be automated.
    /// </summary>
    public class Application
    {
        private readonly Process Process;

        private Application(Process process)
        {
            Process = process;
        }

        /// <summary>
        /// Null for a process that has exited.
        /// </summary>
        public static Application Attach(Process process)
        {
            return process.HasExited ? null : new Application(process);
        }

        /// <summary>
        /// Attaches to a running process of the same program, or starts it.
        /// </summary>
        public static Application AttachOrLaunch(ProcessStartInfo startInfo)
        {
            var running = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(startInfo.FileName)).FirstOrDefault();
            return new Application(running ?? Process.Start(startInfo));
        }

        /// <summary>
        /// The program's top-level windows, each followed by the windows it owns (UI Automation
        /// shows an owned dialog under its owner); waits up to the busy timeout for the first one.
        /// </summary>
        public List<Window> GetWindows()
        {
            var deadline = DateTime.Now.AddMilliseconds(CoreAppXmlConfiguration.Instance.BusyTimeout);
            var condition = new PropertyCondition(AutomationElement.ProcessIdProperty, Process.Id);
            var owned = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window);
            while (true)
            {
                var found = AutomationElement.RootElement.FindAll(TreeScope.Children, condition);
                if (found.Count > 0 || DateTime.Now > deadline || Process.HasExited)
                {
                    return found.Cast<AutomationElement>()
                        .SelectMany(e => new[] { e }.Concat(e.FindAll(TreeScope.Children, owned).Cast<AutomationElement>()))
                        .Select(e => new Window(e)).ToList();
                }
                Thread.Sleep(200);
            }
        }

        public void Kill()
        {
            if (!Process.HasExited)
            {
                Process.Kill();
            }
        }
    }
}

namespace White.Core.Configuration
{
    public class CoreAppXmlConfiguration
    {
        public static CoreAppXmlConfiguration Instance { get; } = new CoreAppXmlConfiguration();

        /// <summary>
        /// Milliseconds to wait for windows and items to appear and for a window to become idle.
        /// </summary>
        public int BusyTimeout { get; set; } = 5000;
    }
}

namespace White.Core.WindowsAPI.KeyboardInput
{
    public enum SpecialKeys
    {
        RETURN
    }
}
