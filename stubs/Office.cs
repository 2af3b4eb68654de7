// Stand-in for the host (Office command bars as shown in an Outlook explorer), used to run the add-in without Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using Outlook;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1 }
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }
    public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>An explorer's bars: the built-in "Menu Bar" and "Standard", plus those added.</summary>
    public class CommandBars : IEnumerable
    {
        readonly List<CommandBar> list = new List<CommandBar>();

        internal CommandBars()
        {
            // Only these two built-in bars exist here; an Outlook explorer has more, such as
            // Advanced.
            list.Add(new CommandBar("Menu Bar") { Visible = true });
            list.Add(new CommandBar("Standard") { Visible = true });
        }

        public int Count { get { lock (list) return list.Count; } }

        public CommandBar this[object Index]
        {
            get
            {
                lock (list)
                {
                    if (!(Index is string name)) return list[Host.Index(Index, list.Count)];
                    CommandBar bar = ByName(name);
                    if (bar == null) throw new ArgumentException("Value does not fall within the expected range.");
                    return bar;
                }
            }
        }

        /// <summary>A new bar is not visible until its Visible is set, as in Office.</summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            // Position, MenuBar and Temporary are ignored here; in Office, Position sets where the
            // bar docks and a temporary bar is removed when the application closes.
            lock (list)
            {
                string name = Name as string ?? "Custom " + (list.Count + 1);
                if (ByName(name) != null) throw new ArgumentException("Invalid procedure call or argument");
                var bar = new CommandBar(name);
                list.Add(bar);
                return bar;
            }
        }

        public IEnumerator GetEnumerator() { lock (list) return new List<CommandBar>(list).GetEnumerator(); }

        CommandBar ByName(string name) { return list.Find(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)); }
    }

    public class CommandBar
    {
        internal CommandBar(string name) { Name = name; Controls = new CommandBarControls(); }

        public string Name { get; }
        public bool Visible { get; set; }
        public CommandBarControls Controls { get; }
    }

    public class CommandBarControls : IEnumerable
    {
        readonly List<CommandBarControl> list = new List<CommandBarControl>();

        internal CommandBarControls() { }

        public int Count { get { lock (list) return list.Count; } }
        public CommandBarControl this[object Index] { get { lock (list) return list[Host.Index(Index, list.Count)]; } }

        /// <summary>Before is the 1-based position to insert at; missing means at the end.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // Only buttons can be added, and Id, Parameter and Temporary are ignored, where Office
            // also adds popups, edit boxes and combo boxes and uses Id to add a built-in control.
            if (Type != null && !(Type is System.Reflection.Missing) && Convert.ToInt32(Type) != (int)MsoControlType.msoControlButton)
                throw new ArgumentException("Value does not fall within the expected range.");
            var button = new CommandBarButton();
            lock (list)
            {
                if (Before == null || Before is System.Reflection.Missing) list.Add(button);
                else list.Insert(Host.Index(Before, list.Count + 1), button);
            }
            return button;
        }

        public IEnumerator GetEnumerator() { lock (list) return new List<CommandBarControl>(list).GetEnumerator(); }
    }

    public class CommandBarControl
    {
        internal CommandBarControl() { }

        public string Caption { get; set; } = "";
        public bool Visible { get; set; } = true;
        public string Tag { get; set; } = "";
    }

    public class CommandBarButton : CommandBarControl
    {
        internal CommandBarButton() { }

        public MsoButtonStyle Style { get; set; } = MsoButtonStyle.msoButtonAutomatic;
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>What the user's click does: raises Click.</summary>
        public void Execute()
        {
            bool cancelDefault = false;
            Host.Raise("Click", Click, h => h(this, ref cancelDefault));
        }
    }
}
