// Stand-in for the Visual Studio Tools for Office runtime (Microsoft.Office.Tools.Common):
// AddInBase, the add-in base class a host starts and stops, and the designer ribbon types
// (Microsoft.Office.Tools.Ribbon) that the add-in's RibbonDesign class is declared with.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class AddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;
        public object HostApplication { get; private set; }
        protected virtual void InternalStartup() { }

        // Host-facing: what the add-in loader does when the host program loads the add-in.
        public void Start(object application)
        {
            HostApplication = application;
            InternalStartup();
            Startup?.Invoke(this, EventArgs.Empty);
        }

        // Host-facing: unloading the add-in.
        public void Stop() { Shutdown?.Invoke(this, EventArgs.Empty); }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonUIEventArgs : EventArgs { }
    /// <summary>
    /// This class carries nothing here, unlike VSTO, whose event arguments name the clicked
    /// control.
    /// </summary>
    public class RibbonControlEventArgs : EventArgs { }

    public abstract class RibbonComponent : Component
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string KeyTip { get; set; }
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout = true) { }
        public void PerformLayout() { }
    }

    public class OfficeRibbon : Component
    {
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public event EventHandler<RibbonUIEventArgs> Load;
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout = true) { }
        public void PerformLayout() { }
        protected void OnLoad() { Load?.Invoke(this, new RibbonUIEventArgs()); }
    }

    public class RibbonTab : RibbonComponent { public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>(); }
    public class RibbonGroup : RibbonComponent { public List<RibbonControl> Items { get; } = new List<RibbonControl>(); }

    public class RibbonControl : RibbonComponent
    {
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class RibbonButton : RibbonControl
    {
        public RibbonControlSize ControlSize { get; set; }
        public bool ShowImage { get; set; }
        public event EventHandler<RibbonControlEventArgs> Click;
        public void PerformClick() { Click?.Invoke(this, new RibbonControlEventArgs()); }
    }

    public class RibbonToggleButton : RibbonButton { public bool Checked { get; set; } }
}
