// Stand-in for SQL Server: a small TDS 7.4 server for the SqlClient of Mono's System.Data, handing
// every statement on to PostgreSQL through Npgsql, which does the real work. It serves what 002's
// DbSqlServer uses: prelogin (no encryption), SQL login, SQL batches, sp_executesql RPCs, results
// of int, smallint, bigint, float, datetime, bit and varchar columns, row counts, and errors.
// T-SQL is turned into PostgreSQL only where the two differ (see Translate).
// Usage: TdsServer [port]                 serve on 127.0.0.1 (port, else TDS_PORT, else 14330)
//        TdsServer --load <db> <file>...  create the database if missing and run the files in it
// Environment: PG_CONN (Npgsql connection string without Database), TDS_USER, TDS_PASSWORD.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

static class TdsServer
{
    internal static readonly string PgConn = Env("PG_CONN", "Host=127.0.0.1;Port=54329;Username=postgres");
    internal static readonly string User = Env("TDS_USER", "etweb"), Password = Env("TDS_PASSWORD", "ET_secret");
    internal static Encoding Ansi;

    static string Env(string name, string def) => Environment.GetEnvironmentVariable(name) ?? def;

    static void Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Ansi = Encoding.GetEncoding(1252);
        if (args.Length > 1 && args[0] == "--load") { Load(args[1], args[2..]); return; }
        int port = int.Parse(args.Length > 0 ? args[0] : Env("TDS_PORT", "14330"));
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"TDS stand-in on 127.0.0.1:{port}, PostgreSQL {PgConn}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }

    /// <summary>Creates the database when missing, then runs the (T-SQL) files in it.</summary>
    static void Load(string db, string[] files)
    {
        string name = db.ToLowerInvariant();
        using (var c = new NpgsqlConnection(PgConn + ";Database=postgres"))
        {
            c.Open();
            var probe = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @n", c);
            probe.Parameters.AddWithValue("n", name);
            // An existing database is left untouched, and none of the given files run in it.
            if (probe.ExecuteScalar() != null) { Console.WriteLine($"database {name} exists, left as it is"); return; }
            new NpgsqlCommand($"CREATE DATABASE \"{name}\"", c).ExecuteNonQuery();
        }
        using var conn = new NpgsqlConnection(PgConn + ";Database=" + name);
        conn.Open();
        foreach (var f in files)
        {
            new NpgsqlCommand(Translate(File.ReadAllText(f)), conn).ExecuteNonQuery();
            Console.WriteLine($"database {name}: loaded {f}");
        }
    }

    /// <summary>T-SQL to PostgreSQL, only where they differ.</summary>
    internal static string Translate(string sql)
    {
        const RegexOptions I = RegexOptions.IgnoreCase;
        sql = Regex.Replace(sql, @"\b(small)?datetime\b", "timestamp", I);
        sql = Regex.Replace(sql, @"\b(NON)?CLUSTERED\b", "", I);
        // SQL Server's default collation compares text without case: citext does the same.
        sql = Regex.Replace(sql, @"\bn?(var)?char\s*\(\s*(\d+|max)\s*\)", "citext", I);
        sql = Regex.Replace(sql, @"\bGETDATE\(\)", "LOCALTIMESTAMP", I);
        sql = Regex.Replace(sql, @"\bDATEADD\(\s*(\w+)\s*,\s*(-?\d+)\s*,\s*LOCALTIMESTAMP\s*\)", "(LOCALTIMESTAMP + ($2) * interval '1 $1')", I);
        // SQL Server sorts NULL as the lowest value, PostgreSQL as the highest.
        return Regex.Replace(sql, @"\bORDER\s+BY\s+([^;()]+)", m => "ORDER BY " + string.Join(", ",
            m.Groups[1].Value.Split(',').Select(s => s.Trim()).Select(s =>
                Regex.IsMatch(s, @"\bDESC$", I) ? s + " NULLS LAST" : s + " NULLS FIRST")) + " ", I);
    }
}

/// <summary>One client connection: TDS messages in, one PostgreSQL connection behind.</summary>
class Session(TcpClient client)
{
    readonly NetworkStream net = client.GetStream();
    NpgsqlConnection pg;
    int packetSize = 4096;
    readonly MemoryStream tokens = new();
    BinaryWriter W => new(tokens, Encoding.Unicode, true);
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General CI_AS, cp1252

    public void Run()
    {
        try
        {
            using (client)
                while (true)
                {
                    var (type, msg) = ReadMessage();
                    if (msg == null || !Handle(type, msg)) return;
                }
        }
        catch (Exception e) when (e is IOException or SocketException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { pg?.Dispose(); }
    }

    (int, byte[]) ReadMessage()
    {
        var msg = new MemoryStream();
        var head = new byte[8];
        int type;
        while (true)
        {
            if (!ReadFull(head)) return (0, null);
            type = head[0];
            var body = new byte[((head[2] << 8) | head[3]) - 8];
            if (!ReadFull(body)) return (0, null);
            msg.Write(body);
            if ((head[1] & 1) != 0) return (type, msg.ToArray());
        }
    }

    bool ReadFull(byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = net.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    void Send(byte type, byte[] payload)
    {
        int max = packetSize - 8, id = 1;
        for (int off = 0; off < payload.Length || off == 0; off += max)
        {
            int n = Math.Min(max, payload.Length - off);
            bool last = off + n >= payload.Length;
            var head = new byte[] { type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, (byte)id++, 0 };
            net.Write(head);
            net.Write(payload, off, n);
            if (last) break;
        }
    }

    void Flush() { Send(4, tokens.ToArray()); tokens.SetLength(0); }

    bool Handle(int type, byte[] p)
    {
        switch (type)
        {
            case 0x12: Prelogin(); return true;
            case 0x10: return Login(p);
            case 0x01: Execute(Encoding.Unicode.GetString(p, AllHeaders(p), p.Length - AllHeaders(p)), [], false); break;
            case 0x03: Rpc(p); break;
            case 0x06: Done(0xFD, 0x20, 0, 0); break; // attention: nothing runs in the background
            // Every other message type is answered with an error here, for example bulk load or
            // transaction manager requests, which SQL Server would serve.
            default: Error(0, 16, $"TDS message type {type} is not served"); Done(0xFD, 2, 0, 0); break;
        }
        Flush();
        return true;
    }

    static int AllHeaders(byte[] p) => BitConverter.ToInt32(p, 0);

    void Prelogin()
    {
        // VERSION 15.0.2000, ENCRYPTION not supported, INSTOPT, THREADID (empty), MARS off
        (byte opt, byte[] data)[] opts = [(0, [15, 0, 0x07, 0xD0, 0, 0]), (1, [2]), (2, [0]), (3, []), (4, [0])];
        var w = W;
        int off = opts.Length * 5 + 1;
        foreach (var (opt, data) in opts) { w.Write(opt); w.Write(BE16(off)); w.Write(BE16(data.Length)); off += data.Length; }
        w.Write((byte)0xFF);
        foreach (var (_, data) in opts) w.Write(data);
        Send(4, tokens.ToArray()); tokens.SetLength(0);
    }

    static byte[] BE16(int v) => [(byte)(v >> 8), (byte)v];

    bool Login(byte[] p)
    {
        string Str(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        packetSize = Math.Clamp(BitConverter.ToInt32(p, 8), 512, 32767);
        string user = Str(40), db = Str(68);
        var pwd = new byte[BitConverter.ToUInt16(p, 46) * 2];
        for (int i = 0; i < pwd.Length; i++)
        {
            int b = p[BitConverter.ToUInt16(p, 44) + i] ^ 0xA5;
            pwd[i] = (byte)((b >> 4) | (b << 4));
        }
        if (user != TdsServer.User || Encoding.Unicode.GetString(pwd) != TdsServer.Password)
            return LoginFailed(18456, $"Login failed for user '{user}'.");
        // With no database named, this stub connects to PostgreSQL's postgres database, where SQL
        // Server would use the login's default database. Names are lower-cased, and the database
        // change sent back always gives master as the old name.
        if (db == "") db = "postgres";
        try
        {
            pg = new NpgsqlConnection(TdsServer.PgConn + ";Database=" + db.ToLowerInvariant());
            pg.Open();
        }
        catch (Exception e) { return LoginFailed(4060, $"Cannot open database \"{db}\" requested by the login. {e.Message}"); }
        var w = W;
        var ack = new MemoryStream();
        var a = new BinaryWriter(ack, Encoding.Unicode);
        a.Write((byte)1); a.Write(new byte[] { 0x74, 0, 0, 4 }); BVarchar(a, "TdsServer (PostgreSQL)"); a.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        w.Write((byte)0xAD); w.Write((ushort)ack.Length); w.Write(ack.ToArray());
        EnvChange(1, db, "master");
        w.Write((byte)0xE3); w.Write((ushort)(3 + Collation.Length)); w.Write((byte)7); w.Write((byte)Collation.Length); w.Write(Collation); w.Write((byte)0);
        EnvChange(4, packetSize.ToString(), "4096");
        Done(0xFD, 0, 0, 0);
        Flush();
        return true;
    }

    bool LoginFailed(int number, string message)
    {
        Error(number, 14, message);
        Done(0xFD, 2, 0, 0);
        Flush();
        return false;
    }

    void EnvChange(byte type, string now, string old)
    {
        var w = W;
        w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * (now.Length + old.Length))); w.Write(type);
        BVarchar(w, now); BVarchar(w, old);
    }

    static void BVarchar(BinaryWriter w, string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    void Error(int number, byte cls, string message)
    {
        var body = new MemoryStream();
        var b = new BinaryWriter(body, Encoding.Unicode);
        b.Write(number); b.Write((byte)1); b.Write(cls);
        b.Write((ushort)message.Length); b.Write(Encoding.Unicode.GetBytes(message));
        BVarchar(b, "TdsServer"); BVarchar(b, ""); b.Write(1);
        var w = W;
        w.Write((byte)0xAA); w.Write((ushort)body.Length); w.Write(body.ToArray());
    }

    void Done(byte token, ushort status, ushort curCmd, long count)
    {
        var w = W;
        w.Write(token); w.Write(status); w.Write(curCmd); w.Write(count);
    }

    /// <summary>An RPC: only sp_executesql (its statement, its declarations, then the values).</summary>
    void Rpc(byte[] p)
    {
        int pos = AllHeaders(p);
        int nameLen = BitConverter.ToUInt16(p, pos); pos += 2;
        // A procedure id of 10 is sp_executesql's number in TDS. Any other procedure, by id or by
        // name, is refused here, where SQL Server would run it.
        bool exec = nameLen == 0xFFFF ? BitConverter.ToUInt16(p, pos) == 10
            : Encoding.Unicode.GetString(p, pos, nameLen * 2).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
        pos += (nameLen == 0xFFFF ? 2 : nameLen * 2) + 2;
        var values = new List<(string, object)>();
        try
        {
            if (!exec) throw new NotSupportedException("only sp_executesql is served");
            while (pos < p.Length)
            {
                int n = p[pos++];
                string name = Encoding.Unicode.GetString(p, pos, n * 2);
                pos += n * 2 + 1;
                values.Add((name, ReadValue(p, ref pos)));
            }
        }
        catch (Exception e)
        {
            Error(50000, 16, e.Message);
            Done(0xFE, 2, 0, 0);
            return;
        }
        Execute((string)values[0].Item2, values.Skip(2).ToList(), true);
    }

    /// <summary>A parameter's TYPE_INFO and value, as SqlClient sends the types DbSqlServer uses.</summary>
    static object ReadValue(byte[] p, ref int pos)
    {
        byte t = p[pos++];
        switch (t)
        {
            case 0x26: case 0x6D: case 0x6F: case 0x68: // INTN FLTN DATETIMN BITN
            {
                pos++;
                int len = p[pos++], at = pos;
                pos += len;
                if (len == 0) return null;
                if (t == 0x26) return len switch { 1 => p[at], 2 => BitConverter.ToInt16(p, at), 4 => BitConverter.ToInt32(p, at), _ => BitConverter.ToInt64(p, at) };
                if (t == 0x6D) return len == 4 ? BitConverter.ToSingle(p, at) : BitConverter.ToDouble(p, at);
                if (t == 0x68) return p[at] != 0;
                return len == 4
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(p, at)).AddMinutes(BitConverter.ToUInt16(p, at + 2))
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(p, at)).AddTicks((long)Math.Round(BitConverter.ToUInt32(p, at + 4) * (10_000_000 / 300.0)));
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: // BIGVARCHAR BIGCHAR NVARCHAR NCHAR
            {
                int max = BitConverter.ToUInt16(p, pos);
                pos += 7;
                var data = new MemoryStream();
                if (max == 0xFFFF) // PLP: total length, then chunks up to an empty one
                {
                    if (BitConverter.ToUInt64(p, pos) == ulong.MaxValue) { pos += 8; return null; }
                    pos += 8;
                    for (int n; (n = BitConverter.ToInt32(p, pos)) > 0; pos += n) data.Write(p, pos += 4, n);
                    pos += 4;
                }
                else
                {
                    int len = BitConverter.ToUInt16(p, pos);
                    pos += 2;
                    if (len == 0xFFFF) return null;
                    data.Write(p, pos, len);
                    pos += len;
                }
                return (t >= 0xE7 ? Encoding.Unicode : TdsServer.Ansi).GetString(data.ToArray());
            }
            default: throw new NotSupportedException($"parameter type 0x{t:X2} is not served");
        }
    }

    /// <summary>Runs the statement(s) in PostgreSQL and writes results, row counts and errors.</summary>
    void Execute(string sql, List<(string, object)> args, bool rpc)
    {
        if (Environment.GetEnvironmentVariable("TDS_LOG") == "1") Console.WriteLine(sql);
        byte inner = rpc ? (byte)0xFF : (byte)0xFD;
        ushort status = 0;
        try
        {
            using var cmd = new NpgsqlCommand(TdsServer.Translate(sql), pg);
            // Values go as text of unknown type, so PostgreSQL takes the type of the column they meet.
            foreach (var (name, value) in args)
                cmd.Parameters.Add(new NpgsqlParameter(name.TrimStart('@'), NpgsqlDbType.Unknown) { Value = Text(value) });
            bool results = false;
            using (var r = cmd.ExecuteReader())
            {
                do
                {
                    if (r.FieldCount == 0) continue;
                    results = true;
                    var kinds = ColMetadata(r, sql);
                    long rows = 0;
                    for (; r.Read(); rows++) Row(r, kinds);
                    Done(inner, 0x11, 0xC1, rows); // MORE | COUNT, SELECT
                } while (r.NextResult());
                r.Close();
                // The whole batch runs as one PostgreSQL command. A batch without result sets
                // therefore gets a single DONE carrying the total row count, where SQL Server
                // sends one DONE per statement.
                if (!results && r.RecordsAffected >= 0) Done(inner, 0x11, 0xC3, r.RecordsAffected);
            }
        }
        catch (Exception e) when (e is NpgsqlException or InvalidOperationException or NotSupportedException or FormatException)
        {
            var pe = e as PostgresException;
            Error(pe != null ? PgNumber(pe.SqlState) : 50000, 16, pe?.MessageText ?? e.Message);
            status = 2;
        }
        // The return status after an RPC is only 0 or 1, depending on whether the statement
        // failed, rather than a value returned by a procedure.
        if (rpc) { W.Write((byte)0x79); W.Write(status == 0 ? 0 : 1); Done(0xFE, status, 0, 0); }
        else Done(0xFD, status, 0, 0);
    }

    /// <summary>
    /// Only these four SQLSTATEs get a SQL Server error number (missing table, missing column,
    /// duplicate key, existing object). Every other PostgreSQL error is reported as 50000.
    /// </summary>
    static int PgNumber(string state) => state switch { "42P01" => 208, "42703" => 207, "23505" => 2627, "42P07" => 2714, _ => 50000 };

    static object Text(object v) => v switch
    {
        null => DBNull.Value,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };

    enum Kind { Int, Float, Date, Bit, Text }

    Kind[] ColMetadata(NpgsqlDataReader r, string sql)
    {
        var w = W;
        var kinds = new Kind[r.FieldCount];
        w.Write((byte)0x81); w.Write((ushort)r.FieldCount);
        for (int i = 0; i < r.FieldCount; i++)
        {
            w.Write(0); w.Write((ushort)1); // user type, flags: nullable
            var t = r.GetFieldType(i);
            // Unlike SQL Server, numeric and decimal columns go out as 8-byte float, so digits
            // beyond double precision are lost. Date-only values go out as datetime, and every
            // other type goes out as varchar(8000).
            if (t == typeof(int) || t == typeof(short) || t == typeof(long) || t == typeof(byte))
            { kinds[i] = Kind.Int; w.Write((byte)0x26); w.Write((byte)(t == typeof(short) ? 2 : t == typeof(long) ? 8 : 4)); }
            else if (t == typeof(double) || t == typeof(float) || t == typeof(decimal))
            { kinds[i] = Kind.Float; w.Write((byte)0x6D); w.Write((byte)8); }
            else if (t == typeof(DateTime) || t == typeof(DateOnly))
            { kinds[i] = Kind.Date; w.Write((byte)0x6F); w.Write((byte)8); }
            else if (t == typeof(bool))
            { kinds[i] = Kind.Bit; w.Write((byte)0x68); w.Write((byte)1); }
            else
            { kinds[i] = Kind.Text; w.Write((byte)0xA7); w.Write((ushort)8000); w.Write(Collation); }
            // PostgreSQL folds names to lower case: give them back as the query wrote them.
            string name = r.GetName(i);
            var m = Regex.Match(sql, @"(?<![\w@])" + Regex.Escape(name) + @"(?!\w)", RegexOptions.IgnoreCase);
            BVarchar(w, m.Success ? m.Value : name);
        }
        return kinds;
    }

    void Row(NpgsqlDataReader r, Kind[] kinds)
    {
        var w = W;
        w.Write((byte)0xD1);
        for (int i = 0; i < kinds.Length; i++)
        {
            bool isNull = r.IsDBNull(i);
            if (kinds[i] == Kind.Text)
            {
                if (isNull) { w.Write((ushort)0xFFFF); continue; }
                // Text is sent in code page 1252 and cut to 8000 bytes, where SQL Server would
                // send longer varchar(max) or nvarchar values whole.
                var b = TdsServer.Ansi.GetBytes(Convert.ToString(r.GetValue(i), System.Globalization.CultureInfo.InvariantCulture));
                w.Write((ushort)Math.Min(b.Length, 8000)); w.Write(b, 0, Math.Min(b.Length, 8000));
                continue;
            }
            if (isNull) { w.Write((byte)0); continue; }
            object v = r.GetValue(i);
            switch (kinds[i])
            {
                case Kind.Int:
                    if (v is short s) { w.Write((byte)2); w.Write(s); }
                    else if (v is long l) { w.Write((byte)8); w.Write(l); }
                    else { w.Write((byte)4); w.Write(Convert.ToInt32(v)); }
                    break;
                case Kind.Float: w.Write((byte)8); w.Write(Convert.ToDouble(v)); break;
                case Kind.Bit: w.Write((byte)1); w.Write((bool)v ? (byte)1 : (byte)0); break;
                case Kind.Date:
                    var d = v is DateOnly o ? o.ToDateTime(TimeOnly.MinValue) : (DateTime)v;
                    int days = (d.Date - new DateTime(1900, 1, 1)).Days;
                    long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / 10_000_000);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    w.Write((byte)8); w.Write(days); w.Write((uint)ticks);
                    break;
            }
        }
    }
}
