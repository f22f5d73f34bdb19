// Stand-in for the Office shared type library (office.dll, namespace Microsoft.Office.Core):
// the ribbon callback interfaces and the command bar objects the add-in and its host use.
// Everything lives in memory; a host window shows the bars and calls Execute to click a button.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility { string GetCustomUI(string RibbonID); }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
        object Context { get; }
    }

    // Host-facing helpers: a host builds these to call the add-in's ribbon callbacks.
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, string tag = "", object context = null) { Id = id; Tag = tag; Context = context; }
        public string Id { get; }
        public string Tag { get; }
        public object Context { get; }
    }

    public class RibbonUI : IRibbonUI
    {
        // Raised with null for Invalidate(), with the control id for InvalidateControl(id).
        public event Action<string> Invalidated;
        public void Invalidate() { Invalidated?.Invoke(null); }
        public void InvalidateControl(string ControlID) { Invalidated?.Invoke(ControlID); }
    }

    public enum MsoButtonState { msoButtonUp = 0, msoButtonDown = -1, msoButtonMixed = 2 }
    public enum MsoControlType { msoControlCustom = 0, msoControlButton = 1, msoControlEdit = 2, msoControlDropdown = 3, msoControlComboBox = 4, msoControlPopup = 10 }
    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars : IEnumerable
    {
        readonly List<CommandBar> bars = new List<CommandBar>();
        public CommandBar ActiveMenuBar { get; set; }
        public int Count => bars.Count;

        public CommandBar this[object Index]
        {
            get
            {
                if (Index is int i) return bars[i - 1];
                string name = Convert.ToString(Index);
                foreach (CommandBar b in bars)
                    if (string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)) return b;
                throw new ArgumentException("No command bar named " + name);
            }
        }

        public CommandBar Add(object Name)
        {
            var bar = new CommandBar { Name = Convert.ToString(Name) };
            bars.Add(bar);
            return bar;
        }

        public IEnumerator GetEnumerator() => bars.GetEnumerator();
    }

    public class CommandBar
    {
        public CommandBar() { Controls = new CommandBarControls(); }
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public CommandBarControls Controls { get; }

        // The first control on the bar with the given command id (Type, Tag, Visible and
        // Recursive are not looked at); null when there is none.
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            foreach (CommandBarControl c in Controls) if (Id is int id && c.Id == id) return c;
            return null;
        }
    }

    public class CommandBarControls : IEnumerable
    {
        readonly List<CommandBarControl> items = new List<CommandBarControl>();
        public int Count => items.Count;

        // An int is a 1-based position; a string is matched against captions, ignoring '&'
        // accelerators.
        public CommandBarControl this[object Index]
        {
            get
            {
                if (Index is int n)
                {
                    if (n >= 1 && n <= items.Count) return items[n - 1];
                    throw new ArgumentException("No control " + n);
                }
                string cap = Strip(Convert.ToString(Index));
                foreach (var c in items)
                    if (string.Equals(Strip(c.Caption), cap, StringComparison.OrdinalIgnoreCase)) return c;
                throw new ArgumentException("No control " + cap);
            }
        }

        static string Strip(string s) => (s ?? "").Replace("&", "");

        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            CommandBarControl c = (Type is MsoControlType t && t == MsoControlType.msoControlPopup) || (Type is int ti && ti == 10)
                ? (CommandBarControl)new CommandBarPopup() : new CommandBarButton();
            if (Id is int id) c.Id = id;
            return Insert(c, Before is int b ? b : 0);
        }

        // Host-facing: puts a ready-made control in (before the 1-based position, or at the end).
        public CommandBarControl Insert(CommandBarControl c, int before = 0)
        {
            c.Parent = this;
            if (before >= 1 && before <= items.Count) items.Insert(before - 1, c); else items.Add(c);
            return c;
        }

        internal void Remove(CommandBarControl c) { items.Remove(c); }
        // Host-facing: empties the collection without deleting what the controls stand for.
        public void Clear() { foreach (var c in items) c.Parent = null; items.Clear(); }
        public IEnumerator GetEnumerator() => items.ToArray().GetEnumerator();
    }

    public class CommandBarControl
    {
        string caption = "";
        public virtual string Caption { get => caption; set => caption = value ?? ""; }
        public int Id { get; set; }
        public string Tag { get; set; } = "";
        public string OnAction { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public CommandBarControls Parent { get; internal set; }

        public virtual void Delete(object Temporary = null) { Parent?.Remove(this); Parent = null; }
        public virtual void Execute() { }
    }

    public class CommandBarButton : CommandBarControl
    {
        MsoButtonState state = MsoButtonState.msoButtonUp;
        public virtual MsoButtonState State { get => state; set => state = value; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;
        // Host-facing: what the built-in command does when no Click handler cancels it.
        public Action DefaultAction { get; set; }

        // Clicks the button: Click handlers run first, then the default action unless cancelled.
        public override void Execute()
        {
            bool cancel = false;
            var handlers = Click;
            if (handlers != null)
                foreach (_CommandBarButtonEvents_ClickEventHandler h in handlers.GetInvocationList()) h(this, ref cancel);
            if (!cancel) DefaultAction?.Invoke();
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup() { Controls = new CommandBarControls(); }
        public CommandBarControls Controls { get; }
    }
}
