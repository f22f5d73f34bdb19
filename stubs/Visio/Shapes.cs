// Stand-in for the Visio primary interop assembly: Page, Shapes, Shape and Cell. Cells keep
// their formula text; ResultIU evaluates numbers with units, simple arithmetic and references
// to the shape's own cells. Glued connector ends follow the shape point they are glued to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Office.Interop.Visio
{
    /// <summary>
    /// Each cell of a shape is kept as formula text, and its value is computed only when ResultIU
    /// is read. Evaluation follows references through other cells and glue targets, and past a
    /// depth of 20 a value counts as 0. Drop copies the master's cells into the new shape. A 1-D
    /// master gets begin and end points one inch apart, and pin formulas derived from them, so
    /// moving an end moves the pin.
    /// </summary>
    public class Page
    {
        internal Page(Document d, int id)
        {
            Document = d; ID = id; Shapes = new Shapes(this);
            PageSheet = new Shape(this, d) { Name = "ThePage" };
            PageSheet.Cell("PageWidth", true).FormulaU = "8.5 in";
            PageSheet.Cell("PageHeight", true).FormulaU = "11 in";
        }
        public Document Document { get; }
        public Application Application => Document.Application;
        public int ID { get; }
        public string Name { get; set; }
        public int Index => Document.Pages.IndexOf(this);
        public Shapes Shapes { get; }
        public Shape PageSheet { get; }
        bool autoSize;
        public bool AutoSize { get => autoSize; set { autoSize = value; Document.Touch(); } }
        public object ThemeColors { get; set; }
        public object ThemeEffects { get; set; }

        // Drops a master (or the connector tool, or a copy of a shape) with its pin at x, y.
        public Shape Drop(object ObjectToDrop, double xPos, double yPos)
        {
            Master m = ObjectToDrop as Master;
            Shape src = ObjectToDrop as Shape;
            if (m == null && src == null) throw new ArgumentException("Drop needs a Master or a Shape.");
            if (src != null) m = src.Master;
            if (m != null) m = Document.Masters.Local(m);
            Shape s = Shapes.Create(m, 0);
            foreach (Cell c in (src ?? m?.sheet)?.CellList ?? new List<Cell>()) s.Cell(c.Name, true).FormulaU = c.FormulaU;
            if (m != null && m.OneD)
            {
                s.Set("BeginX", xPos); s.Set("BeginY", yPos); s.Set("EndX", xPos + 1); s.Set("EndY", yPos);
                s.Cell("PinX", true).FormulaU = "(BeginX+EndX)/2"; s.Cell("PinY", true).FormulaU = "(BeginY+EndY)/2";
            }
            else { s.Set("PinX", xPos); s.Set("PinY", yPos); }
            Document.Touch();
            return s;
        }

        public Shape DropLinked(object ObjectToDrop, double x, double y, int DataRecordsetID, int DataRowID, bool ApplyDataGraphicAfterLink)
        {
            Shape s = Drop(ObjectToDrop, x, y);
            s.LinkToData(DataRecordsetID, DataRowID, ApplyDataGraphicAfterLink);
            return s;
        }
    }

    public class Shapes : IEnumerable
    {
        readonly Page page; internal readonly List<Shape> list = new List<Shape>(); int nextId = 1;
        internal Shapes(Page p) { page = p; }
        public int Count => list.Count;

        public Shape this[object NameOrIndex]
        {
            get
            {
                if (NameOrIndex is int i) return list[i - 1];
                if (NameOrIndex is short s) return list[s - 1];
                return list.Find(x => string.Equals(x.Name, Convert.ToString(NameOrIndex), StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException("Shape not found: " + NameOrIndex);
            }
        }
        public Shape get_ItemFromID(int nID) => list.Find(x => x.ID == nID) ?? throw new ArgumentException("No shape with ID " + nID);

        internal Shape Create(Master m, int id)
        {
            if (id <= 0) id = nextId;
            nextId = Math.Max(nextId, id + 1);
            var s = new Shape(page, page.Document) { ID = id, Master = m };
            string baseName = m != null ? m.Name : "Sheet";
            s.Name = list.Exists(x => x.Name == baseName) || m == null ? baseName + "." + id : baseName;
            foreach (var kv in new[] { "Width=1 in", "Height=1 in", "LocPinX=Width*0.5", "LocPinY=Height*0.5", "Angle=0 deg" })
            { int eq = kv.IndexOf('='); s.Cell(kv.Substring(0, eq), true).FormulaU = kv.Substring(eq + 1); }
            list.Add(s);
            return s;
        }

        internal void ToFront(Shape s) { list.Remove(s); list.Add(s); }
        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
    }

    public class Shape
    {
        readonly Dictionary<string, Cell> cells = new Dictionary<string, Cell>(StringComparer.OrdinalIgnoreCase);
        readonly List<Cell> order = new List<Cell>();
        readonly HashSet<short> sections = new HashSet<short>();
        internal readonly Dictionary<int, int> links = new Dictionary<int, int>();   // recordset ID -> row ID
        int connectionRows;

        internal Shape(Page p, Document d) { ContainingPage = p; Document = d; }
        public Page ContainingPage { get; }
        public Document Document { get; }
        public Application Application => Document?.Application;
        public int ID { get; internal set; }
        public string Name { get; set; }
        public string Text { get; set; } = "";
        public Master Master { get; internal set; }
        public Master DataGraphic { get; set; }
        public bool OneD => Master != null && Master.OneD;
        public IList<Cell> CellList => order.AsReadOnly();   // host-facing: every cell, in creation order

        static readonly HashSet<string> BuiltIn = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "PinX", "PinY", "Width", "Height", "LocPinX", "LocPinY", "Angle", "BeginX", "BeginY", "EndX", "EndY", "ShapeRouteStyle", "ConLineRouteExt", "PageWidth", "PageHeight" };

        // "Prop.X" and "User.X" mean the Value cell of that row.
        internal static string Norm(string name)
        {
            name = (name ?? "").Trim();
            if ((name.StartsWith("Prop.", StringComparison.OrdinalIgnoreCase) || name.StartsWith("User.", StringComparison.OrdinalIgnoreCase)) && name.Split('.').Length == 2)
                name += ".Value";
            return name;
        }

        internal Cell Cell(string name, bool create)
        {
            name = Norm(name);
            Cell c;
            if (cells.TryGetValue(name, out c)) return c;
            if (!create && !BuiltIn.Contains(name)) return null;
            c = new Cell(this, name);
            cells[name] = c; order.Add(c);
            if (name.StartsWith("Connections.", StringComparison.OrdinalIgnoreCase)) sections.Add((short)VisSectionIndices.visSectionConnectionPts);
            return c;
        }

        internal void Set(string name, double v) { Cell(name, true).FormulaU = v.ToString("R", CultureInfo.InvariantCulture); }

        /// <summary>
        /// A missing cell throws ArgumentException here, whereas the interop assembly raises a
        /// COMException, so a catch that names only COMException does not catch it under this stub.
        /// Built-in names such as PinX never fail; they are created empty on first use.
        /// </summary>
        public Cell get_Cells(string localeSpecificCellName) => Cell(localeSpecificCellName, false) ?? throw new ArgumentException("Unexpected end of file. No cell " + localeSpecificCellName);
        /// <summary>
        /// The fExistsLocally flag is ignored, unlike Visio, where a nonzero flag counts only local
        /// cells. A built-in cell not yet touched reports 0 here, although a Visio shape always has
        /// cells such as PinX.
        /// </summary>
        public short get_CellExistsU(string localeIndependentCellName, short fExistsLocally) => (short)(cells.ContainsKey(Norm(localeIndependentCellName)) ? -1 : 0);

        public Cell get_CellsSRC(short Section, short Row, short Column)
        {
            string n = null;
            if (Section == (short)VisSectionIndices.visSectionObject)
            {
                if (Row == (short)VisRowIndices.visRowXFormOut && Column >= 0 && Column <= 6)
                    n = new[] { "PinX", "PinY", "Width", "Height", "LocPinX", "LocPinY", "Angle" }[Column];
                else if (Row == (short)VisRowIndices.visRowXForm1D && Column >= 0 && Column <= 3)
                    n = new[] { "BeginX", "BeginY", "EndX", "EndY" }[Column];
                else if (Row == (short)VisRowIndices.visRowPage && Column >= 0 && Column <= 1)
                    n = Column == 0 ? "PageWidth" : "PageHeight";
                else if (Row == (short)VisRowIndices.visRowShapeLayout && Column == (short)VisCellIndices.visSLORouteStyle) n = "ShapeRouteStyle";
                else if (Row == (short)VisRowIndices.visRowShapeLayout && Column == (short)VisCellIndices.visSLOLineRouteExt) n = "ConLineRouteExt";
            }
            else if (Section == (short)VisSectionIndices.visSectionConnectionPts && Row >= 0 && Row < connectionRows && Column >= 0 && Column <= 1)
                n = (Column == 0 ? "Connections.X" : "Connections.Y") + (Row + 1);
            if (n == null) throw new ArgumentException(string.Format("No cell at section {0}, row {1}, cell {2}", Section, Row, Column));
            return Cell(n, true);
        }

        /// <summary>
        /// fExistsLocally is ignored here too. A section counts as existing only once AddSection,
        /// AddRow or a Connections cell has added it.
        /// </summary>
        public short get_SectionExists(short Section, short fExistsLocally) => (short)(sections.Contains(Section) ? -1 : 0);
        public short AddSection(short Section) { sections.Add(Section); return Section; }

        /// <summary>
        /// Unlike Visio, which inserts the row at the given position, this stub accepts only the
        /// connection-point section, ignores Row and RowTag, and always appends, returning the new
        /// zero-based row. A shape's first AddRow returns 0 and creates Connections.X1 and
        /// Connections.Y1.
        /// </summary>
        public short AddRow(short Section, short Row, short RowTag)
        {
            if (Section != (short)VisSectionIndices.visSectionConnectionPts) throw new NotSupportedException("Only connection point rows can be added here.");
            sections.Add(Section);
            int r = connectionRows++;
            Cell("Connections.X" + (r + 1), true).FormulaU = "0";
            Cell("Connections.Y" + (r + 1), true).FormulaU = "0";
            Document?.Touch();
            return (short)r;
        }

        // Links the shape to a data row: each column becomes a shape-data cell Prop.<column>.
        public void LinkToData(int DataRecordsetID, int DataRowID, bool ApplyDataGraphic = true)
        {
            DataRecordset r = Document.DataRecordsets.get_ItemFromID(DataRecordsetID);
            r.RowIndex(DataRowID);
            links[DataRecordsetID] = DataRowID;
            UpdateLinked(r);
            if (ApplyDataGraphic) DataGraphic = Document.Masters.Find("Data Graphic") ?? Document.NewDataGraphic();
            Document.Touch();
        }

        internal void UpdateLinked(DataRecordset r)
        {
            int row;
            if (!links.TryGetValue(r.ID, out row) || r.RowIndex(row, false) < 0) return;
            object[] vals = (object[])r.GetRowData(row);
            for (int i = 0; i < r.columns.Count; i++)
                Cell("Prop." + r.columns[i].RowName + ".Value", true).FormulaU = r.columns[i].ToFormula(vals[i] as string);
        }

        public int GetLinkedDataRow(int DataRecordsetID)
        {
            int row;
            if (!links.TryGetValue(DataRecordsetID, out row)) throw new ArgumentException("The shape is not linked to recordset " + DataRecordsetID);
            return row;
        }
        public void GetLinkedDataRecordsetIDs(out Array DataRecordsetIDs) { DataRecordsetIDs = new List<int>(links.Keys).ToArray(); }

        public void BringToFront() { ContainingPage?.Shapes.ToFront(this); }
    }

    public class Cell
    {
        internal Cell(Shape s, string name) { Shape = s; Name = name; }
        public Shape Shape { get; }
        public string Name { get; }
        string formula = "";
        /// <summary>
        /// Any text is stored without parsing, whereas Visio rejects a formula it cannot parse with
        /// an error. Here such a formula only evaluates to 0 when its result is read.
        /// </summary>
        public string FormulaU { get => formula; set { formula = value ?? ""; Shape.Document?.Touch(); } }
        public string FormulaForceU { get => FormulaU; set => FormulaU = value; }

        // Host-facing: the cell (PinX/PinY or a connection point) this connector end is glued to.
        public Cell GlueTarget { get; internal set; }

        public void GlueTo(Cell CellObject)
        {
            if (CellObject == null || CellObject.Shape == Shape) throw new ArgumentException("Cannot glue a shape to itself.");
            if (Name != "BeginX" && Name != "EndX" && Name != "BeginY" && Name != "EndY") throw new ArgumentException("Only a connector's begin or end point can be glued.");
            string t = CellObject.Name;
            string partnerT = t == "PinX" ? "PinY" : t == "PinY" ? "PinX" : t.StartsWith("Connections.X") ? "Connections.Y" + t.Substring(13) : t.StartsWith("Connections.Y") ? "Connections.X" + t.Substring(13) : t;
            string partner = Name.EndsWith("X") ? Name.Substring(0, Name.Length - 1) + "Y" : Name.Substring(0, Name.Length - 1) + "X";
            GlueTarget = CellObject;
            Shape.Cell(partner, true).GlueTarget = CellObject.Shape.Cell(partnerT, true);
            Shape.Document?.Touch();
        }

        public double ResultIU
        {
            get { return Result(0); }
            set { FormulaU = value.ToString("R", CultureInfo.InvariantCulture); }
        }

        // Text of a string formula ("a ""b""" -> a "b"), otherwise the formula itself.
        public string get_ResultStr(object UnitsNameOrCode)
        {
            string f = formula.Trim();
            if (f.Length >= 2 && f[0] == '"' && f[f.Length - 1] == '"') return f.Substring(1, f.Length - 2).Replace("\"\"", "\"");
            return f;
        }

        internal double Result(int depth)
        {
            if (depth > 20) return 0;
            if (GlueTarget != null)
            {
                double[] p = GluePoint(GlueTarget, depth);
                return Name.EndsWith("X") ? p[0] : p[1];
            }
            return new Eval(formula, Shape, depth).Run();
        }

        // Page coordinates of the point a glued end sits on.
        static double[] GluePoint(Cell t, int depth)
        {
            Shape s = t.Shape;
            Func<string, double> v = n => s.Cell(n, true).Result(depth + 1);
            if (t.Name == "PinX" || t.Name == "PinY") return new[] { v("PinX"), v("PinY") };
            if (t.Name.StartsWith("Connections."))
            {
                string k = t.Name.Substring(13);
                double dx = v("Connections.X" + k) - v("LocPinX"), dy = v("Connections.Y" + k) - v("LocPinY"), a = v("Angle");
                return new[] { v("PinX") + dx * Math.Cos(a) - dy * Math.Sin(a), v("PinY") + dx * Math.Sin(a) + dy * Math.Cos(a) };
            }
            double r = t.Result(depth + 1);
            return new[] { r, r };
        }
    }

    // Tiny formula evaluator: numbers with units (in, mm, cm, ft, pt, deg, rad), + - * / and
    // parentheses, TRUE/FALSE, and references to cells of the same shape (or Shape!Cell on
    // the page). Unknown functions evaluate to 0. Results are in inches and radians.
    class Eval
    {
        readonly string s; readonly Shape shape; readonly int depth; int i;
        public Eval(string text, Shape sh, int d) { s = (text ?? "").Trim(); shape = sh; depth = d; }

        public double Run()
        {
            if (s.Length == 0) return 0;
            if (s[0] == '"') { double d; return double.TryParse(s.Trim('"'), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0; }
            try { double r = Expr(); return i >= s.Length ? r : 0; } catch (FormatException) { return 0; }
        }

        void Ws() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
        bool Take(char c) { Ws(); if (i < s.Length && s[i] == c) { i++; return true; } return false; }

        double Expr()
        {
            double v = Term();
            while (true) { if (Take('+')) v += Term(); else if (Take('-')) v -= Term(); else return v; }
        }

        double Term()
        {
            double v = Factor();
            while (true) { if (Take('*')) v *= Factor(); else if (Take('/')) { double d = Factor(); v = d == 0 ? 0 : v / d; } else return v; }
        }

        double Factor()
        {
            Ws();
            if (Take('-')) return -Factor();
            if (Take('+')) return Factor();
            if (Take('(')) { double v = Expr(); if (!Take(')')) throw new FormatException(); return v; }
            if (i >= s.Length) throw new FormatException();
            int st = i;
            if (char.IsDigit(s[i]) || s[i] == '.')
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                { i += 2; while (i < s.Length && char.IsDigit(s[i])) i++; }
                double v = double.Parse(s.Substring(st, i - st), NumberStyles.Float, CultureInfo.InvariantCulture);
                return v * Unit();
            }
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.' || s[i] == '_' || s[i] == '!')) i++;
            string id = s.Substring(st, i - st);
            if (id.Length == 0) throw new FormatException();
            if (Take('('))
            {
                int level = 1;
                while (i < s.Length && level > 0) { if (s[i] == '(') level++; else if (s[i] == ')') level--; i++; }
                return 0;
            }
            if (id.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return 1;
            if (id.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return 0;
            Shape target = shape; string cell = id;
            int bang = id.IndexOf('!');
            if (bang > 0)
            {
                cell = id.Substring(bang + 1);
                string sn = id.Substring(0, bang);
                target = shape.ContainingPage == null ? null : shape.ContainingPage.Shapes.list.Find(x => x.Name == sn);
            }
            Cell c = target?.Cell(cell, false);
            return c == null ? 0 : c.Result(depth + 1);
        }

        double Unit()
        {
            Ws();
            string[] units = { "in.", "in", "mm", "cm", "ft", "pt", "deg", "rad", "\"" };
            double[] factor = { 1, 1, 1 / 25.4, 1 / 2.54, 12, 1 / 72.0, Math.PI / 180, 1, 1 };
            for (int k = 0; k < units.Length; k++)
                if (string.Compare(s, i, units[k], 0, units[k].Length, StringComparison.OrdinalIgnoreCase) == 0
                    && (i + units[k].Length >= s.Length || !char.IsLetter(s[i + units[k].Length])))
                { i += units[k].Length; return factor[k]; }
            return 1;
        }
    }
}
