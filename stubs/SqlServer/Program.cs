// Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1 that hands every statement to PostgreSQL.
// Only what the page's SqlClient sends: PRELOGIN, LOGIN7 (no encryption, credentials not checked),
// SQL batches, sp_executesql and stored procedures (PostgreSQL functions called with named arguments).
// Usage: SqlServer <port> <PostgreSQL connection string>
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new TdsSession(client, args[1]).Run()) { IsBackground = true }.Start();
}

class TdsSession(TcpClient client, string postgres)
{
    const int PacketSize = 4096;
    const byte TabularResult = 0x04;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly NetworkStream stream = client.GetStream();
    NpgsqlConnection? db;

    public void Run()
    {
        try
        {
            while (ReadMessage() is (int type, byte[] body))
            {
                switch (type)
                {
                    case 0x12: Send(Prelogin()); break;
                    case 0x10: Send(Login()); break;
                    case 0x01: Send(Batch(body)); break;
                    // Other packet types get no answer; an attention (cancel) request, which SQL
                    // Server acknowledges, is left unanswered here.
                    case 0x03: Send(Rpc(body)); break;
                }
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("connection closed: " + ex.Message);
        }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    (int, byte[])? ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        int type;
        do
        {
            if (!ReadFull(header)) return null;
            type = header[0];
            var payload = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!ReadFull(payload)) return null;
            body.Write(payload);
        } while ((header[1] & 0x01) == 0);
        return (type, body.ToArray());
    }

    bool ReadFull(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
        {
            n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
        }
        return true;
    }

    void Send(byte[] message)
    {
        byte packetId = 1;
        for (int offset = 0; offset < message.Length || offset == 0; offset += PacketSize - 8)
        {
            int length = Math.Min(PacketSize - 8, message.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = TabularResult;
            packet[1] = (byte)(offset + length >= message.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = packetId++;
            Array.Copy(message, offset, packet, 8, length);
            stream.Write(packet);
            if (length == 0) break;
        }
    }

    static byte[] Prelogin()
    {
        // options: VERSION (6 bytes), ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS; then the terminator
        byte[][] values = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        var message = new List<byte>();
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            message.AddRange(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
            offset += values[i].Length;
        }
        message.Add(0xFF);
        foreach (var value in values) message.AddRange(value);
        return message.ToArray();
    }

    byte[] Login()
    {
        var w = new TokenWriter();
        try
        {
            db = new NpgsqlConnection(postgres);
            db.Open();
        }
        catch (Exception ex)
        {
            // SQL Server reports login failure 18456 with severity 14; Error always writes class
            // 16.
            w.Error(18456, ex.Message);
            w.Done(0xFD, DoneError, 0);
            return w.ToArray();
        }
        var size = Encoding.Unicode.GetBytes(PacketSize.ToString());
        w.Token(0xE3, t => { t.U8(4); t.U8((byte)(size.Length / 2)); t.Bytes(size); t.U8((byte)(size.Length / 2)); t.Bytes(size); });
        w.Token(0xE3, t => { t.U8(7); t.U8((byte)Collation.Length); t.Bytes(Collation); t.U8(0); });
        w.Token(0xAD, t => { t.U8(1); t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); t.BVarchar("SQL Server stand-in"); t.Bytes(new byte[] { 16, 0, 0, 0 }); });
        w.Done(0xFD, 0, 0);
        return w.ToArray();
    }

    static int SkipAllHeaders(byte[] body) => (int)BinaryPrimitives.ReadUInt32LittleEndian(body);

    byte[] Batch(byte[] body)
    {
        int start = SkipAllHeaders(body);
        return Execute(Encoding.Unicode.GetString(body, start, body.Length - start), new List<NpgsqlParameter>(), false);
    }

    byte[] Rpc(byte[] body)
    {
        var r = new TdsReader(body, SkipAllHeaders(body));
        int nameLength = r.U16();
        string procedure = nameLength == 0xFFFF ? "#" + r.U16() : r.Chars(nameLength);
        r.U16(); // option flags
        var values = new List<(string Name, object? Value)>();
        while (!r.End)
        {
            string name = r.Chars(r.U8());
            r.U8(); // status flags
            values.Add((name.TrimStart('@'), r.Value()));
        }

        var parameters = new List<NpgsqlParameter>();
        string sql;
        if (procedure == "#10") // sp_executesql: @stmt, the declarations, then the named parameters
        {
            sql = Convert.ToString(values[0].Value) ?? "";
            for (int i = 2; i < values.Count; i++) parameters.Add(Parameter(values[i].Name, values[i].Value));
        }
        else
        {
            var arguments = new List<string>();
            for (int i = 0; i < values.Count; i++)
            {
                arguments.Add(Identifier(values[i].Name) + " => @p" + i);
                parameters.Add(Parameter("p" + i, values[i].Value));
            }
            sql = "SELECT * FROM " + Identifier(procedure) + "(" + string.Join(", ", arguments) + ")";
        }
        return Execute(sql, parameters, true);
    }

    static string Identifier(string name) => new string(name.Where(c => char.IsLetterOrDigit(c) || c == '_' || c == '.').ToArray()).ToLowerInvariant();

    // Values go as text of the type "unknown", so PostgreSQL gives each the type its place asks for.
    static NpgsqlParameter Parameter(string name, object? value) => new(name, NpgsqlDbType.Unknown)
    {
        Value = value == null ? DBNull.Value : Convert.ToString(value, CultureInfo.InvariantCulture)!
    };

    byte[] Execute(string sql, List<NpgsqlParameter> parameters, bool rpc)
    {
        var w = new TokenWriter();
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        try
        {
            using var cmd = new NpgsqlCommand(sql, db);
            cmd.Parameters.AddRange(parameters.ToArray());
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0)
                {
                    long affected = Math.Max(reader.RecordsAffected, 0);
                    w.Done(done, DoneMore | DoneCount, affected);
                    continue;
                }
                var types = new Type[reader.FieldCount];
                w.Token(0x81, t =>
                {
                    t.U16((ushort)types.Length);
                    for (int i = 0; i < types.Length; i++)
                    {
                        types[i] = reader.GetFieldType(i);
                        t.U32(0);
                        t.U16(0x0001); // nullable
                        t.TypeInfo(types[i]);
                        t.BVarchar(reader.GetName(i));
                    }
                }, false);
                long rows = 0;
                while (reader.Read())
                {
                    w.U8(0xD1);
                    for (int i = 0; i < types.Length; i++) w.Column(types[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
                    rows++;
                }
                w.Done(done, DoneMore | DoneCount, rows);
            } while (reader.NextResult());
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException || ex is FormatException)
        {
            // Every PostgreSQL error goes out as number 50000 rather than SQL Server's own error
            // numbers. Other exceptions reach Run and close the connection, where SQL Server would
            // answer with an error token.
            w.Error(50000, ex.Message);
            w.Done(done, DoneMore | DoneError, 0);
        }
        if (rpc)
        {
            // The return status is always 0; SQL Server sends the value the procedure returns.
            w.Token(0x79, t => t.U32(0), false);
            w.Done(0xFE, 0, 0);
        }
        else
        {
            w.Done(0xFD, 0, 0);
        }
        return w.ToArray();
    }
}

class TdsReader(byte[] data, int position)
{
    public bool End => position >= data.Length;
    public byte U8() => data[position++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(position)); position += 2; return v; }
    public byte[] Take(int n) { var v = data.AsSpan(position, n).ToArray(); position += n; return v; }
    public string Chars(int n) => Encoding.Unicode.GetString(Take(n * 2));

    // A parameter's TYPE_INFO and value: the types SqlClient sends for the page's string, int and double values.
    public object? Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0x26: // INTN
            case 0x6D: // FLTN
            {
                U8();
                int length = U8();
                if (length == 0) return null;
                var bytes = Take(length);
                return type == 0x6D ? BinaryPrimitives.ReadDoubleLittleEndian(bytes) : BinaryPrimitives.ReadInt32LittleEndian(bytes);
            }
            case 0xE7: // NVARCHAR
            {
                int maxLength = U16();
                Take(5); // collation
                if (maxLength != 0xFFFF)
                {
                    int length = U16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(Take(length));
                }
                // PLP (nvarchar(max)): total length, then chunks up to a zero-length one
                ulong total = BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
                if (total == ulong.MaxValue) return null;
                var text = new MemoryStream();
                for (int chunk; (chunk = (int)BinaryPrimitives.ReadUInt32LittleEndian(Take(4))) != 0;) text.Write(Take(chunk));
                return Encoding.Unicode.GetString(text.ToArray());
            }
            default:
                // This exception is thrown while Rpc reads the parameters, outside Execute's
                // catch, so it reaches Run and ends the connection; SQL Server accepts bit,
                // datetime and its other types.
                throw new FormatException("parameter type 0x" + type.ToString("X2") + " is not supported");
        }
    }
}

class TokenWriter
{
    readonly MemoryStream buffer = new();

    public byte[] ToArray() => buffer.ToArray();
    public void U8(byte v) => buffer.WriteByte(v);
    public void U16(ushort v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, v); buffer.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); buffer.Write(b); }
    public void U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); buffer.Write(b); }
    public void Bytes(byte[] v) => buffer.Write(v);
    public void BVarchar(string v) { U8((byte)v.Length); Bytes(Encoding.Unicode.GetBytes(v)); }
    public void UsVarchar(string v) { U16((ushort)v.Length); Bytes(Encoding.Unicode.GetBytes(v)); }

    // A token with a USHORT length before its data (lengthPrefix), or one whose data carries its own length.
    public void Token(byte token, Action<TokenWriter> write, bool lengthPrefix = true)
    {
        U8(token);
        var data = new TokenWriter();
        write(data);
        if (lengthPrefix) U16((ushort)data.buffer.Length);
        Bytes(data.ToArray());
    }

    public void Done(byte token, ushort status, long rows)
    {
        U8(token);
        U16(status);
        U16(0xC1); // the command: SELECT
        U64((ulong)rows);
    }

    public void Error(int number, string message) => Token(0xAA, t =>
    {
        t.U32((uint)number);
        t.U8(1);  // state
        t.U8(16); // class
        t.UsVarchar(message.Length > 4000 ? message[..4000] : message);
        t.BVarchar("SqlServerStandIn");
        t.BVarchar("");
        t.U32(1);
    });

    // The column types of the project's tables: int, numeric and float8 (sent as float), and the rest as nvarchar.
    static int Kind(Type type) =>
        type == typeof(int) ? 1
        : type == typeof(double) || type == typeof(decimal) ? 2
        : 0;

    public void TypeInfo(Type type)
    {
        switch (Kind(type))
        {
            case 1: U8(0x26); U8(4); break;
            case 2: U8(0x6D); U8(8); break;
            default: U8(0xE7); U16(8000); Bytes(TdsSession.Collation); break;
        }
    }

    public void Column(Type type, object? value)
    {
        int kind = Kind(type);
        if (value == null)
        {
            if (kind == 0) U16(0xFFFF); else U8(0);
            return;
        }
        switch (kind)
        {
            case 1: U8(4); U32((uint)(int)value); break;
            case 2:
                U8(8);
                U64((ulong)BitConverter.DoubleToInt64Bits(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                break;
            default:
                var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
                // Longer text is cut to 4000 characters, where SQL Server returns the whole value.
                var bytes = Encoding.Unicode.GetBytes(text.Length > 4000 ? text[..4000] : text);
                U16((ushort)bytes.Length);
                Bytes(bytes);
                break;
        }
    }
}
