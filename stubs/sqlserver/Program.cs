// Stand-in for Microsoft SQL Server, which can't be had on these machines.
// It listens on 127.0.0.1, speaks the TDS 7.4 protocol as Mono's System.Data.SqlClient uses it
// (PRELOGIN, LOGIN7, SQL batches and sp_executesql RPCs), rewrites the T-SQL it is sent
// (TSql.cs) and runs it on PostgreSQL through Npgsql, answering with TDS result tokens.
// Usage: sqlserver --port N --pg "<Npgsql connection string>" [--schema schema.sql]
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

/// <summary>
/// Accepts TCP clients on loopback and serves each on its own background thread through Sesja,
/// which reads TDS messages and answers logins, batches, sp_executesql calls and transaction
/// requests by running the rewritten SQL on PostgreSQL; Baza prepares the database once, before any
/// client is accepted.
/// </summary>
static class Program
{
    static string pgConn;

    static int Main(string[] args)
    {
        int port = 14330;
        string schema = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--pg") pgConn = args[i + 1];
            else if (args[i] == "--schema") schema = args[i + 1];
        }
        Baza.Przygotuj(pgConn, schema);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start(100);
        Console.WriteLine("sqlserver stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Sesja(client, pgConn).Run()) { IsBackground = true }.Start();
        }
    }
}

static class Baza
{
    // Creates the database named in the connection string when it is missing, then defines
    // the T-SQL built-ins (tsql.sql) and applies the schema (translated from T-SQL) in it.
    public static void Przygotuj(string pgConn, string schema)
    {
        var b = new NpgsqlConnectionStringBuilder(pgConn);
        string db = b.Database;
        b.Database = "postgres";
        bool nowa;
        using (var c = new NpgsqlConnection(b.ConnectionString))
        {
            c.Open();
            using var q = new NpgsqlCommand("select 1 from pg_database where datname=@d", c);
            q.Parameters.AddWithValue("d", db);
            nowa = q.ExecuteScalar() == null;
            if (nowa)
            {
                new NpgsqlCommand("create database \"" + db.Replace("\"", "\"\"") + "\"", c).ExecuteNonQuery();
                // T-SQL's ROUND and the like, defined in public, come before PostgreSQL's own
                new NpgsqlCommand("alter database \"" + db.Replace("\"", "\"\"") + "\" set search_path = public, pg_catalog", c).ExecuteNonQuery();
            }
        }
        if (!nowa) { using var c = new NpgsqlConnection(pgConn); c.Open(); c.ReloadTypes(); TSql.Skale(c); return; }
        try
        {
            using var con = new NpgsqlConnection(pgConn);
            con.Open();
            new NpgsqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tsql.sql")), con).ExecuteNonQuery();
            if (schema != null)
                foreach (var st in TSql.Translate(File.ReadAllText(schema)))
                    new NpgsqlCommand(st.Sql, con).ExecuteNonQuery();
            con.ReloadTypes();
            TSql.Skale(con);
        }
        catch
        {
            using var c = new NpgsqlConnection(b.ConnectionString);
            c.Open();
            new NpgsqlCommand("drop database \"" + db.Replace("\"", "\"\"") + "\"", c).ExecuteNonQuery();
            throw;
        }
    }
}

class Sesja
{
    readonly TcpClient client;
    readonly NetworkStream s;
    readonly string pgConn;
    NpgsqlConnection pg;
    bool inTran; // an explicit transaction is open: each statement runs under a savepoint, so that an error ends only it, as in SQL Server
    int packetSize = 4096;
    byte packetId;

    public Sesja(TcpClient c, string pgConn) { client = c; s = c.GetStream(); this.pgConn = pgConn; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = ReadMessage();
                if (data == null) break;
                // Both reset flags only roll back an open transaction here, while SQL Server also
                // resets the rest of the session state, and with the skip-transaction flag keeps
                // the transaction.
                if ((status & 0x18) != 0 && inTran) { Pg(c => new NpgsqlCommand("rollback", c).ExecuteNonQuery()); inTran = false; } // RESETCONNECTION
                switch (type)
                {
                    case 0x12: Send(0x04, PreloginReply()); break;
                    case 0x10: Send(0x04, Login(data)); break;
                    case 0x01: Send(0x04, Batch(Encoding.Unicode.GetString(data, Skip(data), data.Length - Skip(data)), null)); break;
                    case 0x03: Send(0x04, Rpc(data)); break;
                    case 0x06: Send(0x04, Done(0xFD, 0x20, 0, 0)); break;
                    case 0x0E: Send(0x04, Transaction(data)); break;
                    default: Send(0x04, ErrorAndDone("TDS packet type " + type + " is not handled by the stand-in", 0xFD)); break;
                }
                // the PostgreSQL connection goes back to Npgsql's pool between batches, held only through an open transaction
                if (!inTran && pg != null) { pg.Dispose(); pg = null; }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { pg?.Dispose(); client.Close(); }
    }

    static int Skip(byte[] data) => (int)BitConverter.ToUInt32(data, 0);

    (byte, byte, byte[]) ReadMessage()
    {
        var msg = new MemoryStream();
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            var h = ReadExact(8);
            if (h == null) return (0, 0, null);
            type = h[0];
            if (first) { status = h[1]; first = false; }
            int len = (h[2] << 8) | h[3];
            var body = ReadExact(len - 8);
            if (body == null) return (0, 0, null);
            msg.Write(body);
            if ((h[1] & 0x01) != 0) break;
        }
        return (type, status, msg.ToArray());
    }

    byte[] ReadExact(int n)
    {
        var b = new byte[n];
        int got = 0;
        while (got < n)
        {
            int r = s.Read(b, got, n - got);
            if (r <= 0) return null;
            got += r;
        }
        return b;
    }

    void Send(byte type, byte[] payload)
    {
        int max = packetSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, payload.Length - off);
            bool last = off + n >= payload.Length;
            var h = new byte[] { type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, packetId++, 0 };
            s.Write(h);
            s.Write(payload, off, n);
            off += n;
        } while (off < payload.Length);
        s.Flush();
    }

    /// <summary>
    /// Encryption is always answered as not supported, so the client never switches to TLS, while
    /// SQL Server can negotiate it.
    /// </summary>
    static byte[] PreloginReply()
    {
        // VERSION, ENCRYPTION = NOT_SUP (2), INSTOPT, THREADID, MARS
        byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        var w = new MemoryStream();
        int off = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            w.WriteByte((byte)i); w.WriteByte((byte)(off >> 8)); w.WriteByte((byte)off);
            w.WriteByte((byte)(values[i].Length >> 8)); w.WriteByte((byte)values[i].Length);
            off += values[i].Length;
        }
        w.WriteByte(0xFF);
        foreach (var v in values) w.Write(v);
        return w.ToArray();
    }

    /// <summary>
    /// Only the packet size and database name are read: unlike SQL Server, no user name or password
    /// is checked, and the database is not checked to exist.
    /// </summary>
    byte[] Login(byte[] d)
    {
        int wanted = (int)BitConverter.ToUInt32(d, 8);
        if (wanted >= 512 && wanted <= 32767) packetSize = wanted;
        string database = Field(d, 68);
        var w = new Tds();
        w.EnvChange(1, database, "master");
        w.EnvChangeCollation();
        w.EnvChange(4, packetSize.ToString(), "4096");
        // LOGINACK: interface, TDS 7.4, program name, version
        var ack = new Tds();
        ack.Byte(1); ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); ack.BVarChar("Microsoft SQL Server"); ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.Byte(0xAD); w.UShort(ack.Length); w.Bytes(ack.ToArray());
        w.Bytes(Done(0xFD, 0, 0, 0));
        return w.ToArray();
    }

    static string Field(byte[] d, int at)
    {
        int off = BitConverter.ToUInt16(d, at), len = BitConverter.ToUInt16(d, at + 2);
        return Encoding.Unicode.GetString(d, off, len * 2);
    }

    byte[] Transaction(byte[] d)
    {
        // Begin (5), commit (7), rollback (8): kept as plain statements on this session.
        int req = BitConverter.ToUInt16(d, Skip(d));
        string sql = req == 5 ? "begin" : req == 7 ? "commit" : req == 8 ? "rollback" : null;
        if (sql != null) Pg(c => new NpgsqlCommand(sql, c).ExecuteNonQuery());
        // Requests other than 5, 7 and 8, such as save, get only a DONE here, where SQL Server
        // would act on them.
        inTran = req == 5;
        var w = new Tds();
        if (req == 5) { var e = new Tds(); e.Byte(8); e.Byte(8); e.Bytes(new byte[8]); e.Byte(0); w.Byte(0xE3); w.UShort(e.Length); w.Bytes(e.ToArray()); }
        w.Bytes(Done(0xFD, 0, 0, 0));
        return w.ToArray();
    }

    void Pg(Action<NpgsqlConnection> a)
    {
        if (pg == null) { pg = new NpgsqlConnection(pgConn); pg.Open(); }
        a(pg);
    }

    byte[] Rpc(byte[] d)
    {
        int p = Skip(d);
        int nameLen = BitConverter.ToUInt16(d, p); p += 2;
        string proc;
        if (nameLen == 0xFFFF) { proc = BitConverter.ToUInt16(d, p) == 10 ? "sp_executesql" : "proc" + BitConverter.ToUInt16(d, p); p += 2; }
        else { proc = Encoding.Unicode.GetString(d, p, nameLen * 2); p += nameLen * 2; }
        p += 2; // option flags
        var values = new List<(string name, string literal)>();
        while (p < d.Length)
        {
            int nl = d[p++];
            string name = Encoding.Unicode.GetString(d, p, nl * 2); p += nl * 2;
            p++; // status
            values.Add((name, Params.Read(d, ref p)));
        }
        // Only sp_executesql runs; any other procedure, by name or by number, gets a not-found
        // error, where SQL Server would execute it.
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            return ErrorAndDone("Could not find stored procedure '" + proc + "'.", 0xFE);
        string sql = Params.Unquote(values[0].literal);
        var byName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 2; i < values.Count; i++) byName[values[i].name] = values[i].literal;
        return Batch(sql, byName);
    }

    byte[] Batch(string sql, Dictionary<string, string> parameters)
    {
        var w = new Tds();
        bool rpc = parameters != null;
        byte doneToken = rpc ? (byte)0xFF : (byte)0xFD;
        List<TSql.Statement> statements;
        try { statements = TSql.Translate(sql, parameters); }
        catch (Exception e) { return ErrorAndDone(e.Message, rpc ? (byte)0xFE : (byte)0xFD); }
        try
        {
            // The first failing statement ends the batch here, while SQL Server goes on past many
            // statement-level errors.
            foreach (var st in statements)
            {
                string slowo = st.Sql.Split(' ')[0].ToLowerInvariant();
                bool chroniony = inTran && slowo != "commit" && slowo != "rollback" && slowo != "begin";
                if (chroniony) Pg(c => new NpgsqlCommand("savepoint tsql_st", c).ExecuteNonQuery());
                try
                {
                Pg(c =>
                {
                    using var cmd = new NpgsqlCommand(st.Sql, c);
                    using var r = cmd.ExecuteReader();
                    if (r.FieldCount > 0)
                    {
                        long n = Results.Write(w, r);
                        w.Bytes(Done(doneToken, 0x11, 0xC1, n));
                    }
                    else
                        w.Bytes(Done(doneToken, r.RecordsAffected >= 0 ? 0x11 : 0x01, 0, Math.Max(0, r.RecordsAffected)));
                });
                }
                catch (PostgresException) when (chroniony)
                {
                    Pg(c => new NpgsqlCommand("rollback to savepoint tsql_st", c).ExecuteNonQuery());
                    throw;
                }
                if (slowo == "begin") inTran = true;
                if (slowo == "commit" || slowo == "rollback") inTran = false;
            }
        }
        catch (Exception e)
        {
            string msg = e is PostgresException pe ? pe.MessageText : e.Message;
            Console.Error.WriteLine("stand-in: " + msg + "\n  T-SQL: " + sql);
            w.Bytes(Error(msg));
            w.Bytes(Done(doneToken, 0x03, 0, 0));
        }
        if (rpc) { w.Byte(0x79); w.Int(0); w.Bytes(Done(0xFE, 0, 0, 0)); }
        else w.Bytes(Done(0xFD, 0, 0, 0));
        return w.ToArray();
    }

    static byte[] ErrorAndDone(string msg, byte done)
    {
        var w = new Tds();
        w.Bytes(Error(msg));
        w.Bytes(Done(done, 0x02, 0, 0));
        return w.ToArray();
    }

    static byte[] Error(string msg)
    {
        var e = new Tds();
        // Every error goes out as number 50000, state 1, severity 16, unlike SQL Server, which
        // sends the real error's number and severity.
        e.Int(50000); e.Byte(1); e.Byte(16); e.USVarChar(msg); e.BVarChar("welrotix-standin"); e.BVarChar(""); e.Int(1);
        var w = new Tds();
        w.Byte(0xAA); w.UShort(e.Length); w.Bytes(e.ToArray());
        return w.ToArray();
    }

    static byte[] Done(byte token, int status, int curcmd, long count)
    {
        var w = new Tds();
        w.Byte(token); w.UShort(status); w.UShort(curcmd); w.Long(count);
        return w.ToArray();
    }
}

class Tds
{
    readonly MemoryStream m = new MemoryStream();
    public int Length => (int)m.Length;
    public byte[] ToArray() => m.ToArray();
    public void Byte(int b) => m.WriteByte((byte)b);
    public void Bytes(byte[] b) => m.Write(b);
    public void UShort(int v) => m.Write(BitConverter.GetBytes((ushort)v));
    public void Int(int v) => m.Write(BitConverter.GetBytes(v));
    public void Long(long v) => m.Write(BitConverter.GetBytes(v));
    public void BVarChar(string t) { Byte(t.Length); Bytes(Encoding.Unicode.GetBytes(t)); }
    public void USVarChar(string t) { UShort(t.Length); Bytes(Encoding.Unicode.GetBytes(t)); }
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS

    public void EnvChange(int type, string nowa, string stara)
    {
        var e = new Tds(); e.Byte(type); e.BVarChar(nowa); e.BVarChar(stara);
        Byte(0xE3); UShort(e.Length); Bytes(e.ToArray());
    }

    public void EnvChangeCollation()
    {
        var e = new Tds(); e.Byte(7); e.Byte(5); e.Bytes(Collation); e.Byte(0);
        Byte(0xE3); UShort(e.Length); Bytes(e.ToArray());
    }
}
