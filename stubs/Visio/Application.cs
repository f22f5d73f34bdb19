// Stand-in for the Visio primary interop assembly: Application, Documents, events (EventList,
// Event, advise sinks, marker events), windows, the per-document ribbon registry and the
// command bars. Visio itself is the host program; everything here is in memory and driven by
// the add-in's calls or by a host window through the members marked host-facing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Core = Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Visio
{
    public delegate void EApplication_DocumentSavedEventHandler(Document Doc);
    public delegate void EApplication_PageAddedEventHandler(Page Page);
    public delegate void EApplication_BeforeQuitEventHandler(Application app);

    public class Application
    {
        public const int ExternalDataWindowID = 2044;
        readonly Dictionary<object, object[]> ribbons = new Dictionary<object, object[]>();
        readonly Dictionary<int, string> eventInfo = new Dictionary<int, string>();
        readonly HashSet<int> undoScopes = new HashSet<int>();
        int seq, undoId, untitled;
        internal readonly List<Window> windows = new List<Window>();
        internal readonly Window externalData;
        UIObject customMenus;
        Core.CommandBar menuBar;

        public Application()
        {
            Documents = new Documents(this);
            EventList = new EventList(this);
            externalData = new Window(this, null) { ID = ExternalDataWindowID, Caption = "External Data", Visible = false };
            CommandBars = new Core.CommandBars();
            menuBar = CommandBars.Add("Menu Bar");
            CommandBars.ActiveMenuBar = menuBar;
            var view = CommandBars.Add("View");
            var linked = (Core.CommandBarButton)view.Controls.Add(Core.MsoControlType.msoControlButton, (int)VisUICmdEnum.visCmdWindowLinkedData);
            linked.Caption = "External Data Window";
            linked.DefaultAction = () => externalData.Visible = !externalData.Visible;
            ConnectorToolDataObject = new Master(null, "Dynamic connector") { OneD = true };
        }

        public Documents Documents { get; }
        public EventList EventList { get; }
        public Core.CommandBars CommandBars { get; }
        public object ConnectorToolDataObject { get; }
        public Window ActiveWindow { get; internal set; }
        public Windows Windows => new Windows(windows);
        public Document ActiveDocument => ActiveWindow?.Document;
        public Page ActivePage => ActiveWindow?.PageAsObj;

        // Host-facing events: the ribbon registry and the data recordsets changed.
        public event Action<Document> RibbonXChanged;
        public event Action<DataRecordset> DataRecordsetChanged;
        public event EApplication_DocumentSavedEventHandler DocumentSaved;
        public event EApplication_PageAddedEventHandler PageAdded;
        public event EApplication_BeforeQuitEventHandler BeforeQuit;

        // ---- events -------------------------------------------------------------
        internal int Fire(int code, object subject, object moreInfo, string info = null)
        {
            int n = ++seq;
            eventInfo[n] = info ?? "";
            foreach (Event e in EventList.Snapshot())
                if (e.Enabled && e.EventCode == unchecked((short)code) && e.Target is IVisEventProc sink)
                    sink.VisEventProc(e.EventCode, this, e.ID, n, subject, moreInfo);
            return n;
        }

        public string get_EventInfo(short eventSeqNum)
        {
            int n = eventSeqNum == (short)VisEventCodes.visEvtIdMostRecent ? seq : eventSeqNum;
            string s;
            if (!eventInfo.TryGetValue(n, out s)) throw new ArgumentException("No information for event " + eventSeqNum);
            return s;
        }

        // Delivers the marker event to the advised sinks at once; EventInfo gives its text.
        public int QueueMarkerEvent(string ContextString)
        {
            // This stub fires the event before returning, unlike Visio, which queues a marker
            // event and fires it once its current work is done.
            return Fire((int)VisEventCodes.visEvtApp + (int)VisEventCodes.visEvtMarker, this, ContextString, ContextString);
        }

        internal void RaiseDocumentSaved(Document d) { Fire((int)VisEventCodes.visEvtCodeDocSave, d, null); DocumentSaved?.Invoke(d); }
        internal void RaisePageAdded(Page p) { Fire((int)VisEventCodes.visEvtAdd + (int)VisEventCodes.visEvtPage, p, null); PageAdded?.Invoke(p); }
        internal void RaiseDataChanged(DataRecordset r) { DataRecordsetChanged?.Invoke(r); }

        public void Quit()
        {
            BeforeQuit?.Invoke(this);
            Fire((int)VisEventCodes.visEvtApp + (int)VisEventCodes.visEvtBeforeQuit, this, null);
            foreach (Document d in Documents.Snapshot()) d.Close();
        }

        // ---- undo ---------------------------------------------------------------
        public int BeginUndoScope(string bstrUndoScopeName) { undoScopes.Add(++undoId); return undoId; }
        /// <summary>
        /// Nothing is recorded, so ending a scope with bCommit false undoes nothing, unlike Visio,
        /// which rolls back the scope's changes.
        /// </summary>
        public void EndUndoScope(int nScopeID, bool bCommit)
        {
            if (!undoScopes.Remove(nScopeID)) throw new ArgumentException("No open undo scope " + nScopeID);
        }

        // ---- ribbon registry -------------------------------------------------------
        static readonly object AppKey = new object();
        public void RegisterRibbonX(object pRibbon, Document TargetDocument, VisRibbonXModes TargetModes, string RibbonLabel)
        {
            ribbons[(object)TargetDocument ?? AppKey] = new object[] { pRibbon, TargetModes, RibbonLabel };
            RibbonXChanged?.Invoke(TargetDocument);
        }

        public void UnregisterRibbonX(object pRibbon, Document TargetDocument)
        {
            object key = (object)TargetDocument ?? AppKey;
            object[] r;
            if (ribbons.TryGetValue(key, out r) && ReferenceEquals(r[0], pRibbon)) { ribbons.Remove(key); RibbonXChanged?.Invoke(TargetDocument); }
        }

        // Host-facing: the ribbon object (an IRibbonExtensibility) registered for a document
        // (null = application-wide), and its label; null when none is registered.
        public object GetRegisteredRibbon(Document doc) { object[] r; return ribbons.TryGetValue((object)doc ?? AppKey, out r) ? r[0] : null; }
        public string GetRegisteredRibbonLabel(Document doc) { object[] r; return ribbons.TryGetValue((object)doc ?? AppKey, out r) ? (string)r[2] : null; }

        // ---- old-style menus ---------------------------------------------------------
        public UIObject BuiltInMenus
        {
            get
            {
                var ui = new UIObject();
                var menus = ui.MenuSets.AddAtID((int)VisUIObjSets.visUIObjSetDrawing).Menus;
                foreach (string c in new[] { "&File", "&Edit", "&View", "&Insert", "F&ormat", "&Tools", "&Data", "&Window", "&Help" })
                    menus.Add().Caption = c;
                return ui;
            }
        }

        public UIObject CustomMenus => customMenus;
        public void SetCustomMenus(UIObject MenusObject) { customMenus = MenusObject; MenusObject.app = this; RebuildMenuBar(); }

        internal void RebuildMenuBar()
        {
            menuBar.Controls.Clear();
            MenuSet set = customMenus?.MenuSets.Find((int)VisUIObjSets.visUIObjSetDrawing);
            if (set == null) return;
            foreach (Menu m in set.Menus)
            {
                var popup = m.Popup;
                menuBar.Controls.Insert(popup);
                popup.Controls.Clear();
                foreach (MenuItem it in m.MenuItems) popup.Controls.Insert(it.Button);
            }
        }

        // ---- documents and windows -----------------------------------------------------
        internal string NextUntitled() => "Drawing" + (++untitled);

        internal void OpenWindow(Document d)
        {
            var w = new Window(this, d) { Caption = d.Name, Visible = true };
            w.Page = d.Pages.Count > 0 ? d.Pages[1] : null;
            windows.Add(w);
            ActiveWindow = w;
        }

        internal void CloseWindows(Document d)
        {
            windows.RemoveAll(w => w.Document == d);
            if (ActiveWindow != null && ActiveWindow.Document == d) ActiveWindow = windows.Count > 0 ? windows[windows.Count - 1] : null;
        }

        internal static string Native(string path) => Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
    }

    public class Documents : IEnumerable
    {
        readonly Application app; readonly List<Document> list = new List<Document>();
        internal Documents(Application a) { app = a; }
        public int Count => list.Count;
        internal List<Document> Snapshot() => new List<Document>(list);
        internal void Remove(Document d) { list.Remove(d); }

        public Document this[object NameOrIndex]
        {
            get
            {
                if (NameOrIndex is int i) return list[i - 1];
                if (NameOrIndex is short s) return list[s - 1];
                string n = Convert.ToString(NameOrIndex);
                foreach (Document d in list)
                    if (string.Equals(d.Name, n, StringComparison.OrdinalIgnoreCase) || string.Equals(d.FullName, n, StringComparison.OrdinalIgnoreCase)) return d;
                throw new ArgumentException("Document not found: " + n);
            }
        }

        // Add("") makes a blank drawing with one page; a file name makes a drawing from that template.
        public Document Add(string FileName)
        {
            if (!string.IsNullOrEmpty(FileName)) return AddEx(FileName);
            var d = new Document(app, VisDocumentTypes.visTypeDrawing) { Name = app.NextUntitled() };
            d.Pages.AddPage(false);
            d.Saved = true;
            return Created(d);
        }

        /// <summary>
        /// MeasurementSystem, Flags and LangID are ignored, whereas in Visio Flags can, for one,
        /// open the drawing hidden.
        /// </summary>
        public Document AddEx(string FileName, VisMeasurementSystem MeasurementSystem = VisMeasurementSystem.visMSDefault, int Flags = 0, int LangID = 0)
        {
            string path = Path.GetFullPath(Application.Native(FileName));
            Document d = Document.Load(app, path);
            d.Type = VisDocumentTypes.visTypeDrawing;
            d.Name = app.NextUntitled(); d.FullName = d.Name; d.Path = "";
            if (d.Pages.Count == 0) d.Pages.AddPage(false);
            OpenStencils(d, path);
            d.Saved = true;
            return Created(d);
        }

        Document Created(Document d)
        {
            list.Add(d);
            if (d.Type != VisDocumentTypes.visTypeStencil) app.OpenWindow(d);
            app.Fire((int)VisEventCodes.visEvtCodeDocCreate, d, null);
            return d;
        }

        // Stencil names are taken from the document's own folder; the document then keeps full
        // paths, so a drawing saved elsewhere still finds them. A stencil already open (same file
        // name) is reused; a missing stencil file is skipped.
        void OpenStencils(Document d, string docPath)
        {
            for (int i = 0; i < d.stencils.Count; i++)
            {
                string p = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(docPath), Application.Native(d.stencils[i]));
                d.stencils[i] = p;
                OpenStencil(p);
            }
        }

        void OpenStencil(string path)
        {
            foreach (Document o in list)
                if (string.Equals(o.FullName, path, StringComparison.OrdinalIgnoreCase) || string.Equals(o.Name, System.IO.Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)) return;
            if (!File.Exists(path)) return;
            Document s = Document.Load(app, path);
            s.Type = VisDocumentTypes.visTypeStencil;
            Opened(s);
        }

        public Document Open(string FileName)
        {
            string path = Path.GetFullPath(Application.Native(FileName));
            foreach (Document o in list) if (string.Equals(o.FullName, path, StringComparison.OrdinalIgnoreCase)) return o;
            Document d = Document.Load(app, path);
            OpenStencils(d, path);
            return Opened(d);
        }

        Document Opened(Document d)
        {
            d.Saved = true;
            list.Add(d);
            if (d.Type != VisDocumentTypes.visTypeStencil) app.OpenWindow(d);
            app.Fire((int)VisEventCodes.visEvtCodeDocOpen, d, null);
            return d;
        }

        public IEnumerator GetEnumerator() => Snapshot().GetEnumerator();
    }

    public class EventList : IEnumerable
    {
        readonly Application app; readonly List<Event> list = new List<Event>(); int nextId;
        internal EventList(Application a) { app = a; }
        public int Count => list.Count;
        public Event this[int index] => list[index];
        internal List<Event> Snapshot() => new List<Event>(list);

        public Event AddAdvise(short EventCode, object SinkIUnkOrIDisp, string IIDSink, string TargetArgs)
        {
            var e = new Event { EventCode = EventCode, Target = SinkIUnkOrIDisp, TargetArgs = TargetArgs, ID = ++nextId, list = this };
            list.Add(e);
            return e;
        }
        internal void Remove(Event e) { list.Remove(e); }
        public IEnumerator GetEnumerator() => Snapshot().GetEnumerator();
    }

    public class Event
    {
        internal EventList list;
        public int ID { get; internal set; }
        public short EventCode { get; internal set; }
        public object Target { get; internal set; }
        public string TargetArgs { get; set; }
        public bool Enabled { get; set; } = true;
        public void Delete() { list.Remove(this); }
    }

    public class Window
    {
        readonly Application app; Page page;
        internal Window(Application a, Document d) { app = a; Document = d; }
        public Application Application => app;
        public Document Document { get; }
        public int ID { get; internal set; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public int ShowGrid { get; set; } = 1;

        public object Page
        {
            get { return page; }
            set
            {
                var p = value as Page;
                // Only a Page of this window's document is accepted, whereas Visio also accepts a
                // page name here.
                if (value != null && (p == null || p.Document != Document)) throw new ArgumentException("The page does not belong to this window's document.");
                page = p;
            }
        }
        public Page PageAsObj => page;

        // The anchored windows of this window: here the External Data window (ID 2044).
        public Windows Windows => new Windows(new List<Window> { app.externalData });
        public void Activate() { if (Document != null) app.ActiveWindow = this; }
    }

    public class Windows : IEnumerable
    {
        readonly List<Window> list;
        internal Windows(List<Window> l) { list = l; }
        public int Count => list.Count;
        public Window this[int index] => list[index - 1];
        public Window get_ItemFromID(int nID)
        {
            foreach (Window w in list) if (w.ID == nID) return w;
            throw new ArgumentException("No window with ID " + nID);
        }
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }
}
