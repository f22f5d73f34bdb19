// The stand-in host program playing Visio's part: its window. File and Window menus, the menus add-ins put on
// the menu bar, the ribbon tab registered for the active drawing (built from its customUI XML, callbacks called
// by name), a view of the active page's shapes and the External Data window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using V = Microsoft.Office.Interop.Visio;
using Core = Microsoft.Office.Core;

namespace VisioHost
{
    /// <summary>
    /// Keeps the window in step with the application by rebuilding it in RefreshAll. RefreshAll
    /// runs after each menu, ribbon or dialog action, and it is also posted to the UI thread when
    /// the application raises RibbonXChanged, DataRecordsetChanged or PageAdded. Other changes show
    /// up only at the next of these. Each part is built under Safe, so a failing part is logged to
    /// standard error while the others are still filled.
    /// </summary>
    class HostForm : Form
    {
        /// <summary>
        /// Only this customUI namespace is searched, so XML written in the 2006/01 namespace, which
        /// Office also loads, shows no tabs here.
        /// </summary>
        const string CustomUINs = "http://schemas.microsoft.com/office/2009/07/customui";
        readonly V.Application app;
        readonly MenuStrip menu = new MenuStrip();
        readonly ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File"), windowMenu = new ToolStripMenuItem("&Window");
        readonly List<ToolStripMenuItem> addInMenus = new List<ToolStripMenuItem>();
        readonly TabControl ribbonTabs = new TabControl { Dock = DockStyle.Top, Height = 124 };
        readonly ComboBox pageBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300, Left = 50, Top = 3 };
        readonly ListView shapes = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
        readonly Panel dataPanel = new Panel { Dock = DockStyle.Bottom, Height = 220 };
        readonly Splitter splitter = new Splitter { Dock = DockStyle.Bottom };
        readonly TabControl dataTabs = new TabControl { Dock = DockStyle.Fill };
        // Ribbons: one IRibbonUI per ribbon object (onLoad called once); the toggles shown, by id.
        readonly Dictionary<object, Core.RibbonUI> ribbonUIs = new Dictionary<object, Core.RibbonUI>();
        readonly Dictionary<string, CheckBox> toggles = new Dictionary<string, CheckBox>();
        // Like Office, a toggle's pressed state is read through getPressed once, then kept until invalidated.
        readonly Dictionary<object, Dictionary<string, bool>> pressed = new Dictionary<object, Dictionary<string, bool>>();
        object shownRibbon; V.Document shownDoc;
        bool filling;

        public HostForm(V.Application application)
        {
            app = application;
            Text = "Visio (stand-in host)";
            Size = new Size(1300, 850);
            StartPosition = FormStartPosition.CenterScreen;

            fileMenu.DropDownItems.Add("&New blank drawing", null, (s, e) => Act(() => app.Documents.Add("")));
            fileMenu.DropDownItems.Add("New from &template...", null, (s, e) => Pick("Templates (*.vst)|*.vst|All files|*.*",
                p => app.Documents.AddEx(p, V.VisMeasurementSystem.visMSDefault, 0, 0)));
            fileMenu.DropDownItems.Add("&Open...", null, (s, e) => Pick("Visio files (*.vsd;*.vst;*.vss)|*.vsd;*.vst;*.vss|All files|*.*", p => app.Documents.Open(p)));
            fileMenu.DropDownItems.Add("&Save", null, (s, e) => Save(false));
            fileMenu.DropDownItems.Add("Save &As...", null, (s, e) => Save(true));
            fileMenu.DropDownItems.Add("&Close", null, (s, e) => Act(() => app.ActiveDocument?.Close()));
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            fileMenu.DropDownItems.Add("E&xit", null, (s, e) => Close());
            fileMenu.DropDownOpening += (s, e) =>
            {
                for (int i = 3; i <= 5; i++) fileMenu.DropDownItems[i].Enabled = app.ActiveDocument != null;
            };
            windowMenu.DropDownOpening += (s, e) => FillWindowMenu();
            windowMenu.DropDownItems.Add("(no drawings)").Enabled = false;
            menu.Items.Add(fileMenu);
            menu.Items.Add(windowMenu);
            MainMenuStrip = menu;

            var pagePanel = new Panel { Dock = DockStyle.Top, Height = 30 };
            pagePanel.Controls.Add(new Label { Text = "Page:", Left = 6, Top = 7, AutoSize = true });
            pagePanel.Controls.Add(pageBox);
            pageBox.SelectedIndexChanged += (s, e) =>
            {
                if (filling || app.ActiveWindow == null || pageBox.SelectedItem == null) return;
                Act(() => app.ActiveWindow.Page = ((Tagged)pageBox.SelectedItem).Value);
            };
            foreach (var c in new[] { "Name", "Master", "PinX", "PinY", "Width", "Height", "Shape data", "Linked data row", "Glued to" })
                shapes.Columns.Add(c, c == "Shape data" || c == "Linked data row" ? 300 : c == "Glued to" ? 220 : 90);
            dataPanel.Controls.Add(dataTabs);
            dataPanel.Controls.Add(new Label { Text = "External Data", Dock = DockStyle.Top, Height = 18, BackColor = SystemColors.ActiveCaption });
            // Dock order: the last added docks first.
            Controls.Add(shapes);
            Controls.Add(splitter);
            Controls.Add(dataPanel);
            Controls.Add(pagePanel);
            Controls.Add(ribbonTabs);
            Controls.Add(menu);

            app.RibbonXChanged += d => Post();
            app.DataRecordsetChanged += r => Post();
            app.PageAdded += p => Post();
        }

        class Tagged
        {
            public string Text; public object Value;
            public override string ToString() => Text;
        }

        // ---- plumbing --------------------------------------------------------------------------
        void Post() { if (!IsDisposed && IsHandleCreated) BeginInvoke((Action)RefreshAll); }

        internal static void ShowError(IWin32Window owner, Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            MessageBox.Show(owner, e.GetType().Name + ": " + e.Message + "\n\n" + e.StackTrace, "Visio (stand-in host) - add-in error",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        void Act(Action a)
        {
            try { a(); } catch (Exception e) { ShowError(this, e); }
            RefreshAll();
        }

        void Pick(string filter, Action<string> open)
        {
            using (var d = new OpenFileDialog { Filter = filter })
                if (d.ShowDialog(this) == DialogResult.OK) Act(() => open(d.FileName));
        }

        internal void OpenPath(string path)
        {
            Act(() =>
            {
                if (path.EndsWith(".vst", StringComparison.OrdinalIgnoreCase)) app.Documents.AddEx(path, V.VisMeasurementSystem.visMSDefault, 0, 0);
                else app.Documents.Open(path);
            });
        }

        void Save(bool ask)
        {
            V.Document doc = app.ActiveDocument;
            if (doc == null) return;
            if (!ask && !string.IsNullOrEmpty(doc.Path)) { Act(doc.Save); return; }
            using (var d = new SaveFileDialog { Filter = "Drawing (*.vsd)|*.vsd|All files|*.*", DefaultExt = "vsd", FileName = doc.Name })
                if (d.ShowDialog(this) == DialogResult.OK) Act(() => doc.SaveAs(d.FileName));
        }

        void FillWindowMenu()
        {
            windowMenu.DropDownItems.Clear();
            foreach (V.Window w in app.Windows)
            {
                if (w.Document == null) continue;
                V.Window win = w;
                var it = new ToolStripMenuItem(w.Document.Name) { Checked = w == app.ActiveWindow };
                it.Click += (s, e) => Act(win.Activate);
                windowMenu.DropDownItems.Add(it);
            }
            if (windowMenu.DropDownItems.Count == 0) windowMenu.DropDownItems.Add("(no drawings)").Enabled = false;
        }

        internal void RefreshAll()
        {
            if (IsDisposed) return;
            V.Document doc = app.ActiveDocument;
            Text = "Visio (stand-in host)" + (doc != null ? " - " + doc.Name : "");
            Safe(BuildAddInMenus); Safe(BuildRibbon); Safe(FillPages); Safe(FillShapes); Safe(FillData);
        }

        void Safe(Action a) { try { a(); } catch (Exception e) { Console.Error.WriteLine("host: " + e); } }

        // ---- menus added by add-ins ------------------------------------------------------------
        void BuildAddInMenus()
        {
            foreach (var m in addInMenus) menu.Items.Remove(m);
            addInMenus.Clear();
            int at = menu.Items.IndexOf(windowMenu);
            foreach (Core.CommandBarControl c in app.CommandBars.ActiveMenuBar.Controls)
            {
                // A menu set copied from the built-in menus repeats File and Window (the host's own) and
                // brings captions with no items: those are left out, the add-ins' own menus are shown.
                var popup = c as Core.CommandBarPopup;
                string cap = (c.Caption ?? "").Replace("&", "");
                if (popup == null || !c.Visible || popup.Controls.Count == 0 || cap == "File" || cap == "Window") continue;
                var top = new ToolStripMenuItem(c.Caption);
                FillPopup(top, popup);
                top.DropDownOpening += (s, e) => FillPopup(top, popup);
                menu.Items.Insert(at++, top);
                addInMenus.Add(top);
            }
        }

        /// <summary>
        /// Controls that are not buttons, such as nested popups, appear as plain items that do
        /// nothing when clicked, unlike Visio, which opens them as submenus.
        /// </summary>
        void FillPopup(ToolStripMenuItem top, Core.CommandBarPopup popup)
        {
            top.Text = popup.Caption;
            top.DropDownItems.Clear();
            foreach (Core.CommandBarControl c in popup.Controls)
            {
                var b = c as Core.CommandBarButton;
                if (!c.Visible) continue;
                var it = new ToolStripMenuItem(c.Caption) { Enabled = c.Enabled, Checked = b != null && b.State == Core.MsoButtonState.msoButtonDown };
                if (b != null) it.Click += (s, e) => Act(b.Execute);
                top.DropDownItems.Add(it);
            }
            if (top.DropDownItems.Count == 0) top.DropDownItems.Add("(empty)").Enabled = false;
        }

        // ---- ribbon ---------------------------------------------------------------------------------
        object Call(object target, string name, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
            if (m == null) throw new MissingMethodException(target.GetType().FullName, name);
            return m.Invoke(target, args);
        }

        void BuildRibbon()
        {
            V.Document doc = app.ActiveDocument;
            object rb = doc == null ? null : app.GetRegisteredRibbon(doc) ?? app.GetRegisteredRibbon(null);
            if (rb == shownRibbon && doc == shownDoc) return;
            shownRibbon = rb; shownDoc = doc;
            ribbonTabs.TabPages.Clear();
            toggles.Clear();
            ribbonTabs.Visible = rb != null;
            if (rb == null) return;

            var x = new XmlDocument();
            x.LoadXml(((Core.IRibbonExtensibility)rb).GetCustomUI("Microsoft.Visio.Drawing"));
            var ns = new XmlNamespaceManager(x.NameTable);
            ns.AddNamespace("c", CustomUINs);
            if (!ribbonUIs.ContainsKey(rb))
            {
                var ui = new Core.RibbonUI();
                pressed[rb] = new Dictionary<string, bool>();
                ui.Invalidated += id =>
                {
                    if (IsDisposed || !IsHandleCreated) return;
                    BeginInvoke((Action)(() =>
                    {
                        if (id == null) pressed[rb].Clear(); else pressed[rb].Remove(id);
                        if (rb == shownRibbon) UpdateToggles(id);
                    }));
                };
                ribbonUIs[rb] = ui;
                string onLoad = x.DocumentElement.GetAttribute("onLoad");
                if (onLoad.Length > 0)
                    try { Call(rb, onLoad, ui); } catch (Exception e) { ShowError(this, e); }
            }
            // Labels and sizes come only from the static attributes. Callbacks such as getLabel,
            // getEnabled, getVisible and getImage, which Office calls, are never read here, and
            // neither are images.
            foreach (XmlElement tab in x.SelectNodes("/c:customUI/c:ribbon/c:tabs/c:tab", ns))
            {
                var page = new TabPage(tab.GetAttribute("label"));
                var strip = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
                foreach (XmlElement grp in tab.SelectNodes("c:group", ns))
                {
                    // Large buttons side by side, small ones stacked in columns, as on a ribbon.
                    var box = new GroupBox { Text = grp.GetAttribute("label") };
                    var flow = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = true, Location = new Point(4, 16), Size = new Size(2000, 68) };
                    foreach (XmlElement el in grp.ChildNodes.OfType<XmlElement>())
                    {
                        Control c = MakeControl(rb, el);
                        if (c != null) flow.Controls.Add(c);
                    }
                    flow.PerformLayout();
                    flow.Width = flow.Controls.Cast<Control>().Select(c => c.Right + c.Margin.Right).DefaultIfEmpty(40).Max();
                    box.Size = new Size(Math.Max(flow.Width, TextRenderer.MeasureText(box.Text, box.Font).Width + 10) + 8, 90);
                    box.Controls.Add(flow);
                    strip.Controls.Add(box);
                }
                page.Controls.Add(strip);
                ribbonTabs.TabPages.Add(page);
            }
            UpdateToggles(null);
        }

        /// <summary>
        /// Of the group's child elements, only button and toggleButton are built; any other element
        /// yields null and is dropped. Office also shows labels, menus, galleries, split buttons,
        /// boxes and the other ribbon controls.
        /// </summary>
        Control MakeControl(object rb, XmlElement el)
        {
            string id = el.GetAttribute("id"), onAction = el.GetAttribute("onAction");
            var ctl = new Core.RibbonControl(id);
            int height = el.GetAttribute("size") == "large" ? 60 : 27;
            if (el.LocalName == "button")
            {
                var b = new Button { Text = el.GetAttribute("label"), AutoSize = true, MinimumSize = new Size(70, height), Name = id };
                b.Click += (s, e) => Act(() => Call(rb, onAction, ctl));
                return b;
            }
            if (el.LocalName == "toggleButton")
            {
                var t = new CheckBox { Text = el.GetAttribute("label"), Appearance = Appearance.Button, AutoCheck = false, AutoSize = true,
                    MinimumSize = new Size(70, height), TextAlign = ContentAlignment.MiddleCenter, Name = id, Tag = el.GetAttribute("getPressed") };
                t.Click += (s, e) =>
                {
                    bool pressed = !t.Checked;
                    t.Checked = this.pressed[rb][id] = pressed;
                    Act(() => Call(rb, onAction, ctl, pressed));
                };
                toggles[id] = t;
                return t;
            }
            return null;
        }

        // Shows the toggles' states (all, or the one id), reading getPressed for those not known.
        void UpdateToggles(string id)
        {
            if (shownRibbon == null) return;
            Dictionary<string, bool> known = pressed[shownRibbon];
            foreach (var kv in toggles.Where(t => id == null || t.Key == id))
            {
                string getPressed = (string)kv.Value.Tag;
                bool v;
                if (!known.TryGetValue(kv.Key, out v) && !string.IsNullOrEmpty(getPressed))
                    try { known[kv.Key] = v = Convert.ToBoolean(Call(shownRibbon, getPressed, new Core.RibbonControl(kv.Key))); }
                    catch (Exception e) { ShowError(this, e); }
                kv.Value.Checked = v;
            }
        }

        // ---- page view ------------------------------------------------------------------------------
        void FillPages()
        {
            filling = true;
            try
            {
                pageBox.Items.Clear();
                V.Window w = app.ActiveWindow;
                if (w?.Document == null) return;
                foreach (V.Page p in w.Document.Pages)
                {
                    pageBox.Items.Add(new Tagged { Text = p.Name, Value = p });
                    if (p == w.PageAsObj) pageBox.SelectedIndex = pageBox.Items.Count - 1;
                }
            }
            finally { filling = false; }
        }

        void FillShapes()
        {
            shapes.BeginUpdate();
            try
            {
                shapes.Items.Clear();
                V.Page page = app.ActiveWindow?.PageAsObj;
                if (page == null) return;
                foreach (V.Shape s in page.Shapes)
                    shapes.Items.Add(new ListViewItem(new[] { s.Name, s.Master?.Name ?? "", Num(s, "PinX"), Num(s, "PinY"), Num(s, "Width"), Num(s, "Height"),
                        Try(() => ShapeData(s)), Try(() => LinkedRows(page.Document, s)), Try(() => Glue(s)) }));
            }
            finally { shapes.EndUpdate(); }
        }

        static string Try(Func<string> f) { try { return f(); } catch (Exception e) { return "(" + e.Message + ")"; } }
        static string Num(V.Shape s, string cell) => Try(() => s.get_Cells(cell).ResultIU.ToString("0.###"));

        static string ShapeData(V.Shape s) => string.Join("; ", s.CellList
            .Where(c => c.Name.StartsWith("Prop.", StringComparison.OrdinalIgnoreCase) && c.Name.EndsWith(".Value", StringComparison.OrdinalIgnoreCase))
            .Select(c => c.Name.Substring(5, c.Name.Length - 11) + "=" + c.get_ResultStr("")));

        static string LinkedRows(V.Document doc, V.Shape s)
        {
            Array ids;
            s.GetLinkedDataRecordsetIDs(out ids);
            var parts = new List<string>();
            foreach (int id in ids)
            {
                V.DataRecordset r = doc.DataRecordsets.get_ItemFromID(id);
                int row = s.GetLinkedDataRow(id);
                object[] names = (object[])r.GetRowData(0), vals = (object[])r.GetRowData(row);
                parts.Add(r.Name + " row " + row + ": " + string.Join(", ", names.Select((n, i) => n + "=" + vals[i])));
            }
            return string.Join(" | ", parts);
        }

        static string Glue(V.Shape s)
        {
            if (!s.OneD) return "";
            return string.Join("; ", new[] { "Begin", "End" }.Select(end =>
            {
                V.Cell t = s.get_Cells(end + "X").GlueTarget;
                return end + " -> " + (t == null ? "(not glued)" : t.Shape.Name + "!" + t.Name);
            }));
        }

        // ---- External Data window ---------------------------------------------------------------------
        void FillData()
        {
            V.Window w = app.ActiveWindow;
            bool show = w?.Document != null && w.Windows.get_ItemFromID(V.Application.ExternalDataWindowID).Visible;
            dataPanel.Visible = splitter.Visible = show;
            if (!show) return;
            int sel = dataTabs.SelectedIndex;
            dataTabs.TabPages.Clear();
            foreach (V.DataRecordset r in w.Document.DataRecordsets)
            {
                var g = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false,
                    AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
                foreach (object n in r.GetRowData(0)) g.Columns.Add(Convert.ToString(n), Convert.ToString(n));
                foreach (int id in r.GetDataRowIDs("")) g.Rows.Add((object[])r.GetRowData(id));
                var tp = new TabPage(r.Name);
                tp.Controls.Add(g);
                dataTabs.TabPages.Add(tp);
            }
            if (sel >= 0 && sel < dataTabs.TabCount) dataTabs.SelectedIndex = sel;
        }
    }
}
