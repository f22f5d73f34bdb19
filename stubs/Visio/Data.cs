// Stand-in for the Visio primary interop assembly: DataRecordsets, DataRecordset, DataColumns,
// DataColumn. Recordsets are read from ADO's XML rowset persistence format (s:Schema with
// s:AttributeType per column, rs:data with z:row per record); row IDs are 1..n in row order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Microsoft.Office.Interop.Visio
{
    public class DataRecordsets : IEnumerable
    {
        readonly Document doc; readonly List<DataRecordset> list = new List<DataRecordset>();
        internal DataRecordsets(Document d) { doc = d; }
        public int Count => list.Count;
        public Document Document => doc;

        public DataRecordset this[object NameOrIndex]
        {
            get
            {
                if (NameOrIndex is int i) return list[i - 1];
                if (NameOrIndex is short s) return list[s - 1];
                return list.Find(r => r.Name == Convert.ToString(NameOrIndex)) ?? throw new ArgumentException("No data recordset " + NameOrIndex);
            }
        }
        public DataRecordset get_ItemFromID(int ID) => list.Find(r => r.ID == ID) ?? throw new ArgumentException("No data recordset with ID " + ID);

        /// <summary>
        /// AddOptions is ignored in this stub, so every option flag behaves as zero, whereas Visio
        /// applies the flags passed to AddFromXML.
        /// </summary>
        public DataRecordset AddFromXML(string XMLString, int AddOptions, string Name = "")
        {
            var r = new DataRecordset(doc, doc.nextRecordsetId++);
            r.Name = string.IsNullOrEmpty(Name) ? "Recordset" + r.ID : Name;
            r.Parse(XMLString, true);
            list.Add(r);
            doc.Touch();
            doc.Application.RaiseDataChanged(r);
            return r;
        }

        internal void Load(int id, string name, string cmd, string xml)
        {
            var r = new DataRecordset(doc, id) { Name = name, CommandString = cmd };
            r.Parse(xml, true);
            list.Add(r);
            doc.nextRecordsetId = Math.Max(doc.nextRecordsetId, id + 1);
        }

        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
    }

    public class DataRecordset
    {
        internal readonly List<DataColumn> columns = new List<DataColumn>();
        readonly List<object[]> rows = new List<object[]>();
        internal string xml = "";

        internal DataRecordset(Document d, int id) { Document = d; ID = id; DataColumns = new DataColumns(this); }
        public Document Document { get; }
        public int ID { get; }
        public string Name { get; set; }
        public string CommandString { get; set; } = "";
        public DataColumns DataColumns { get; }

        const string NsS = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882", NsDt = "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882",
            NsRs = "urn:schemas-microsoft-com:rowset", NsZ = "#RowsetSchema";

        internal void Parse(string text, bool schema)
        {
            var x = new XmlDocument(); x.XmlResolver = null;
            x.LoadXml(text);
            var ns = new XmlNamespaceManager(x.NameTable);
            ns.AddNamespace("s", NsS); ns.AddNamespace("dt", NsDt); ns.AddNamespace("rs", NsRs); ns.AddNamespace("z", NsZ);
            var cols = new List<DataColumn>();
            foreach (XmlElement a in x.SelectNodes("//s:ElementType[@name='row']/s:AttributeType", ns))
            {
                string attr = a.GetAttribute("name"), real = a.GetAttribute("name", NsRs);
                var dt = (XmlElement)a.SelectSingleNode("s:datatype", ns);
                string type = dt != null ? dt.GetAttribute("type", NsDt) : a.GetAttribute("type", NsDt);
                cols.Add(new DataColumn(this, attr, real.Length > 0 ? real : attr, type.Length > 0 ? type : "string"));
            }
            if (cols.Count == 0) throw new ArgumentException("The XML holds no rowset schema.");
            var newRows = new List<object[]>();
            foreach (XmlElement z in x.SelectNodes("//rs:data//z:row", ns))
            {
                var row = new object[cols.Count];
                for (int i = 0; i < cols.Count; i++) if (z.HasAttribute(cols[i].attr)) row[i] = z.GetAttribute(cols[i].attr);
                newRows.Add(row);
            }
            columns.Clear(); columns.AddRange(cols);
            rows.Clear(); rows.AddRange(newRows);
            xml = text;
        }

        // Replaces the rows (and columns) with the new data; linked shapes take the new values.
        public void RefreshUsingXML(string NewDataAsXML)
        {
            Parse(NewDataAsXML, true);
            foreach (Page p in Document.Pages)
                foreach (Shape s in p.Shapes) s.UpdateLinked(this);
            Document.Touch();
            Document.Application.RaiseDataChanged(this);
        }

        internal int RowIndex(int rowID, bool mustExist = true)
        {
            if (rowID >= 1 && rowID <= rows.Count) return rowID - 1;
            if (mustExist) throw new ArgumentException("No data row " + rowID + " in recordset " + Name);
            return -1;
        }

        // Row IDs (1..n); the criteria string is not evaluated, so every row is returned.
        public Array GetDataRowIDs(string CriteriaString)
        {
            var ids = new int[rows.Count];
            for (int i = 0; i < ids.Length; i++) ids[i] = i + 1;
            return ids;
        }

        // Row 0 gives the column names; row n gives that row's values as text (null = no value).
        public Array GetRowData(int DataRowID)
        {
            if (DataRowID == 0) return columns.ConvertAll(c => (object)c.Name).ToArray();
            return (object[])rows[RowIndex(DataRowID)].Clone();
        }
    }

    public class DataColumns : IEnumerable
    {
        readonly DataRecordset r;
        internal DataColumns(DataRecordset rs) { r = rs; }
        public int Count => r.columns.Count;
        public DataColumn this[object NameOrIndex]
        {
            get
            {
                // Only an int is taken as an index here. A short index falls through to the name
                // lookup and is matched against column names. Visio's DataColumns accepts it as an
                // index, as DataRecordsets and Pages in this stub do.
                if (NameOrIndex is int i) return r.columns[i - 1];
                return r.columns.Find(c => c.Name == Convert.ToString(NameOrIndex)) ?? throw new ArgumentException("No column " + NameOrIndex);
            }
        }
        public IEnumerator GetEnumerator() => r.columns.ToArray().GetEnumerator();
    }

    public class DataColumn
    {
        internal readonly string attr;
        internal DataColumn(DataRecordset r, string attribute, string name, string type)
        {
            DataRecordset = r; attr = attribute; Name = name; DisplayName = name; TypeName = type;
            var sb = new StringBuilder();
            foreach (char ch in name) sb.Append(char.IsLetterOrDigit(ch) || ch == '_' ? ch : '_');
            RowName = sb.ToString();
        }
        public DataRecordset DataRecordset { get; }
        public string Name { get; }
        public string DisplayName { get; set; }
        public string TypeName { get; }   // the rowset's dt:type (string, int, float, dateTime, boolean, ...)
        public string RowName { get; }    // the shape-data row linked shapes get: Prop.<RowName>

        static readonly HashSet<string> Numeric = new HashSet<string> { "i1", "i2", "i4", "int", "i8", "ui1", "ui2", "ui4", "ui8", "r4", "r8", "float", "number" };

        internal string ToFormula(string value)
        {
            if (value == null) return "";
            double d;
            if (Numeric.Contains(TypeName) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return value;
            if (TypeName == "boolean") return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) ? "TRUE" : "FALSE";
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
