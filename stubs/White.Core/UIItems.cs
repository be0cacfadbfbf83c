// Stand-in for White.Core's UI items (see Application.cs): windows, menus and plain items, found by
// search criteria and driven through System.Windows.Automation patterns and Windows input.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Automation;
using White.Core.Configuration;
using White.Core.UIItems.Finders;
using White.Core.UIItems.MenuItems;
using White.Core.UIItems.WindowStripControls;
using White.Core.WindowsAPI.KeyboardInput;

namespace White.Core.UIItems
{
    public interface IUIItem
    {
        void Click();
        void Enter(string value);
        void KeyIn(SpecialKeys key);
    }

    public class UIItem : IUIItem
    {
        protected readonly AutomationElement Element;

        internal UIItem(AutomationElement element)
        {
            Element = element;
        }

        /// <summary>
        /// Moves the mouse to the item's clickable point and presses the left button there.
        /// </summary>
        public virtual void Click()
        {
            var point = Element.GetClickablePoint();
            SetCursorPos((int)point.X, (int)point.Y);
            mouse_event(MouseEventLeftDown, 0, 0, 0, UIntPtr.Zero);
            mouse_event(MouseEventLeftUp, 0, 0, 0, UIntPtr.Zero);
        }

        private const uint MouseEventLeftDown = 0x0002;
        private const uint MouseEventLeftUp = 0x0004;

        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        private static extern void mouse_event(uint flags, int dx, int dy, uint data, UIntPtr extraInfo);

        /// <summary>
        /// Sets the item's text, or types it where the item has no settable value.
        /// </summary>
        public void Enter(string value)
        {
            object pattern;
            if (Element.TryGetCurrentPattern(ValuePattern.Pattern, out pattern) && !((ValuePattern)pattern).Current.IsReadOnly)
            {
                ((ValuePattern)pattern).SetValue(value);
                return;
            }
            Element.SetFocus();
            // SendKeys treats + ^ % ~ ( ) { } [ ] as commands; braces make them literal.
            System.Windows.Forms.SendKeys.SendWait(System.Text.RegularExpressions.Regex.Replace(value, @"[+^%~(){}\[\]]", "{$0}"));
        }

        public void KeyIn(SpecialKeys key)
        {
            Element.SetFocus();
            switch (key)
            {
                case SpecialKeys.RETURN:
                    System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                    break;
            }
        }

        /// <summary>
        /// The first descendant matching the criteria, waited for up to the busy timeout.
        /// </summary>
        protected AutomationElement Find(SearchCriteria criteria, AutomationElement fallbackRoot = null)
        {
            var deadline = DateTime.Now.AddMilliseconds(CoreAppXmlConfiguration.Instance.BusyTimeout);
            while (true)
            {
                var found = Element.FindFirst(TreeScope.Descendants, criteria.Condition);
                if (found == null && fallbackRoot != null)
                {
                    found = fallbackRoot.FindFirst(TreeScope.Descendants, criteria.Condition);
                }
                if (found != null)
                {
                    return found;
                }
                if (DateTime.Now > deadline)
                {
                    throw new InvalidOperationException("No UI item found for " + criteria);
                }
                Thread.Sleep(200);
            }
        }
    }
}

namespace White.Core.UIItems.Finders
{
    public class SearchCriteria
    {
        private readonly List<Condition> Conditions = new List<Condition>();
        private readonly List<string> Descriptions = new List<string>();

        public static SearchCriteria ByAutomationId(string automationId)
        {
            return new SearchCriteria().AndAutomationId(automationId);
        }

        public static SearchCriteria ByControlType(ControlType controlType)
        {
            return new SearchCriteria().And(AutomationElement.ControlTypeProperty, controlType, controlType.ProgrammaticName);
        }

        public SearchCriteria AndAutomationId(string automationId)
        {
            return And(AutomationElement.AutomationIdProperty, automationId, "AutomationId=" + automationId);
        }

        internal Condition Condition => Conditions.Count == 1 ? Conditions[0] : new AndCondition(Conditions.ToArray());

        private SearchCriteria And(AutomationProperty property, object value, string description)
        {
            Conditions.Add(new PropertyCondition(property, value));
            Descriptions.Add(description);
            return this;
        }

        public override string ToString()
        {
            return string.Join(" and ", Descriptions);
        }
    }
}

namespace White.Core.UIItems.MenuItems
{
    public class Menu : UIItem
    {
        internal Menu(AutomationElement element) : base(element)
        {
        }

        /// <summary>
        /// An entry of this opened menu; an open menu may show its entries in a separate popup, so
        /// the whole desktop is searched when the menu itself does not hold them.
        /// </summary>
        public Menu SubMenu(SearchCriteria criteria)
        {
            return new Menu(Find(criteria, AutomationElement.RootElement));
        }
    }
}

namespace White.Core.UIItems.WindowStripControls
{
    public class MenuBar : UIItem
    {
        internal MenuBar(AutomationElement element) : base(element)
        {
        }

        public Menu MenuItemBy(SearchCriteria criteria)
        {
            return new Menu(Find(criteria));
        }
    }
}

namespace White.Core.UIItems.WindowItems
{
    /// <summary>
    /// Valued as the automation framework's window states, so the two convert by a cast.
    /// </summary>
    public enum DisplayState
    {
        Restored = WindowVisualState.Normal,
        Maximized = WindowVisualState.Maximized,
        Minimized = WindowVisualState.Minimized
    }

    public class Window : UIItem
    {
        internal Window(AutomationElement element) : base(element)
        {
        }

        private WindowPattern WindowPattern => (WindowPattern)Element.GetCurrentPattern(WindowPattern.Pattern);

        public DisplayState DisplayState
        {
            get { return (DisplayState)WindowPattern.Current.WindowVisualState; }
            set { WindowPattern.SetWindowVisualState((WindowVisualState)value); }
        }

        public MenuBar GetMenuBar(SearchCriteria criteria)
        {
            return new MenuBar(Find(criteria));
        }

        public IUIItem Get(SearchCriteria criteria)
        {
            return new UIItem(Find(criteria));
        }

        /// <summary>
        /// Waits up to the busy timeout until the window takes input again.
        /// </summary>
        public void WaitWhileBusy()
        {
            WindowPattern.WaitForInputIdle(CoreAppXmlConfiguration.Instance.BusyTimeout);
        }
    }
}
