// TDS values for the SQL Server stand-in: RPC parameters in, result sets out.
using System.Data.Common;
using System.Globalization;
using System.Numerics;
using System.Text;
using NpgsqlTypes;

static class Params
{
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);

    // Reads one RPC parameter (TYPE_INFO and value) and gives it back as a PostgreSQL literal.
    public static string Read(byte[] d, ref int p)
    {
        byte type = d[p++];
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
            {
                p++; // max length
                int len = d[p++];
                if (len == 0) return "NULL";
                var v = d.AsSpan(p, len).ToArray(); p += len;
                if (type == 0x26) return len == 1 ? v[0].ToString() : len == 2 ? BitConverter.ToInt16(v).ToString() : len == 4 ? BitConverter.ToInt32(v).ToString() : BitConverter.ToInt64(v).ToString();
                if (type == 0x68) return v[0] != 0 ? "1" : "0";
                if (type == 0x6D) return (len == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v)).ToString("R", CultureInfo.InvariantCulture);
                if (type == 0x6F)
                {
                    if (len == 4) return Quote(Epoch.AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2)).ToString("yyyy-MM-dd HH:mm:ss")) + "::timestamp";
                    return Quote(Epoch.AddDays(BitConverter.ToInt32(v)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0)).ToString("yyyy-MM-dd HH:mm:ss.fff")) + "::timestamp";
                }
                if (type == 0x24) return Quote(new Guid(v).ToString());
                return (len == 4 ? BitConverter.ToInt32(v) / 10000m : ((long)BitConverter.ToInt32(v) << 32 | BitConverter.ToUInt32(v, 4)) / 10000m).ToString(CultureInfo.InvariantCulture);
            }
            case 0x6A: case 0x6C:
            {
                p++; p++; int scale = d[p++];
                int len = d[p++];
                if (len == 0) return "NULL";
                bool plus = d[p] == 1;
                var mag = new BigInteger(d.AsSpan(p + 1, len - 1), isUnsigned: true);
                p += len;
                var txt = BigInteger.Abs(mag).ToString().PadLeft(scale + 1, '0');
                if (scale > 0) txt = txt.Insert(txt.Length - scale, ".");
                return (plus ? "" : "-") + txt;
            }
            case 0x30: return d[p++].ToString();
            case 0x32: return d[p++] != 0 ? "1" : "0";
            case 0x34: p += 2; return BitConverter.ToInt16(d, p - 2).ToString();
            case 0x38: p += 4; return BitConverter.ToInt32(d, p - 4).ToString();
            case 0x7F: p += 8; return BitConverter.ToInt64(d, p - 8).ToString();
            case 0x3E: p += 8; return BitConverter.ToDouble(d, p - 8).ToString("R", CultureInfo.InvariantCulture);
            case 0x28:
            {
                int len = d[p++];
                if (len == 0) return "NULL";
                int days = d[p] | d[p + 1] << 8 | d[p + 2] << 16; p += 3;
                return Quote(new DateTime(1, 1, 1).AddDays(days).ToString("yyyy-MM-dd")) + "::date";
            }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
            {
                int max = BitConverter.ToUInt16(d, p); p += 2;
                bool text = type != 0xA5 && type != 0xAD;
                // The collation bytes are skipped, so varchar and text values below are always
                // decoded as Latin-1; SQL Server decodes them with the code page of the
                // parameter's collation.
                if (text) p += 5; // collation
                byte[] v;
                if (max == 0xFFFF)
                {
                    ulong total = BitConverter.ToUInt64(d, p); p += 8;
                    if (total == ulong.MaxValue) return "NULL";
                    var m = new MemoryStream();
                    while (true)
                    {
                        int chunk = (int)BitConverter.ToUInt32(d, p); p += 4;
                        if (chunk == 0) break;
                        m.Write(d, p, chunk); p += chunk;
                    }
                    v = m.ToArray();
                }
                else
                {
                    int len = BitConverter.ToUInt16(d, p); p += 2;
                    if (len == 0xFFFF) return "NULL";
                    v = d.AsSpan(p, len).ToArray(); p += len;
                }
                if (!text) return "'\\x" + Convert.ToHexString(v) + "'::bytea";
                return Quote(type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v));
            }
            // Types not listed here, such as datetime2, time or datetimeoffset, throw, while SQL
            // Server accepts them as RPC parameters.
            default: throw new NotSupportedException("RPC parameter type 0x" + type.ToString("X2") + " is not handled by the stand-in");
        }
    }

    public static string Quote(string s) => "'" + s.Replace("'", "''") + "'";
    public static string Unquote(string lit) => lit.Substring(1, lit.Length - 2).Replace("''", "'");
}

static class Results
{
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);

    enum Kind { Int, BigInt, Decimal, Float, DateTime, Bit, Text, Binary }

    // Writes COLMETADATA and ROW tokens for one PostgreSQL result; returns the number of rows.
    public static long Write(Tds w, DbDataReader r)
    {
        int n = r.FieldCount;
        var kinds = new Kind[n];
        for (int i = 0; i < n; i++) kinds[i] = KindOf(r.GetDataTypeName(i), r.GetFieldType(i));
        var rows = new List<object[]>();
        while (r.Read())
        {
            var row = new object[n];
            for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            rows.Add(row);
        }
        var scale = new int[n];
        var big = new bool[n];
        for (int i = 0; i < n; i++)
            foreach (var row in rows)
            {
                if (row[i] == null) continue;
                if (kinds[i] == Kind.Decimal) scale[i] = Math.Max(scale[i], Math.Min(28, (int)((decimal.GetBits(ToDecimal(row[i]))[3] >> 16) & 0xFF)));
                if (kinds[i] == Kind.Text && Text(row[i]).Length > 4000) big[i] = true;
                if (kinds[i] == Kind.Binary && ((byte[])row[i]).Length > 8000) big[i] = true;
            }
        w.Byte(0x81); w.UShort(n);
        for (int i = 0; i < n; i++)
        {
            w.Int(0); w.UShort(0x0001 | 0x0008); // user type; nullable, updateable unknown
            switch (kinds[i])
            {
                case Kind.Int: w.Byte(0x26); w.Byte(4); break;
                case Kind.BigInt: w.Byte(0x26); w.Byte(8); break;
                case Kind.Float: w.Byte(0x6D); w.Byte(8); break;
                // Date and time-zone-aware results all go out as datetime, with an offset turned
                // into local time; SQL Server describes date and datetimeoffset columns with their
                // own types.
                case Kind.DateTime: w.Byte(0x6F); w.Byte(8); break;
                case Kind.Bit: w.Byte(0x68); w.Byte(1); break;
                case Kind.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(38); w.Byte(scale[i]); break;
                case Kind.Text: w.Byte(0xE7); w.UShort(big[i] ? 0xFFFF : 8000); w.Bytes(Tds.Collation); break;
                case Kind.Binary: w.Byte(0xA5); w.UShort(big[i] ? 0xFFFF : 8000); break;
            }
            w.BVarChar(r.GetName(i));
        }
        foreach (var row in rows)
        {
            w.Byte(0xD1);
            for (int i = 0; i < n; i++) Value(w, kinds[i], row[i], scale[i], big[i]);
        }
        return rows.Count;
    }

    static Kind KindOf(string pgType, Type t)
    {
        if (t == typeof(int) || t == typeof(short) || t == typeof(byte)) return Kind.Int;
        if (t == typeof(long)) return Kind.BigInt;
        if (t == typeof(decimal)) return Kind.Decimal;
        if (t == typeof(double) || t == typeof(float)) return Kind.Float;
        if (t == typeof(DateTime) || t == typeof(DateOnly) || t == typeof(DateTimeOffset)) return Kind.DateTime;
        if (t == typeof(bool)) return Kind.Bit;
        if (t == typeof(byte[])) return Kind.Binary;
        return Kind.Text;
    }

    static decimal ToDecimal(object v) => v is BigInteger b ? (decimal)b : Convert.ToDecimal(v);

    /// <summary>
    /// A TimeSpan goes out as hh:mm:ss text, losing fractions and days; SQL Server sends time
    /// columns as the time type.
    /// </summary>
    static string Text(object v) => v switch
    {
        TimeSpan ts => ts.ToString(@"hh\:mm\:ss"),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture)
    };

    static void Value(Tds w, Kind k, object v, int scale, bool big)
    {
        if (v == null)
        {
            if ((k == Kind.Text || k == Kind.Binary) && big) { w.Long(-1); return; }
            if (k == Kind.Text || k == Kind.Binary) { w.UShort(0xFFFF); return; }
            w.Byte(0); return;
        }
        switch (k)
        {
            case Kind.Int: w.Byte(4); w.Int(Convert.ToInt32(v)); break;
            case Kind.BigInt: w.Byte(8); w.Long(Convert.ToInt64(v)); break;
            case Kind.Float: w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case Kind.Bit: w.Byte(1); w.Byte((bool)v ? 1 : 0); break;
            case Kind.DateTime:
            {
                DateTime dt = v is DateOnly d ? d.ToDateTime(TimeOnly.MinValue) : v is DateTimeOffset o ? o.LocalDateTime : (DateTime)v;
                int days = (int)(dt.Date - Epoch).TotalDays;
                uint ticks = (uint)Math.Round((dt - dt.Date).TotalMilliseconds * 0.3);
                w.Byte(8); w.Int(days); w.Bytes(BitConverter.GetBytes(ticks));
                break;
            }
            case Kind.Decimal:
            {
                decimal m = Math.Round(ToDecimal(v), scale);
                var mag = BigInteger.Parse(Math.Abs(m).ToString("F" + scale, CultureInfo.InvariantCulture).Replace(".", ""));
                var bytes = new byte[16];
                mag.TryWriteBytes(bytes, out _, isUnsigned: true);
                w.Byte(17); w.Byte(m < 0 ? 0 : 1); w.Bytes(bytes);
                break;
            }
            case Kind.Text: Var(w, Encoding.Unicode.GetBytes(Text(v)), big); break;
            case Kind.Binary: Var(w, (byte[])v, big); break;
        }
    }

    static void Var(Tds w, byte[] b, bool big)
    {
        if (!big) { w.UShort(b.Length); w.Bytes(b); return; }
        w.Long(b.Length);
        if (b.Length > 0) { w.Int(b.Length); w.Bytes(b); }
        w.Int(0);
    }
}
