// Stand-in for the ADO interop library (ADODB): an in-memory, disconnected Recordset with
// Fields, and a text Stream. Recordset.Save(stream, adPersistXML) writes ADO's XML rowset
// persistence format (s:Schema / rs:data / z:row) into the Stream.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace ADODB
{
    public enum PersistFormatEnum { adPersistADTG = 0, adPersistXML = 1 }
    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenForwardOnly = 0, adOpenKeyset = 1, adOpenDynamic = 2, adOpenStatic = 3 }
    public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1, adLockPessimistic = 2, adLockOptimistic = 3, adLockBatchOptimistic = 4 }
    public enum ObjectStateEnum { adStateClosed = 0, adStateOpen = 1 }

    [Flags]
    public enum FieldAttributeEnum
    {
        adFldUnspecified = -1, adFldMayDefer = 2, adFldUpdatable = 4, adFldUnknownUpdatable = 8, adFldFixed = 16,
        adFldIsNullable = 32, adFldMayBeNull = 64, adFldLong = 128, adFldRowID = 256, adFldKeyColumn = 32768
    }

    public enum DataTypeEnum
    {
        adEmpty = 0, adSmallInt = 2, adInteger = 3, adSingle = 4, adDouble = 5, adCurrency = 6, adDate = 7,
        adBSTR = 8, adBoolean = 11, adVariant = 12, adDecimal = 14, adTinyInt = 16, adUnsignedTinyInt = 17,
        adUnsignedSmallInt = 18, adUnsignedInt = 19, adBigInt = 20, adUnsignedBigInt = 21, adGUID = 72,
        adChar = 129, adWChar = 130, adNumeric = 131, adDBDate = 133, adDBTime = 134, adDBTimeStamp = 135,
        adVarChar = 200, adLongVarChar = 201, adVarWChar = 202, adLongVarWChar = 203
    }

    public class Field
    {
        internal Recordset owner; internal int ordinal;
        public string Name { get; internal set; }
        public DataTypeEnum Type { get; internal set; }
        public int DefinedSize { get; internal set; }
        public FieldAttributeEnum Attributes { get; internal set; }

        public object Value
        {
            // A field that was never set, or was given DBNull, reads as null here, whereas the ADO
            // interop gives DBNull.Value for a null field.
            get { return owner.Current()[ordinal]; }
            set { owner.Current()[ordinal] = value is DBNull ? null : value; }
        }
    }

    public class Fields : IEnumerable
    {
        readonly Recordset owner; readonly List<Field> list = new List<Field>();
        internal Fields(Recordset rs) { owner = rs; }
        public int Count => list.Count;

        public Field this[object Index]
        {
            get
            {
                if (Index is int i) return list[i];
                foreach (var f in list) if (string.Equals(f.Name, Convert.ToString(Index), StringComparison.OrdinalIgnoreCase)) return f;
                // An unknown name throws IndexOutOfRangeException here, where the ADO interop
                // raises a COMException.
                throw new IndexOutOfRangeException("No field " + Index);
            }
        }

        public void Append(string Name, DataTypeEnum Type, int DefinedSize = 0, FieldAttributeEnum Attrib = FieldAttributeEnum.adFldUnspecified, object FieldValue = null)
        {
            if (owner.State == (int)ObjectStateEnum.adStateOpen) throw new InvalidOperationException("Fields can only be appended to a closed recordset.");
            list.Add(new Field { owner = owner, ordinal = list.Count, Name = Name, Type = Type, DefinedSize = DefinedSize, Attributes = Attrib });
        }

        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class Recordset
    {
        readonly List<object[]> rows = new List<object[]>();
        int pos = -1;
        public Recordset() { Fields = new Fields(this); }
        public Fields Fields { get; }
        public int State { get; private set; }
        public bool EOF => pos < 0 || pos >= rows.Count;

        internal object[] Current()
        {
            if (EOF) throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
            return rows[pos];
        }

        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            // Source, ActiveConnection, CursorType, LockType and Options are all ignored here, so
            // only a fabricated recordset with appended fields can be opened, whereas ADO opens a
            // source through a connection.
            if (Fields.Count == 0) throw new InvalidOperationException("A recordset without a source needs appended fields.");
            State = (int)ObjectStateEnum.adStateOpen; pos = rows.Count > 0 ? 0 : -1;
        }

        public void AddNew(object FieldList = null, object Values = null)
        {
            if (State != (int)ObjectStateEnum.adStateOpen) throw new InvalidOperationException("The recordset is closed.");
            // FieldList and Values are ignored, so the new row starts with every field null, while
            // ADO assigns the given values to the new record.
            rows.Add(new object[Fields.Count]); pos = rows.Count - 1;
        }

        public void Close() { State = (int)ObjectStateEnum.adStateClosed; }

        public void Save(object Destination, PersistFormatEnum PersistFormat = PersistFormatEnum.adPersistADTG)
        {
            // Only XML persistence is written here, and only into a Stream; ADO also saves in
            // ADTG, its default, and accepts a file name as the destination.
            if (PersistFormat != PersistFormatEnum.adPersistXML) throw new NotSupportedException("Only adPersistXML is supported here.");
            string xml = ToXml();
            if (Destination is Stream s) s.SetText(xml);
            else throw new ArgumentException("Destination must be a Stream.");
        }

        const string NsS = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882", NsDt = "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882",
            NsRs = "urn:schemas-microsoft-com:rowset", NsZ = "#RowsetSchema";

        static bool IsXmlName(string n) { try { XmlConvert.VerifyNCName(n); return true; } catch { return false; } }

        string ToXml()
        {
            var sb = new StringBuilder();
            var w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true });
            w.WriteStartElement("xml");
            w.WriteAttributeString("xmlns", "s", null, NsS);
            w.WriteAttributeString("xmlns", "dt", null, NsDt);
            w.WriteAttributeString("xmlns", "rs", null, NsRs);
            w.WriteAttributeString("xmlns", "z", null, NsZ);
            w.WriteStartElement("s", "Schema", NsS); w.WriteAttributeString("id", "RowsetSchema");
            w.WriteStartElement("s", "ElementType", NsS);
            w.WriteAttributeString("name", "row"); w.WriteAttributeString("content", "eltOnly");
            w.WriteAttributeString("updatable", NsRs, "true");
            var attr = new string[Fields.Count];
            for (int i = 0; i < Fields.Count; i++)
            {
                Field f = Fields[i];
                attr[i] = IsXmlName(f.Name) ? f.Name : "c" + i;
                w.WriteStartElement("s", "AttributeType", NsS);
                w.WriteAttributeString("name", attr[i]);
                if (attr[i] != f.Name) w.WriteAttributeString("name", NsRs, f.Name);
                w.WriteAttributeString("number", NsRs, (i + 1).ToString(CultureInfo.InvariantCulture));
                if (f.Attributes != FieldAttributeEnum.adFldUnspecified && (f.Attributes & FieldAttributeEnum.adFldIsNullable) != 0)
                    w.WriteAttributeString("nullable", NsRs, "true");
                w.WriteAttributeString("write", NsRs, "true");
                w.WriteStartElement("s", "datatype", NsS);
                w.WriteAttributeString("type", NsDt, XdrType(f.Type));
                if (f.Type == DataTypeEnum.adCurrency) w.WriteAttributeString("dbtype", NsRs, "currency");
                if (IsText(f.Type))
                {
                    w.WriteAttributeString("maxLength", NsDt, f.DefinedSize > 0 ? f.DefinedSize.ToString(CultureInfo.InvariantCulture) : "4294967295");
                    if (f.DefinedSize <= 0) w.WriteAttributeString("long", NsRs, "true");
                    if (f.Type == DataTypeEnum.adChar || f.Type == DataTypeEnum.adWChar) w.WriteAttributeString("fixedlength", NsRs, "true");
                }
                w.WriteEndElement(); w.WriteEndElement();
            }
            w.WriteStartElement("s", "extends", NsS); w.WriteAttributeString("type", "rs:rowbase"); w.WriteEndElement();
            w.WriteEndElement(); w.WriteEndElement();
            w.WriteStartElement("rs", "data", NsRs);
            foreach (object[] row in rows)
            {
                w.WriteStartElement("z", "row", NsZ);
                for (int i = 0; i < row.Length; i++)
                    if (row[i] != null) w.WriteAttributeString(attr[i], Format(row[i], Fields[i].Type));
                w.WriteEndElement();
            }
            w.WriteEndElement(); w.WriteEndElement(); w.Flush();
            return sb.ToString();
        }

        static bool IsText(DataTypeEnum t) => t == DataTypeEnum.adChar || t == DataTypeEnum.adVarChar || t == DataTypeEnum.adWChar
            || t == DataTypeEnum.adVarWChar || t == DataTypeEnum.adLongVarChar || t == DataTypeEnum.adLongVarWChar || t == DataTypeEnum.adBSTR;

        static readonly Dictionary<DataTypeEnum, string> Xdr = new Dictionary<DataTypeEnum, string>
        {
            [DataTypeEnum.adBoolean] = "boolean", [DataTypeEnum.adTinyInt] = "i1", [DataTypeEnum.adUnsignedTinyInt] = "ui1",
            [DataTypeEnum.adSmallInt] = "i2", [DataTypeEnum.adUnsignedSmallInt] = "ui2", [DataTypeEnum.adInteger] = "int",
            [DataTypeEnum.adUnsignedInt] = "ui4", [DataTypeEnum.adBigInt] = "i8", [DataTypeEnum.adCurrency] = "i8",
            [DataTypeEnum.adUnsignedBigInt] = "ui8", [DataTypeEnum.adSingle] = "r4", [DataTypeEnum.adDouble] = "float",
            [DataTypeEnum.adDecimal] = "number", [DataTypeEnum.adNumeric] = "number", [DataTypeEnum.adDate] = "dateTime",
            [DataTypeEnum.adDBTimeStamp] = "dateTime", [DataTypeEnum.adDBDate] = "date", [DataTypeEnum.adDBTime] = "time", [DataTypeEnum.adGUID] = "uuid"
        };
        static string XdrType(DataTypeEnum t) { string s; return Xdr.TryGetValue(t, out s) ? s : "string"; }

        static string Format(object v, DataTypeEnum t)
        {
            switch (v)
            {
                case DateTime d: return t == DataTypeEnum.adDBDate ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                case bool b: return b ? "True" : "False";
                case double x: return x.ToString("R", CultureInfo.InvariantCulture);
                case float x: return x.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }
    }

    public class Stream
    {
        string text = "";
        /// <summary>
        /// Position and Size count characters here, whereas an ADO Stream counts them in bytes.
        /// </summary>
        public int Position { get; set; }
        public int Size => text.Length;
        /// <summary>
        /// Open ignores every argument and does nothing, so ReadText works here without it, while
        /// ADO requires the stream to be opened first.
        /// </summary>
        public void Open(object Source = null, int Mode = 0, int Options = -1, string UserName = "", string Password = "") { }
        internal void SetText(string s) { text = s; Position = 0; }
        public void Close() { SetText(""); }

        public string ReadText(int NumChars = -1)
        {
            int n = NumChars < 0 ? text.Length - Position : Math.Min(NumChars, text.Length - Position);
            string s = text.Substring(Position, n); Position += n; return s;
        }
    }
}
