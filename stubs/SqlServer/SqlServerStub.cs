// Stand-in for Microsoft SQL Server (the retail database server): a small TDS 7.x server on 127.0.0.1 that
// accepts any login and answers "select c1, c2, ... from T" from <dataFolder>/T.csv (header line, text values, # comment lines).
// Usage: mono SqlServerStub.exe <port> <dataFolder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

static class SqlServerStub
{
    static string dataDir;
    static int connCount;
    static readonly object logLock = new object();
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS

    static int Main(string[] args)
    {
        int port;
        if (args.Length != 2 || !int.TryParse(args[0], out port) || !Directory.Exists(args[1]))
        {
            Console.Error.WriteLine("usage: SqlServerStub <port> <dataFolder>");
            return 2;
        }
        dataDir = Path.GetFullPath(args[1]);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Log("listening on 127.0.0.1:" + port + ", data " + dataDir);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            int id = Interlocked.Increment(ref connCount);
            new Thread(() => Serve(client, id)) { IsBackground = true }.Start();
        }
    }

    static void Log(string s) { lock (logLock) { Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + s); Console.Out.Flush(); } }

    static void Serve(TcpClient client, int id)
    {
        Log("#" + id + " connect " + client.Client.RemoteEndPoint);
        try
        {
            using (client)
            using (var s = client.GetStream())
            {
                byte type;
                byte[] msg;
                while ((msg = ReadMessage(s, out type)) != null)
                {
                    var r = new MemoryStream();
                    switch (type)
                    {
                        case 0x12: PreLogin(r); break;
                        case 0x10: Login(r, msg, id); break;
                        case 0x01: Batch(r, msg, id); break;
                        case 0x06: Done(r, 0x20, 0, 0); break; // attention acknowledged
                        default:
                            Log("#" + id + " refused packet type 0x" + type.ToString("X2"));
                            Error(r, 102, "Request type 0x" + type.ToString("X2") + " is not supported by this server.");
                            break;
                    }
                    Send(s, r.ToArray());
                }
            }
        }
        catch (Exception e) { Log("#" + id + " error " + e.Message); }
        Log("#" + id + " closed");
    }

    // ---- packet framing: 8-byte header (type, status, length BE, spid, packet id, window); message ends with status bit 1
    static byte[] ReadMessage(Stream s, out byte type)
    {
        type = 0;
        var body = new MemoryStream();
        var h = new byte[8];
        while (true)
        {
            if (!ReadFull(s, h, 8)) return null;
            type = h[0];
            int len = (h[2] << 8) | h[3];
            if (len < 8) return null;
            var b = new byte[len - 8];
            if (!ReadFull(s, b, b.Length)) return null;
            body.Write(b, 0, b.Length);
            if ((h[1] & 1) != 0) return body.ToArray();
        }
    }

    static bool ReadFull(Stream s, byte[] b, int n)
    {
        for (int o = 0; o < n; )
        {
            int k = s.Read(b, o, n - o);
            if (k <= 0) return false;
            o += k;
        }
        return true;
    }

    static void Send(Stream s, byte[] data)
    {
        // Replies are always split into 4096-byte packets, ignoring the packet size announced in
        // the ENVCHANGE, which a real server uses.
        const int max = 4096 - 8;
        byte pid = 1;
        for (int o = 0; o == 0 || o < data.Length; o += max, pid++)
        {
            int n = Math.Min(max, data.Length - o);
            var p = new byte[n + 8];
            p[0] = 0x04;
            p[1] = (byte)(o + n >= data.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = pid;
            Array.Copy(data, o, p, 8, n);
            s.Write(p, 0, p.Length);
        }
        s.Flush();
    }

    // ---- writers (little endian unless noted)
    static void U8(Stream r, int v) { r.WriteByte((byte)v); }
    static void U16(Stream r, int v) { r.WriteByte((byte)v); r.WriteByte((byte)(v >> 8)); }
    static void U32(Stream r, long v) { U16(r, (int)(v & 0xFFFF)); U16(r, (int)((v >> 16) & 0xFFFF)); }
    static void Bytes(Stream r, byte[] b) { r.Write(b, 0, b.Length); }
    static void BVarChar(Stream r, string s) { U8(r, s.Length); Bytes(r, Encoding.Unicode.GetBytes(s)); }
    static void UsVarChar(Stream r, string s) { U16(r, s.Length); Bytes(r, Encoding.Unicode.GetBytes(s)); }

    static void Token(Stream r, byte token, Action<Stream> body)
    {
        var t = new MemoryStream();
        body(t);
        U8(r, token); U16(r, (int)t.Length); t.WriteTo(r);
    }

    static void Done(Stream r, int status, int curCmd, long rows)
    {
        U8(r, 0xFD); U16(r, status); U16(r, curCmd); U32(r, rows); U32(r, 0);
    }

    static void Error(Stream r, int number, string text)
    {
        Token(r, 0xAA, t => { U32(t, number); U8(t, 1); U8(t, 16); UsVarChar(t, text); BVarChar(t, Environment.MachineName); BVarChar(t, ""); U32(t, 1); });
        Done(r, 0x02, 0, 0);
    }

    static void EnvChange(Stream r, int type, string now, string old)
    {
        Token(r, 0xE3, t => { U8(t, type); BVarChar(t, now); BVarChar(t, old); });
    }

    // ---- PRELOGIN: VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS (off)
    static void PreLogin(Stream r)
    {
        // ENCRYPTION is always answered as not supported, so a client that demands encryption
        // cannot connect, unlike a real server that can offer TLS.
        var opts = new[] { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            U8(r, i); U8(r, off >> 8); U8(r, off); U8(r, opts[i].Length >> 8); U8(r, opts[i].Length);
            off += opts[i].Length;
        }
        U8(r, 0xFF);
        foreach (var o in opts) Bytes(r, o);
    }

    // ---- LOGIN7: any user is accepted; answer database, language, collation, packet size, LOGINACK, DONE
    static void Login(Stream r, byte[] m, int id)
    {
        // The user and password are never checked and the login is always acknowledged, where a
        // real server answers a bad login with an error.
        Func<int, string> str = ib => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, ib), 2 * BitConverter.ToUInt16(m, ib + 2));
        uint tds = BitConverter.ToUInt32(m, 4);
        int packet = BitConverter.ToInt32(m, 8);
        string user = str(40), db = str(68);
        if (db == "") db = "master";
        Log("#" + id + " login user '" + user + "' database '" + db + "' app '" + str(48) + "' tds 0x" + tds.ToString("X8") + " packet " + packet);
        EnvChange(r, 1, db, "master");
        EnvChange(r, 2, "us_english", "");
        Token(r, 0xE3, t => { U8(t, 7); U8(t, 5); Bytes(t, Collation); U8(t, 0); });
        Token(r, 0xAD, t =>
        {
            U8(t, 1);
            // TDS 7.4 is announced whatever version the client sent in LOGIN7, while a real server
            // answers with the version it negotiates.
            Bytes(t, new byte[] { 0x74, 0, 0, 0x04 }); // TDS 7.4, big endian
            BVarChar(t, "Microsoft SQL Server");
            Bytes(t, new byte[] { 15, 0, 0x07, 0xD0 });
        });
        EnvChange(r, 4, packet > 0 ? Math.Min(packet, 32767).ToString() : "4096", "4096");
        Done(r, 0, 0, 0);
    }

    // ---- SQL batch: ALL_HEADERS (TDS 7.2+) then UTF-16 text
    static readonly Regex SelectRx = new Regex(@"^\s*select\s+(.+?)\s+from\s+(\[[^\]]+\]|[^\s;]+)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    static void Batch(Stream r, byte[] m, int id)
    {
        int skip = m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;
        if (skip < 4 || skip > m.Length) skip = 0;
        string sql = Encoding.Unicode.GetString(m, skip, m.Length - skip);
        Log("#" + id + " batch: " + sql.Trim());
        var mt = SelectRx.Match(sql);
        // Any batch other than one plain select is refused with error 102, where a real server
        // runs the T-SQL.
        if (!mt.Success) { Error(r, 102, "This server only answers 'select <columns> from <table>'; refused: " + sql.Trim()); return; }
        // Only the last dotted part names the table, so database and schema prefixes are ignored.
        string table = Unbracket(mt.Groups[2].Value.Split('.').Last());
        var file = Directory.GetFiles(dataDir, "*.csv").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), table, StringComparison.OrdinalIgnoreCase));
        if (file == null) { Error(r, 208, "Invalid object name '" + table + "'."); return; }
        var lines = File.ReadAllLines(file).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(ParseCsv).ToList();
        var header = lines.Count > 0 ? lines[0] : new List<string>();
        var wanted = mt.Groups[1].Value.Trim() == "*" ? header : mt.Groups[1].Value.Split(',').Select(c => Unbracket(c.Trim())).ToList();
        var idx = new List<int>();
        foreach (var c in wanted)
        {
            int i = header.FindIndex(h => string.Equals(h, c, StringComparison.OrdinalIgnoreCase));
            if (i < 0) { Error(r, 207, "Invalid column name '" + c + "'."); return; }
            idx.Add(i);
        }
        U8(r, 0x81); U16(r, idx.Count);
        foreach (int i in idx)
        {
            U32(r, 0); U16(r, 0x0009); // nullable, updateable unknown
            // Every column is sent as a nullable NVARCHAR(4000) with the fixed collation, whatever
            // the data; a short row is padded with empty strings rather than NULL, and values over
            // 4000 characters are cut.
            U8(r, 0xE7); U16(r, 8000); Bytes(r, Collation);
            BVarChar(r, header[i]);
        }
        foreach (var row in lines.Skip(1))
        {
            U8(r, 0xD1);
            foreach (int i in idx)
            {
                string v = i < row.Count ? row[i] : "";
                if (v.Length > 4000) v = v.Substring(0, 4000);
                U16(r, v.Length * 2); Bytes(r, Encoding.Unicode.GetBytes(v));
            }
        }
        Done(r, 0x10, 0xC1, lines.Count - 1);
        Log("#" + id + " sent " + (lines.Count - 1) + " rows of " + table);
    }

    static string Unbracket(string s) { s = s.Trim(); return s.Length > 1 && s[0] == '[' && s[s.Length - 1] == ']' ? s.Substring(1, s.Length - 2) : s; }

    // CSV line: comma separated, a field may be "quoted" with "" for a quote
    static List<string> ParseCsv(string line)
    {
        var res = new List<string>();
        var sb = new StringBuilder();
        bool q = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (q) { if (c == '"') { if (i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; } else q = false; } else sb.Append(c); }
            else if (c == '"') q = true;
            else if (c == ',') { res.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(c);
        }
        res.Add(sb.ToString());
        return res;
    }
}
