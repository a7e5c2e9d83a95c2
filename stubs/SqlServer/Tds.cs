// Протокол TDS 7.4 (MS-TDS) в той мере, в какой им пользуется System.Data.SqlClient:
// PRELOGIN (без TLS), LOGIN7, SQL-пакеты, RPC sp_executesql (запросы с параметрами); ответы COLMETADATA/ROW/DONE/ERROR.
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStub;

public sealed class TdsConnection
{
    readonly Socket sock;
    readonly Engine engine;
    int packetSize = 4096;
    Session session;

    public TdsConnection(Socket sock, Engine engine) { this.sock = sock; this.engine = engine; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, data) = ReadMessage();
                if (data == null) break;
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: if (!Login(data)) return; break;
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    case 0x06: Send(Done(0x0020, 0)); break;
                    default: Send(Error(new SqlError(50000, $"Unsupported TDS packet type {type}."), 20), Done(0x0002, 0)); break;
                }
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        finally
        {
            session?.Dispose();
            sock.Close();
        }
    }

    (int, byte[]) ReadMessage()
    {
        var ms = new MemoryStream();
        int type = 0;
        while (true)
        {
            var head = ReadExact(8);
            if (head == null) return (0, null);
            type = head[0];
            int len = BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2));
            var body = ReadExact(len - 8);
            if (body == null) return (0, null);
            ms.Write(body);
            if ((head[1] & 0x01) != 0) return (type, ms.ToArray());
        }
    }

    byte[] ReadExact(int n)
    {
        var buf = new byte[n];
        int got = 0;
        while (got < n)
        {
            int k = sock.Receive(buf, got, n - got, SocketFlags.None);
            if (k == 0) return null;
            got += k;
        }
        return buf;
    }

    void Send(params byte[][] tokens)
    {
        var all = tokens.SelectMany(x => x).ToArray();
        int max = packetSize - 8, off = 0, id = 1;
        do
        {
            int n = Math.Min(max, all.Length - off);
            var pkt = new byte[n + 8];
            pkt[0] = 0x04;
            pkt[1] = (byte)(off + n >= all.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(4), (ushort)(session?.Spid ?? 0));
            pkt[6] = (byte)id++;
            Array.Copy(all, off, pkt, 8, n);
            sock.Send(pkt);
            off += n;
        } while (off < all.Length);
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS
        var opts = new (byte tok, byte[] data)[]
        {
            (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
            (0x01, new byte[] { 0x02 }),
            (0x02, new byte[] { 0x00 }),
            (0x03, new byte[4]),
            (0x04, new byte[] { 0x00 })
        };
        var ms = new MemoryStream();
        int offset = opts.Length * 5 + 1;
        foreach (var (tok, d) in opts)
        {
            ms.WriteByte(tok);
            ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
            ms.WriteByte((byte)(d.Length >> 8)); ms.WriteByte((byte)d.Length);
            offset += d.Length;
        }
        ms.WriteByte(0xFF);
        foreach (var (_, d) in opts) ms.Write(d);
        Send(ms.ToArray());
    }

    static string Field(byte[] d, int at)
    {
        int off = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at));
        int len = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at + 2));
        return Encoding.Unicode.GetString(d, off, len * 2);
    }

    bool Login(byte[] d)
    {
        int size = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
        if (size >= 512 && size <= 32767) packetSize = size;
        string user = Field(d, 40);
        int poff = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(44)), plen = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(46));
        var pw = new byte[plen * 2];
        for (int i = 0; i < pw.Length; i++)
        {
            int b = d[poff + i] ^ 0xA5;
            pw[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
        }
        string password = Encoding.Unicode.GetString(pw);
        string database = Field(d, 68);
        long? uid = engine.CheckLogin(user, password);
        if (uid == null)
        {
            Send(Error(new SqlError(18456, $"Login failed for user '{user}'."), 14), Done(0x0002, 0));
            return false;
        }
        session = engine.OpenSession(user);
        session.Uid = uid.Value;
        var w = new TokenWriter();
        // An empty database name is reported as budget, and any other name is echoed back without
        // being checked. SQL Server uses the login's default database in the first case and fails
        // the login when the database is unknown.
        w.EnvChange(1, database == "" ? "budget" : database, "master");
        w.Byte(0xE3); w.UShort(8); w.Byte(7); w.Byte(5); w.Bytes(Collation); w.Byte(0);
        w.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
        // LOGINACK: интерфейс SQL, TDS 7.4, имя и версия сервера
        var name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        w.Byte(0xAD); w.UShort((ushort)(1 + 4 + 1 + name.Length + 4));
        w.Byte(1); w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Byte((byte)(name.Length / 2)); w.Bytes(name);
        w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        Send(w.ToArray(), Done(0, 0));
        return true;
    }

    static readonly byte[] Collation = { 0x19, 0x04, 0xD0, 0x00, 0x34 };

    void Batch(byte[] d)
    {
        int headers = d.Length >= 4 ? BinaryPrimitives.ReadInt32LittleEndian(d) : 0;
        if (headers < 4 || headers > d.Length) headers = 0;
        Execute(Encoding.Unicode.GetString(d, headers, d.Length - headers), null, null);
    }

    /// <summary>RPC: sp_executesql (ProcID 10) с текстом, объявлением параметров и их значениями</summary>
    void Rpc(byte[] d)
    {
        int p = BinaryPrimitives.ReadInt32LittleEndian(d);
        ushort nameLen = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p));
        // Only sp_executesql can be called by RPC in this stub; SQL Server runs any procedure
        // named in an RPC request.
        if (nameLen != 0xFFFF || BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p + 2)) != 10)
        {
            Send(Error(new SqlError(50000, "Only sp_executesql RPC is supported."), 16), Done(0x0002, 0));
            return;
        }
        p += 6;   // ProcID и OptionFlags
        var pars = new List<(string, object)>();
        while (p < d.Length)
        {
            string name = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
            p += 1 + d[p] * 2 + 1;   // имя и StatusFlags
            pars.Add((name, ParamValue(d, ref p)));
        }
        Execute((string)pars[0].Item2, pars.Count > 1 ? (string)pars[1].Item2 : null, pars.Skip(2).ToList());
    }

    /// <summary>TYPE_INFO и значение параметра RPC</summary>
    static object ParamValue(byte[] d, ref int p)
    {
        byte type = d[p++];
        switch (type)
        {
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:   // (n)varchar, (n)char
                {
                    int max = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p));
                    p += 2 + 5;
                    var enc = type is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1;
                    if (max == 0xFFFF)   // PLP: общая длина, затем куски
                    {
                        long total = BinaryPrimitives.ReadInt64LittleEndian(d.AsSpan(p));
                        p += 8;
                        if (total == -1) return null;
                        var ms = new MemoryStream();
                        for (int n; (n = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(p))) != 0; p += n) { p += 4; ms.Write(d, p, n); }
                        p += 4;
                        return enc.GetString(ms.ToArray());
                    }
                    int len = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p));
                    p += 2;
                    if (len == 0xFFFF) return null;
                    p += len;
                    return enc.GetString(d, p - len, len);
                }
            case 0x26: case 0x68: case 0x6D: case 0x6F:   // intN, bitN, floatN, datetimeN
                {
                    int len = d[p + 1];
                    p += 2 + len;
                    var v = d.AsSpan(p - len, len);
                    if (len == 0) return null;
                    if (type == 0x6D) return len == 8 ? BinaryPrimitives.ReadDoubleLittleEndian(v) : BinaryPrimitives.ReadSingleLittleEndian(v);
                    if (type == 0x6F)
                        return Values.DateText(new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(v)).AddMilliseconds(Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(v.Slice(4)) / 0.3)));
                    return len switch { 1 => (long)v[0], 2 => BinaryPrimitives.ReadInt16LittleEndian(v), 4 => BinaryPrimitives.ReadInt32LittleEndian(v), _ => BinaryPrimitives.ReadInt64LittleEndian(v) };
                }
            case 0x6A: case 0x6C:   // decimalN
                {
                    int scale = d[p + 2], len = d[p + 3];
                    p += 4 + len;
                    if (len == 0) return null;
                    // Decimal parameters become double here and keep only about 15 to 17
                    // significant digits, while SQL Server keeps the exact value.
                    var m = (double)new System.Numerics.BigInteger(d.AsSpan(p - len + 1, len - 1), isUnsigned: true) / Math.Pow(10, scale);
                    return d[p - len] == 0 ? -m : m;
                }
        }
        throw new SqlError(50000, $"Unsupported RPC parameter type 0x{type:X2}.");
    }

    void Execute(string sql, string paramDecl, List<(string, object)> pars)
    {
        var results = new List<ResultSet>();
        SqlError error = null;
        try { session.ExecuteBatch(sql, results, paramDecl, pars); }
        catch (SqlError e) { error = e; }
        catch (Exception e) { error = new SqlError(50000, e.Message); }
        var parts = new List<byte[]>();
        foreach (var rs in results) parts.Add(Result(rs));
        if (error != null)
        {
            Console.Error.WriteLine($"SQL error {error.Number}: {error.Message}\n  in: {sql.Trim()}");
            parts.Add(Error(error, 16));
            parts.Add(Done(0x0002, 0));
        }
        else parts.Add(Done(0, 0));
        Send(parts.ToArray());
    }

    static byte[] Done(ushort status, long count)
    {
        var w = new TokenWriter();
        w.Byte(0xFD); w.UShort(status); w.UShort(0xC1); w.Long(count);
        return w.ToArray();
    }

    static byte[] Error(SqlError e, byte severity)
    {
        var w = new TokenWriter();
        var msg = Encoding.Unicode.GetBytes(e.Message);
        // The server name in every error is fixed as localhost, unlike SQL Server, which sends its
        // own name.
        var server = Encoding.Unicode.GetBytes("localhost");
        var proc = Encoding.Unicode.GetBytes(e.Proc ?? "");
        w.Byte(0xAA);
        w.UShort((ushort)(4 + 1 + 1 + 2 + msg.Length + 1 + server.Length + 1 + proc.Length + 4));
        w.Int(e.Number); w.Byte(1); w.Byte(severity);
        w.UShort((ushort)(msg.Length / 2)); w.Bytes(msg);
        w.Byte((byte)(server.Length / 2)); w.Bytes(server);
        w.Byte((byte)(proc.Length / 2)); w.Bytes(proc);
        w.Int(1);
        return w.ToArray();
    }

    /// <summary>COLMETADATA, ROW ..., DONE для одного набора</summary>
    static byte[] Result(ResultSet rs)
    {
        var w = new TokenWriter();
        int n = rs.Names.Count;
        var kinds = new string[n];
        var scales = new int[n];
        var plp = new bool[n];
        w.Byte(0x81); w.UShort((ushort)n);
        for (int i = 0; i < n; i++)
        {
            var t = rs.Types[i];
            // Column types are narrowed: smallint and tinyint are sent as 4-byte int, real as
            // 8-byte float, date and datetime2 as datetime, money as decimal(38), and anything
            // else as nvarchar. SQL Server sends each column's declared type.
            kinds[i] = t.Name switch
            {
                "int" or "smallint" or "tinyint" => "int", "bigint" => "bigint", "bit" => "bit",
                "decimal" or "numeric" or "money" or "smallmoney" => "decimal", "float" or "real" => "float",
                "datetime" or "smalldatetime" or "date" or "datetime2" => "datetime", _ => "nvarchar"
            };
            w.Int(0); w.UShort(0x0009);   // UserType, Flags: nullable, updateable unknown
            switch (kinds[i])
            {
                case "int": w.Byte(0x26); w.Byte(4); break;
                case "bigint": w.Byte(0x26); w.Byte(8); break;
                case "bit": w.Byte(0x68); w.Byte(1); break;
                case "float": w.Byte(0x6D); w.Byte(8); break;
                case "datetime": w.Byte(0x6F); w.Byte(8); break;
                case "decimal":
                    scales[i] = t.Scale >= 0 ? t.Scale : ScaleOf(rs, i);
                    w.Byte(0x6A); w.Byte(17); w.Byte(38); w.Byte((byte)scales[i]);
                    break;
                default:
                    plp[i] = rs.Rows.Any(r => r[i] != null && Values.ToText(r[i]).Length > 4000);
                    w.Byte(0xE7); w.UShort(plp[i] ? (ushort)0xFFFF : (ushort)8000); w.Bytes(Collation);
                    break;
            }
            var cname = Encoding.Unicode.GetBytes(rs.Names[i] ?? "");
            w.Byte((byte)(cname.Length / 2)); w.Bytes(cname);
        }
        foreach (var row in rs.Rows)
        {
            w.Byte(0xD1);
            for (int i = 0; i < n; i++) WriteValue(w, kinds[i], scales[i], plp[i], row[i]);
        }
        w.Byte(0xFD); w.UShort(0x0011); w.UShort(0xC1); w.Long(rs.Rows.Count);
        return w.ToArray();
    }

    static int ScaleOf(ResultSet rs, int col)
    {
        int scale = 2;
        foreach (var r in rs.Rows)
            if (r[col] is double d)
            {
                var s = Math.Round(d, 6).ToString("0.######", CultureInfo.InvariantCulture);
                int dot = s.IndexOf('.');
                if (dot >= 0) scale = Math.Max(scale, s.Length - dot - 1);
            }
        return scale;
    }

    static void WriteValue(TokenWriter w, string kind, int scale, bool plp, object v)
    {
        if (v == null)
        {
            if (kind == "nvarchar") { if (plp) w.Long(-1); else w.UShort(0xFFFF); }
            else w.Byte(0);
            return;
        }
        switch (kind)
        {
            case "int": w.Byte(4); w.Int((int)(long)Values.ToNumber(v, true, "int")); return;
            case "bigint": w.Byte(8); w.Long((long)Values.ToNumber(v, true, "bigint")); return;
            case "bit": w.Byte(1); w.Byte(Values.Truth(v) ? (byte)1 : (byte)0); return;
            case "float": w.Byte(8); w.Bytes(BitConverter.GetBytes(System.Convert.ToDouble(Values.ToNumber(v, false, "float"), CultureInfo.InvariantCulture))); return;
            case "datetime":
                {
                    var d = Values.ToDate(v);
                    var days = (int)(d.Date - new DateTime(1900, 1, 1)).TotalDays;
                    var ticks = (uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                    w.Byte(8); w.Int(days); w.Int((int)ticks);
                    return;
                }
            case "decimal":
                {
                    decimal m = System.Convert.ToDecimal(Values.ToNumber(v, false, "decimal"), CultureInfo.InvariantCulture);
                    var scaled = new System.Numerics.BigInteger(Math.Round(Math.Abs(m) * (decimal)Math.Pow(10, scale), 0, MidpointRounding.AwayFromZero));
                    var bytes = new byte[16];
                    scaled.TryWriteBytes(bytes, out _, isUnsigned: true);
                    w.Byte(17); w.Byte(m < 0 ? (byte)0 : (byte)1); w.Bytes(bytes);
                    return;
                }
            default:
                {
                    var b = Encoding.Unicode.GetBytes(Values.ToText(v));
                    if (plp)
                    {
                        w.Long(b.Length);
                        if (b.Length > 0) { w.Int(b.Length); w.Bytes(b); }
                        w.Int(0);
                    }
                    else { w.UShort((ushort)b.Length); w.Bytes(b); }
                    return;
                }
        }
    }
}

sealed class TokenWriter
{
    readonly MemoryStream ms = new();
    public void Byte(byte b) => ms.WriteByte(b);
    public void Bytes(byte[] b) => ms.Write(b);
    public void UShort(ushort v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, v); ms.Write(s); }
    public void Int(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); ms.Write(s); }
    public void Long(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); ms.Write(s); }
    public byte[] ToArray() => ms.ToArray();

    public void EnvChange(byte type, string nv, string ov)
    {
        var a = Encoding.Unicode.GetBytes(nv); var b = Encoding.Unicode.GetBytes(ov);
        Byte(0xE3); UShort((ushort)(1 + 1 + a.Length + 1 + b.Length)); Byte(type);
        Byte((byte)(a.Length / 2)); Bytes(a); Byte((byte)(b.Length / 2)); Bytes(b);
    }
}
