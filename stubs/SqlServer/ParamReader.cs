// Stand-in for SQL Server: reads one RPC parameter (TYPE_INFO and value, TDS 7.4) into a .NET value.
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace SqlServer;

sealed class ParamReader
{
    readonly byte[] m; int p;
    public ParamReader(byte[] msg, int pos) { m = msg; p = pos; }

    byte B() => m[p++];
    int U16() { int v = BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(p)); p += 2; return v; }
    byte[] Take(int n) { var b = m.AsSpan(p, n).ToArray(); p += n; return b; }

    public object Read(out int end)
    {
        object v = Value(); end = p; return v;
    }

    object Value()
    {
        int t = B();
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: // INTN BITN FLTN DATETIMN GUID
                { B(); int n = B(); return n == 0 ? null : Fixed(t, n); }
            case 0x6A: case 0x6C: // DECIMALN NUMERICN
                {
                    B(); B(); int scale = B(), n = B(); if (n == 0) return null;
                    int sign = B(); var mant = new BigInteger(Take(n - 1), true);
                    var d = (decimal)mant / (decimal)BigInteger.Pow(10, scale); return sign == 0 ? -d : d;
                }
            case 0xE7: case 0xEF: // NVARCHAR NCHAR
                {
                    int max = U16(); p += 5;
                    var b = max == 0xFFFF ? Plp() : Short();
                    return b == null ? null : Encoding.Unicode.GetString(b);
                }
            case 0xA5: { int max = U16(); return max == 0xFFFF ? Plp() : Short(); } // VARBINARY
            // Parameters of any other type, such as varchar, datetime2, date or money, throw
            // NotSupportedException here, while SQL Server accepts them.
            default: throw new NotSupportedException($"parameter type 0x{t:X2}");
        }
    }

    byte[] Short() { int n = U16(); return n == 0xFFFF ? null : Take(n); }

    byte[] Plp()
    {
        ulong total = BinaryPrimitives.ReadUInt64LittleEndian(m.AsSpan(p)); p += 8;
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = (int)BinaryPrimitives.ReadUInt32LittleEndian(m.AsSpan(p))) > 0;) { p += 4; ms.Write(m, p, n); p += n; }
        p += 4; return ms.ToArray();
    }

    object Fixed(int t, int n)
    {
        var s = m.AsSpan(p, n); p += n;
        switch (t)
        {
            case 0x26: return n switch { 1 => (object)(int)s[0], 2 => (int)BinaryPrimitives.ReadInt16LittleEndian(s), 4 => BinaryPrimitives.ReadInt32LittleEndian(s), _ => BinaryPrimitives.ReadInt64LittleEndian(s) };
            case 0x68: return s[0] != 0;
            case 0x6D: return n == 4 ? BinaryPrimitives.ReadSingleLittleEndian(s) : BinaryPrimitives.ReadDoubleLittleEndian(s);
            case 0x24: return new Guid(s);
            default: // DATETIMN
                if (n == 4) return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(s)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(s[2..]));
                return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(s))
                    .AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(s[4..]) * (TimeSpan.TicksPerSecond / 300.0)));
        }
    }
}
