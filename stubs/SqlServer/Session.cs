// Stand-in for SQL Server: one client connection. Reads TDS messages (PRELOGIN, LOGIN7, SQL batch, RPC,
// transaction manager, attention), runs them on its own MariaDB session and answers with TDS tokens.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServer;

/// <summary>
/// Serves one client connection over TDS: Run reads each whole message and dispatches it by packet
/// type, and every handler writes tokens into the shared output buffer, which Send then splits into
/// packets of the negotiated size. Login has to come first, because it opens the per-session
/// MariaDB connection and builds the rewriter that batches and RPCs use. Statements run one after
/// another on that connection, and the transaction counter tracks whether a transaction is open.
/// </summary>
sealed class Session
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static long nextTx;
    readonly TcpClient client; readonly NetworkStream net; readonly string maria;
    readonly MemoryStream output = new();
    MySqlConnection db; Rewriter rewriter;
    int packetSize = 4096; long tx; bool rpc;

    public Session(TcpClient c, string mariaConn) { client = c; net = c.GetStream(); maria = mariaConn; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, msg) = Read();
                if (msg == null) break;
                // On a reset-connection status, the stub only rolls back an open transaction. SQL
                // Server also resets session options, temporary objects and the current database,
                // but here the rest of the session is kept.
                if ((status & 0x18) != 0 && tx != 0) { Exec("rollback"); tx = 0; } // connection reset
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(msg); break;
                    case 0x01: Batch(msg); break;
                    case 0x03: Rpc(msg); break;
                    case 0x0E: TranMgr(msg); break;
                    // An attention message gets a DONE with the attention flag and nothing is
                    // cancelled. SQL Server would stop the running request, but here every request
                    // has already finished before the next message is read.
                    case 0x06: Done(0xFD, 0x20, 0); Send(); break;
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { db?.Dispose(); client.Dispose(); }
    }

    // ---------------------------------------------------------------- packets
    (byte, byte, byte[]) Read()
    {
        var body = new MemoryStream(); var h = new byte[8]; byte type = 0, status = 0;
        do
        {
            if (!Fill(h)) return (0, 0, null);
            type = h[0]; status |= h[1];
            var p = new byte[BinaryPrimitives.ReadUInt16BigEndian(h.AsSpan(2)) - 8];
            if (!Fill(p)) return (0, 0, null);
            body.Write(p);
        } while ((h[1] & 1) == 0);
        return (type, status, body.ToArray());
    }

    bool Fill(byte[] b)
    {
        for (int n = 0; n < b.Length;) { int k = net.Read(b, n, b.Length - n); if (k <= 0) return false; n += k; }
        return true;
    }

    void Send()
    {
        var data = output.ToArray(); output.SetLength(0); int max = packetSize - 8, id = 1, pos = 0;
        do
        {
            int len = Math.Min(max, data.Length - pos); var h = new byte[8];
            h[0] = 4; h[1] = (byte)(pos + len >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(h.AsSpan(2), (ushort)(len + 8)); h[6] = (byte)id++;
            net.Write(h); net.Write(data, pos, len); pos += len;
        } while (pos < data.Length);
    }

    // ---------------------------------------------------------------- token writers
    void B(int v) => output.WriteByte((byte)v);
    void U16(int v) { B(v); B(v >> 8); }
    void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); output.Write(b); }
    void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); output.Write(b); }
    void Bytes(byte[] b) => output.Write(b);
    void BVar(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    void UsVar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    // curCmd 0xC1 (SELECT) for result sets, 0xC3 otherwise: SqlClient adds only non-SELECT counts to RecordsAffected
    void Done(int token, int status, long count, int cmd = 0xC1) { B(token); U16(status); U16(cmd); I64(count); }

    void EnvChange(int type, byte[] nv, byte[] ov)
    {
        B(0xE3); U16(3 + nv.Length + ov.Length); B(type); B(type is 7 or 8 or 9 or 10 ? nv.Length : nv.Length / 2); Bytes(nv);
        B(type is 7 or 8 or 9 or 10 ? ov.Length : ov.Length / 2); Bytes(ov);
    }

    void Error(string msg, int number)
    {
        var m = Encoding.Unicode.GetBytes(msg); var srv = Encoding.Unicode.GetBytes("gt");
        B(0xAA); U16(4 + 1 + 1 + 2 + m.Length + 1 + srv.Length + 1 + 4);
        I32(number); B(1); B(16); UsVar(msg); BVar("gt"); B(0); I32(1);
    }

    // ---------------------------------------------------------------- login
    void PreLogin()
    {
        // options: VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS; then the data
        byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        // The ENCRYPTION option answers 2, meaning not supported, so no TLS is ever negotiated.
        // SQL Server can encrypt the login or the whole connection.
        int off = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            B(i); B(off >> 8); B(off); B(0); B(data[i].Length); off += data[i].Length;
        }
        B(0xFF); foreach (var d in data) Bytes(d);
        Send();
    }

    void Login(byte[] m)
    {
        int Off(int at) => BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(at));
        string Str(int at) => Encoding.Unicode.GetString(m, Off(at), Off(at + 2) * 2);
        packetSize = Math.Clamp((int)BinaryPrimitives.ReadUInt32LittleEndian(m.AsSpan(8)), 512, 32767);
        // A requested size below 4096 is raised to 4096. SQL Server accepts any size from 512 to
        // 32767.
        if (packetSize < 4096) packetSize = 4096;
        // The user name and password in the login record are never read, so any credentials are
        // accepted, unlike SQL Server, which checks them.
        string dbName = Str(68);
        try
        {
            var cs = new MySqlConnectionStringBuilder(maria)
            {
                GuidFormat = MySqlGuidFormat.None, ConvertZeroDateTime = true, Pooling = false,
                IgnoreCommandTransaction = true, AllowZeroDateTime = false, CharacterSet = "utf8mb4"
            };
            if (dbName != "") cs.Database = dbName;
            db = new MySqlConnection(cs.ConnectionString); db.Open();
            Exec("set names utf8mb4 collate utf8mb4_general_ci");
            // strict: a value the column can't take is an error, as on SQL Server; SET a=a+1, b=a gives b the old a
            Exec("set session sql_mode='STRICT_ALL_TABLES,SIMULTANEOUS_ASSIGNMENT,NO_BACKSLASH_ESCAPES,NO_ENGINE_SUBSTITUTION', div_precision_increment=6, session tx_isolation='READ-COMMITTED'");
            var kinds = new Dictionary<string, char>();
            using (var c = new MySqlCommand("select lower(concat(table_name,'.',column_name)), data_type from information_schema.columns where table_schema=database() " +
                "and data_type in ('uuid','int','smallint','tinyint','bigint','decimal','double','float','datetime','date')", db))
            using (var r = c.ExecuteReader())
                while (r.Read()) kinds[r.GetString(0)] = r.GetString(1) switch { "uuid" => 'u', "datetime" or "date" => 'd', _ => 'n' };
            rewriter = new Rewriter(kinds);
            dbName = db.Database;
        }
        catch (Exception e) { Error("Login failed: " + e.Message, 18456); Done(0xFD, 2, 0); Send(); throw new IOException(); }
        EnvChange(1, Encoding.Unicode.GetBytes(dbName), Array.Empty<byte>());
        EnvChange(7, Collation, Array.Empty<byte>());
        EnvChange(4, Encoding.Unicode.GetBytes(packetSize.ToString()), Encoding.Unicode.GetBytes("4096"));
        var prog = "Microsoft SQL Server";
        B(0xAD); U16(1 + 4 + 1 + prog.Length * 2 + 4); B(1); Bytes(new byte[] { 0x74, 0, 0, 4 }); BVar(prog); Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        Done(0xFD, 0, 0);
        Send();
    }

    void Exec(string sql) { using var c = new MySqlCommand(sql, db); c.ExecuteNonQuery(); }

    static int SkipHeaders(byte[] m) => (int)BinaryPrimitives.ReadUInt32LittleEndian(m);

    // ---------------------------------------------------------------- transactions
    void TranMgr(byte[] m)
    {
        int p = SkipHeaders(m), req = BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(p)); p += 2;
        try
        {
            var old = BitConverter.GetBytes(tx);
            // The isolation level and name carried by a begin request are ignored, so the
            // transaction always runs at the session's READ COMMITTED. Other requests, such as
            // save, get only a DONE, whereas SQL Server acts on them.
            if (req == 5) // begin
            {
                Exec("start transaction"); // read committed, the session's level
                tx = Interlocked.Increment(ref nextTx);
                EnvChange(8, BitConverter.GetBytes(tx), Array.Empty<byte>());
            }
            else if (req is 7 or 8) // commit, rollback
            {
                Exec(req == 7 ? "commit" : "rollback"); tx = 0;
                EnvChange(req == 7 ? 9 : 10, Array.Empty<byte>(), old);
            }
            Done(0xFD, 0, 0);
        }
        catch (MySqlException e) { Error(e.Message, e.Number); Done(0xFD, 2, 0); }
        Send();
    }

    // ---------------------------------------------------------------- SQL batch and RPC
    void Batch(byte[] m)
    {
        int p = SkipHeaders(m); rpc = false;
        RunBatch(Encoding.Unicode.GetString(m, p, m.Length - p), null);
        Send();
    }

    void Rpc(byte[] m)
    {
        int p = SkipHeaders(m); rpc = true;
        while (p < m.Length)
        {
            int nl = BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(p)); p += 2; string name;
            if (nl == 0xFFFF) { name = "#" + BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(p)); p += 2; }
            else { name = Encoding.Unicode.GetString(m, p, nl * 2); p += nl * 2; }
            p += 2; // option flags
            var pars = new List<(string, object)>();
            while (p < m.Length && m[p] != 0x80 && m[p] != 0xFF && m[p] != 0xFE)
            {
                int len = m[p++]; string pn = Encoding.Unicode.GetString(m, p, len * 2); p += len * 2 + 1;
                pars.Add((pn, new ParamReader(m, p).Read(out p)));
            }
            bool more = p < m.Length; if (more) p++;
            string sql; List<(string, object)> bind;
            if (name is "#10" or "sp_executesql") { sql = (string)pars[0].Item2; bind = pars.Skip(2).ToList(); }
            else
            {
                name = name.Replace("[", "").Replace("]", ""); if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name[4..];
                bind = pars.Select((x, i) => ($"@p__{i}", x.Item2)).ToList();
                Proc(name, bind); Done(0xFE, more ? 1 : 0, 0); continue;
            }
            bool ok = RunBatch(sql, bind);
            B(0x79); I32(ok ? 0 : 1); Done(0xFE, (more ? 1 : 0) | (ok ? 0 : 2), 0);
        }
        Send();
    }

    void Proc(string name, List<(string, object)> bind)
    {
        var sql = $"call {name}({string.Join(",", bind.Select(b => b.Item1))})";
        bool ok = Execute(sql, bind, true);
        B(0x79); I32(ok ? 0 : 1);
    }

    // runs a T-SQL text statement by statement; returns false after an error
    bool RunBatch(string tsql, List<(string, object)> bind)
    {
        List<string> stmts;
        try { stmts = rewriter.Batch(tsql); }
        catch (Exception e) { Error("Incorrect syntax: " + e.Message, 102); Done(rpc ? 0xFF : 0xFD, rpc ? 3 : 2, 0); return false; }
        if (stmts.Count == 0) { Done(rpc ? 0xFF : 0xFD, rpc ? 1 : 0, 0); return true; }
        for (int i = 0; i < stmts.Count; i++)
            if (!Execute(stmts[i], bind, rpc || i < stmts.Count - 1)) return false;
        return true;
    }

    // one MariaDB statement; writes its result sets and row count (DONE, or DONEINPROC inside an RPC)
    bool Execute(string sql, List<(string, object)> bind, bool more)
    {
        int tok = rpc ? 0xFF : 0xFD, mflag = more ? 1 : 0;
        long mark = output.Length;
        try
        {
            using var c = new MySqlCommand(sql, db);
            if (bind != null) foreach (var (n, v) in bind) c.Parameters.AddWithValue(n, v ?? DBNull.Value);
            using var r = c.ExecuteReader();
            bool any = false;
            do
            {
                if (r.FieldCount == 0) continue;
                any = true; long rows = 0;
                var cols = Columns(r);
                while (r.Read()) { Row(r, cols); rows++; }
                Done(tok, 0x10 | 1, rows);
            } while (r.NextResult());
            if (!any) Done(tok, 0x10 | mflag, Math.Max(r.RecordsAffected, 0), 0xC3);
            else FixLast(mflag);
            return true;
        }
        catch (MySqlException e)
        {
            output.SetLength(mark); output.Position = mark;
            Console.Error.WriteLine($"error {e.Number}: {e.Message}\n  in: {sql}");
            var (msg, number) = SqlServerError(e);
            Error(msg, number); Done(tok, rpc ? 3 : 2, 0);
            return false;
        }
    }

    // SQL Server's message and number for what MariaDB refuses
    static (string, int) SqlServerError(MySqlException e)
    {
        var m = Regex.Match(e.Message, @"^(?:Truncated )?[Ii]ncorrect (\w+) value: '(.*?)'(?: for column|$)");
        string type = m.Groups[1].Value.ToLowerInvariant(), v = m.Groups[2].Value;
        if (e.Message.StartsWith("Unknown column")) return ("Invalid column name " + e.Message.Split(' ')[2] + ".", 207);
        if (e.Message.StartsWith("Parameter '@")) return ($"Must declare the scalar variable \"{e.Message.Split('\'')[1]}\".", 137);
        if (e.ErrorCode == MySqlErrorCode.DataTooLong) return ("String or binary data would be truncated.", 8152);
        if (!m.Success) return (e.Message, e.Number);
        return type switch
        {
            "datetime" or "date" => Regex.IsMatch(v, @"^\d{4}-\d{1,2}-\d{1,2}")
                ? ("The conversion of a nvarchar data type to a datetime data type resulted in an out-of-range value.", 242)
                : ("Conversion failed when converting date and/or time from character string.", 241),
            "integer" => ($"Conversion failed when converting the nvarchar value '{v}' to data type int.", 245),
            "double" => ("Error converting data type nvarchar to float.", 8114),
            "decimal" => ("Error converting data type nvarchar to numeric.", 8114),
            _ => (e.Message, e.Number)
        };
    }

    // the last DONE of a statement with result sets carries the batch's MORE flag
    void FixLast(int mflag)
    {
        var buf = output.GetBuffer(); int at = (int)output.Length - 13; buf[at + 1] = (byte)((buf[at + 1] & ~1) | mflag);
    }

    // ---------------------------------------------------------------- result sets
    enum Ty { Int, Float, Dec, Str, Max, Date, Bit, Guid, Bin }
    record Col(Ty T, int Size, byte Prec, byte Scale);

    List<Col> Columns(MySqlDataReader r)
    {
        var schema = r.GetColumnSchema(); var cols = new List<Col>();
        B(0x81); U16(r.FieldCount);
        for (int i = 0; i < r.FieldCount; i++)
        {
            var t = r.GetFieldType(i); var s = schema[i]; Col c;
            if (t == typeof(bool)) c = new(Ty.Bit, 1, 0, 0);
            else if (t == typeof(Guid) || s.DataTypeName == "CHAR(36)") c = new(Ty.Guid, 16, 0, 0); // MariaDB UUID columns
            else if (t == typeof(DateTime)) c = new(Ty.Date, 8, 0, 0);
            else if (t == typeof(double) || t == typeof(float)) c = new(Ty.Float, 8, 0, 0);
            else if (t == typeof(decimal))
            {
                int sc = Math.Min(s.NumericScale ?? 0, 38), pr = Math.Clamp(s.NumericPrecision ?? 38, Math.Max(sc, 1), 38);
                c = new(Ty.Dec, 17, (byte)pr, (byte)sc);
            }
            else if (t == typeof(long) || t == typeof(ulong) || t == typeof(uint)) c = new(Ty.Int, 8, 0, 0);
            else if (t == typeof(short) || t == typeof(ushort) || t == typeof(byte) || t == typeof(sbyte)) c = new(Ty.Int, t == typeof(short) ? 2 : 4, 0, 0);
            else if (t == typeof(int)) c = new(Ty.Int, 4, 0, 0);
            else if (t == typeof(byte[])) c = new(Ty.Bin, (s.ColumnSize ?? 0) is > 0 and <= 8000 ? 8000 : -1, 0, 0);
            else c = new((s.ColumnSize ?? 0) is > 0 and <= 4000 ? Ty.Str : Ty.Max, 0, 0, 0);
            cols.Add(c);
            I32(0); U16(0x0009); // user type, flags: nullable, read/write
            switch (c.T)
            {
                case Ty.Int: B(0x26); B(c.Size); break;
                case Ty.Float: B(0x6D); B(8); break;
                case Ty.Dec: B(0x6A); B(17); B(c.Prec); B(c.Scale); break;
                case Ty.Date: B(0x6F); B(8); break;
                case Ty.Bit: B(0x68); B(1); break;
                case Ty.Guid: B(0x24); B(16); break;
                case Ty.Bin: B(0xA5); U16(c.Size < 0 ? 0xFFFF : 8000); break;
                default: B(0xE7); U16(c.T == Ty.Max ? 0xFFFF : 8000); Bytes(Collation); break;
            }
            BVar(r.GetName(i));
        }
        return cols;
    }

    void Row(MySqlDataReader r, List<Col> cols)
    {
        B(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            var c = cols[i]; object v = r.IsDBNull(i) ? null : r.GetValue(i);
            if (v == null)
            {
                if (c.T is Ty.Str || (c.T == Ty.Bin && c.Size > 0)) U16(0xFFFF);
                else if (c.T is Ty.Max or Ty.Bin) I64(-1);
                else B(0);
                continue;
            }
            switch (c.T)
            {
                case Ty.Int:
                    B(c.Size); long l = Convert.ToInt64(v);
                    if (c.Size == 2) U16((short)l); else if (c.Size == 4) I32((int)l); else I64(l); break;
                case Ty.Float: B(8); I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); break;
                case Ty.Bit: B(1); B(Convert.ToBoolean(v) ? 1 : 0); break;
                case Ty.Guid: B(16); Bytes((v is Guid g ? g : Guid.Parse((string)v)).ToByteArray()); break;
                case Ty.Date:
                    var d = (DateTime)v; if (d.Year < 1753) d = new DateTime(1900, 1, 1); // '' in a date column reads as 1900-01-01
                    B(8); I32((d.Date - new DateTime(1900, 1, 1)).Days);
                    I32((int)Math.Round((d - d.Date).Ticks * 300.0 / TimeSpan.TicksPerSecond)); break;
                case Ty.Dec:
                    var dec = (decimal)v; var bits = decimal.GetBits(dec); int vs = (bits[3] >> 16) & 0xFF;
                    var mant = new BigInteger(new ReadOnlySpan<byte>(MantissaBytes(bits)), true);
                    if (vs < c.Scale) mant *= BigInteger.Pow(10, c.Scale - vs);
                    else if (vs > c.Scale) mant = BigInteger.Divide(mant + BigInteger.Pow(10, vs - c.Scale) / 2, BigInteger.Pow(10, vs - c.Scale));
                    var mb = new byte[16]; mant.TryWriteBytes(mb, out _, true);
                    B(17); B(dec < 0 ? 0 : 1); Bytes(mb); break;
                case Ty.Bin:
                    var bin = (byte[])v;
                    if (c.Size > 0) { U16(bin.Length); Bytes(bin); } else { I64(bin.Length); if (bin.Length > 0) { I32(bin.Length); Bytes(bin); } I32(0); }
                    break;
                default:
                    var s = v is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                    var sb = Encoding.Unicode.GetBytes(s);
                    if (c.T == Ty.Str) { U16(sb.Length); Bytes(sb); }
                    else { I64(sb.Length); if (sb.Length > 0) { I32(sb.Length); Bytes(sb); } I32(0); }
                    break;
            }
        }
    }

    static byte[] MantissaBytes(int[] bits)
    {
        var b = new byte[12];
        for (int k = 0; k < 3; k++) BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(k * 4), bits[k]);
        return b;
    }
}
