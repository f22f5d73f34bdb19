// Stand-in for the Visio primary interop assembly: Document, Pages, Masters, Master,
// GraphicItems. Drawings (.vsd), templates (.vst) and stencils (.vss) are kept in a plain XML
// file format of this stand-in's own:
//
//   <VisioDocument Type="drawing|template|stencil" NextRecordsetID="n">
//     <Stencil File="StencilSCOMSCCM.vss"/>        stencil files opened from the document's folder
//     <DocumentSheet><Cell N="User.IsSCOMConnector" F="TRUE"/></DocumentSheet>
//     <SolutionXML Name="...">element XML as text</SolutionXML>
//     <Master Name="Server" NameU="Server" OneD="0" DataGraphic="0"><Cell N="Width" F="0.75 in"/>...</Master>
//     <DataRecordset ID="1" Name="..." CommandString="...">ADO XML rowset as text</DataRecordset>
//     <Page Name="Page-1">
//       <PageSheet><Cell N="PageWidth" F="11 in"/>...</PageSheet>
//       <Shape ID="1" Name="Server" Master="Server" DataGraphic="..." Text="...">
//         <Cell N="PinX" F="0.9"/>
//         <Cell N="BeginX" F="0" GlueShape="3" GlueCell="Connections.X1"/>   glued connector end
//         <Link Recordset="1" Row="2"/>                                       link to a data row
//       </Shape>
//     </Page>
//   </VisioDocument>
//
// Cells are stored by name with their formula text (F). Stencils hold only Master elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Microsoft.Office.Interop.Visio
{
    /// <summary>
    /// Keeps a document's stencil list, document sheet, solution XML, masters, recordsets and pages
    /// in memory, writes the whole tree on each Save or SaveAs, and Load rebuilds it in file order.
    /// Masters and recordsets are read before pages, so each shape element can find its master,
    /// data graphic and recordset. Glued cells are resolved in a second pass over each page, after
    /// all of that page's shapes exist, because a connector may be written before the shape it is
    /// glued to. Glue targets are looked up by shape ID on the same page only.
    /// </summary>
    public class NamedValues<T>
    {
        readonly Func<string, T> get; readonly Action<string, T> set;
        internal NamedValues(Func<string, T> g, Action<string, T> s) { get = g; set = s; }
        public T this[string name] { get { return get(name); } set { set(name, value); } }
    }

    public class Document
    {
        internal readonly List<string> stencils = new List<string>();
        readonly List<KeyValuePair<string, string>> solution = new List<KeyValuePair<string, string>>();
        internal int nextRecordsetId = 1, nextPageId = 1;

        internal Document(Application app, VisDocumentTypes type)
        {
            Application = app; Type = type;
            DocumentSheet = new Shape(null, this) { Name = "ThePage" };
            Pages = new Pages(this); Masters = new Masters(this); DataRecordsets = new DataRecordsets(this);
            Path = "";
        }

        public Application Application { get; }
        public string Name { get; internal set; }
        string full;
        public string FullName { get => full ?? Name; internal set => full = value; }
        public string Path { get; internal set; }
        public VisDocumentTypes Type { get; internal set; }
        public bool Saved { get; set; } = true;
        public bool PrintLandscape { get; set; }
        public Shape DocumentSheet { get; }
        public Pages Pages { get; }
        public Masters Masters { get; }
        public DataRecordsets DataRecordsets { get; }
        internal void Touch() { Saved = false; }

        internal Master NewDataGraphic()
        {
            Master m = Masters.Add("Data Graphic", "Data Graphic");
            m.IsDataGraphic = true;
            m.GraphicItems.AddItem();
            return m;
        }

        // ---- solution XML -------------------------------------------------------
        int Find(string name) => solution.FindIndex(p => p.Key == name);
        public bool get_SolutionXMLElementExists(string bstrName) => Find(bstrName) >= 0;
        public string get_SolutionXMLElement(string bstrName)
        {
            int i = Find(bstrName);
            if (i < 0) throw new ArgumentException("No solution XML element named " + bstrName);
            return solution[i].Value;
        }
        public void set_SolutionXMLElement(string bstrName, string bstrXML)
        {
            new XmlDocument().LoadXml(bstrXML);  // must be well-formed
            int i = Find(bstrName);
            var p = new KeyValuePair<string, string>(bstrName, bstrXML);
            if (i >= 0) solution[i] = p; else solution.Add(p);
            Touch();
        }
        public int SolutionXMLElementCount => solution.Count;
        public NamedValues<bool> SolutionXMLElementExists => new NamedValues<bool>(get_SolutionXMLElementExists, (n, v) => { throw new NotSupportedException(); });
        public NamedValues<string> SolutionXMLElement => new NamedValues<string>(get_SolutionXMLElement, set_SolutionXMLElement);

        // ---- save, close ----------------------------------------------------------
        public void Save()
        {
            if (string.IsNullOrEmpty(Path)) throw new InvalidOperationException("The document has not been saved yet; use SaveAs.");
            SaveAs(FullName);
        }

        public short SaveAs(string FileName)
        {
            string path = System.IO.Path.GetFullPath(Application.Native(FileName));
            Write(path);
            full = path; Name = System.IO.Path.GetFileName(path); Path = System.IO.Path.GetDirectoryName(path) + System.IO.Path.DirectorySeparatorChar;
            Saved = true;
            Application.RaiseDocumentSaved(this);
            return 0;
        }

        public void Close()
        {
            Application.Fire((int)VisEventCodes.visEvtDel + (int)VisEventCodes.visEvtDoc, this, null);
            Application.Documents.Remove(this);
            Application.CloseWindows(this);
        }

        // ---- file format ------------------------------------------------------------
        static string TypeName(VisDocumentTypes t) => t == VisDocumentTypes.visTypeStencil ? "stencil" : t == VisDocumentTypes.visTypeTemplate ? "template" : "drawing";

        internal static void WriteCells(XmlElement parent, Shape s)
        {
            foreach (Cell c in s.CellList)
                El(parent, "Cell", "N", c.Name, "F", c.FormulaU, "GlueShape", c.GlueTarget == null ? null : S(c.GlueTarget.Shape.ID), "GlueCell", c.GlueTarget?.Name);
        }

        internal static void ReadCells(XmlElement parent, Shape s)
        {
            foreach (XmlElement c in parent.SelectNodes("Cell")) s.Cell(c.GetAttribute("N"), true).FormulaU = c.GetAttribute("F");
        }

        static XmlElement El(XmlNode parent, string name, params string[] attrs)
        {
            XmlDocument x = parent as XmlDocument ?? parent.OwnerDocument;
            var e = (XmlElement)parent.AppendChild(x.CreateElement(name));
            for (int i = 0; i + 1 < attrs.Length; i += 2) if (attrs[i + 1] != null) e.SetAttribute(attrs[i], attrs[i + 1]);
            return e;
        }
        static string S(int n) => n.ToString(CultureInfo.InvariantCulture);
        static int I(XmlElement e, string a) => int.Parse(e.GetAttribute(a), CultureInfo.InvariantCulture);

        void Write(string path)
        {
            var x = new XmlDocument();
            var root = El(x, "VisioDocument", "Type", TypeName(Type), "NextRecordsetID", S(nextRecordsetId));
            foreach (string st in stencils) El(root, "Stencil", "File", st);
            WriteCells(El(root, "DocumentSheet"), DocumentSheet);
            foreach (var p in solution) El(root, "SolutionXML", "Name", p.Key).InnerText = p.Value;
            foreach (Master m in Masters)
                WriteCells(El(root, "Master", "Name", m.Name, "NameU", m.NameU, "OneD", m.OneD ? "1" : "0", "DataGraphic", m.IsDataGraphic ? "1" : "0"), m.sheet);
            foreach (DataRecordset r in DataRecordsets)
                El(root, "DataRecordset", "ID", S(r.ID), "Name", r.Name, "CommandString", r.CommandString ?? "").InnerText = r.xml;
            foreach (Page p in Pages)
            {
                var pe = El(root, "Page", "Name", p.Name);
                WriteCells(El(pe, "PageSheet"), p.PageSheet);
                foreach (Shape s in p.Shapes)
                {
                    var se = El(pe, "Shape", "ID", S(s.ID), "Name", s.Name, "Master", s.Master?.NameU, "DataGraphic", s.DataGraphic?.NameU, "Text", s.Text);
                    WriteCells(se, s);
                    foreach (var l in s.links) El(se, "Link", "Recordset", S(l.Key), "Row", S(l.Value));
                }
            }
            x.Save(path);
        }

        internal static Document Load(Application app, string path)
        {
            var x = new XmlDocument(); x.XmlResolver = null;
            x.Load(path);
            XmlElement root = x.DocumentElement;
            if (root == null || root.Name != "VisioDocument") throw new IOException("Not a document file: " + path);
            string t = root.GetAttribute("Type");
            var d = new Document(app, t == "stencil" ? VisDocumentTypes.visTypeStencil : t == "template" ? VisDocumentTypes.visTypeTemplate : VisDocumentTypes.visTypeDrawing);
            d.full = path; d.Name = System.IO.Path.GetFileName(path); d.Path = System.IO.Path.GetDirectoryName(path) + System.IO.Path.DirectorySeparatorChar;
            foreach (XmlElement e in root.SelectNodes("Stencil")) d.stencils.Add(e.GetAttribute("File"));
            foreach (XmlElement e in root.SelectNodes("DocumentSheet")) ReadCells(e, d.DocumentSheet);
            foreach (XmlElement e in root.SelectNodes("SolutionXML")) d.solution.Add(new KeyValuePair<string, string>(e.GetAttribute("Name"), e.InnerText));
            foreach (XmlElement e in root.SelectNodes("Master"))
            {
                var m = d.Masters.Add(e.GetAttribute("Name"), e.GetAttribute("NameU"));
                m.OneD = e.GetAttribute("OneD") == "1"; m.IsDataGraphic = e.GetAttribute("DataGraphic") == "1";
                ReadCells(e, m.sheet);
            }
            foreach (XmlElement e in root.SelectNodes("DataRecordset")) d.DataRecordsets.Load(I(e, "ID"), e.GetAttribute("Name"), e.GetAttribute("CommandString"), e.InnerText);
            if (root.HasAttribute("NextRecordsetID")) d.nextRecordsetId = Math.Max(I(root, "NextRecordsetID"), d.nextRecordsetId);
            foreach (XmlElement pe in root.SelectNodes("Page"))
            {
                Page p = d.Pages.AddPage(false);
                p.Name = pe.GetAttribute("Name");
                foreach (XmlElement e in pe.SelectNodes("PageSheet")) ReadCells(e, p.PageSheet);
                foreach (XmlElement se in pe.SelectNodes("Shape"))
                {
                    string mn = se.GetAttribute("Master"), dg = se.GetAttribute("DataGraphic");
                    Shape s = p.Shapes.Create(mn.Length > 0 ? d.Masters.Find(mn) : null, I(se, "ID"));
                    s.Name = se.GetAttribute("Name"); s.Text = se.GetAttribute("Text");
                    if (dg.Length > 0) s.DataGraphic = d.Masters.Find(dg);
                    ReadCells(se, s);
                    foreach (XmlElement le in se.SelectNodes("Link")) s.links[I(le, "Recordset")] = I(le, "Row");
                }
                foreach (XmlElement c in pe.SelectNodes("Shape/Cell[@GlueShape]"))
                    p.Shapes.get_ItemFromID(I((XmlElement)c.ParentNode, "ID")).Cell(c.GetAttribute("N"), true).GlueTarget
                        = p.Shapes.get_ItemFromID(I(c, "GlueShape")).Cell(c.GetAttribute("GlueCell"), true);
            }
            return d;
        }
    }

    public class Pages : IEnumerable
    {
        readonly Document doc; readonly List<Page> list = new List<Page>();
        internal Pages(Document d) { doc = d; }
        public int Count => list.Count;
        internal int IndexOf(Page p) => list.IndexOf(p) + 1;

        public Page this[object NameOrIndex]
        {
            get
            {
                if (NameOrIndex is int i) return list[i - 1];
                if (NameOrIndex is short s) return list[s - 1];
                foreach (Page p in list) if (string.Equals(p.Name, Convert.ToString(NameOrIndex), StringComparison.OrdinalIgnoreCase)) return p;
                throw new ArgumentException("Page not found: " + NameOrIndex);
            }
        }

        public Page Add() => AddPage(true);

        internal Page AddPage(bool raise)
        {
            var p = new Page(doc, doc.nextPageId++);
            p.Name = "Page-" + p.ID;
            list.Add(p);
            if (raise) { doc.Touch(); doc.Application.RaisePageAdded(p); }
            return p;
        }
        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
    }

    public class Masters : IEnumerable
    {
        readonly Document doc; readonly List<Master> list = new List<Master>();
        internal Masters(Document d) { doc = d; }
        public int Count => list.Count;
        internal Master Find(string nameU) => list.Find(m => string.Equals(m.NameU, nameU, StringComparison.OrdinalIgnoreCase) || string.Equals(m.Name, nameU, StringComparison.OrdinalIgnoreCase));

        public Master this[object NameOrIndex]
        {
            get
            {
                // Only an int index is taken as a position. A short index, which Pages and Shapes
                // here and Visio itself accept as a position, is turned into text and looked up as
                // a name, so it usually throws.
                if (NameOrIndex is int i) return list[i - 1];
                return Find(Convert.ToString(NameOrIndex)) ?? throw new ArgumentException("Master not found: " + NameOrIndex);
            }
        }
        /// <summary>
        /// This matches either the universal or the local name, as the indexer does, whereas
        /// Visio's ItemU matches universal names only.
        /// </summary>
        public Master get_ItemU(object NameUOrIndex) => this[NameUOrIndex];

        internal Master Add(string name, string nameU)
        {
            var m = new Master(doc, name) { NameU = string.IsNullOrEmpty(nameU) ? name : nameU, ID = list.Count + 1 };
            list.Add(m);
            return m;
        }

        // The document's own copy of a master from another document (added on first drop).
        internal Master Local(Master m)
        {
            if (m.Document == doc) return m;
            Master mine = Find(m.NameU);
            if (mine == null) { mine = Add(m.Name, m.NameU); m.CopyTo(mine); }
            return mine;
        }

        public void GetNamesU(out Array localeIndependentNameArray) { localeIndependentNameArray = list.ConvertAll(m => m.NameU).ToArray(); }
        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
    }

    public class Master
    {
        internal readonly Shape sheet;    // the master's cells, copied into each dropped shape
        Master original;                  // set on the editable copy Open() returns
        internal Master(Document d, string name) { Document = d; Name = name; NameU = name; sheet = new Shape(null, d); GraphicItems = new GraphicItems(); }

        public Document Document { get; }
        public string Name { get; set; }
        public string NameU { get; set; }
        public int ID { get; internal set; }
        public bool OneD { get; internal set; }
        internal bool IsDataGraphic { get; set; }
        public bool DataGraphicHidesText { get; set; }
        public bool DataGraphicHidden { get; set; }
        public bool DataGraphicShowBorder { get; set; }
        public VisGraphicPositionHorizontal DataGraphicHorizontalPosition { get; set; }
        public VisGraphicPositionVertical DataGraphicVerticalPosition { get; set; }
        public GraphicItems GraphicItems { get; private set; }
        public Shape MasterSheet => sheet;  // host-facing: the master's cells

        internal void CopyTo(Master m)
        {
            m.OneD = OneD; m.IsDataGraphic = IsDataGraphic;
            m.DataGraphicHidesText = DataGraphicHidesText; m.DataGraphicHidden = DataGraphicHidden; m.DataGraphicShowBorder = DataGraphicShowBorder;
            m.DataGraphicHorizontalPosition = DataGraphicHorizontalPosition; m.DataGraphicVerticalPosition = DataGraphicVerticalPosition;
            m.GraphicItems = GraphicItems.Copy();
            foreach (Cell c in sheet.CellList) m.sheet.Cell(c.Name, true).FormulaU = c.FormulaU;
        }

        public Master Open()
        {
            var copy = new Master(Document, Name) { NameU = NameU, ID = ID, original = this };
            CopyTo(copy);
            return copy;
        }

        public void Close()
        {
            if (original == null) throw new InvalidOperationException("Only a master returned by Open can be closed.");
            CopyTo(original);
            original.Document?.Touch();
            original = null;
        }
    }

    public class GraphicItems : IEnumerable
    {
        readonly List<GraphicItem> list = new List<GraphicItem>();
        public int Count => list.Count;
        public GraphicItem this[int index] => list[index - 1];
        internal GraphicItem AddItem() { var g = new GraphicItem(); list.Add(g); return g; }
        internal GraphicItems Copy()
        {
            var c = new GraphicItems();
            foreach (var g in list) { var n = c.AddItem(); foreach (var kv in g.expressions) n.expressions[kv.Key] = kv.Value; }
            return c;
        }
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class GraphicItem
    {
        internal readonly Dictionary<VisGraphicField, string> expressions = new Dictionary<VisGraphicField, string>();
        public void SetExpression(VisGraphicField Field, string Expression) { expressions[Field] = Expression; }
        public string GetExpression(VisGraphicField Field) { string s; return expressions.TryGetValue(Field, out s) ? s : ""; }
    }
}
