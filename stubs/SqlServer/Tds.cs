// Stand-in for SQL Server for Back end's tests and runs, relaying to MariaDB.
// TDS wire helpers: a reader over one request message, a writer of response tokens, and TdsType,
// which reads parameter values and writes column and output values (int, bigint, bit, datetime,
// decimal, nvarchar).
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Reads little-endian TDS fields from one request message.</summary>
    internal sealed class TdsReader
    {
        private readonly byte[] data;
        public int Pos;

        public TdsReader(byte[] data) { this.data = data; }

        public bool More => Pos < data.Length;
        public byte U8() => data[Pos++];
        public byte[] Bytes(int n) { Pos += n; return data[(Pos - n)..Pos]; }
        public ushort U16() => BitConverter.ToUInt16(Bytes(2));
        public int I32() => BitConverter.ToInt32(Bytes(4));
        public long I64() => BitConverter.ToInt64(Bytes(8));
        public string UString(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
        public string BString() => UString(U8());
        public string Rest() => UString((data.Length - Pos) / 2);

        /// <summary>Skips ALL_HEADERS (its transaction descriptor: one transaction per connection here).</summary>
        public void SkipAllHeaders() => Pos += BitConverter.ToInt32(data, Pos);

        /// <summary>A LOGIN7 string: its offset and character count are stored at <paramref name="at"/>.</summary>
        public string Field(int at)
        {
            Pos = at;
            int offset = U16(), chars = U16();
            Pos = offset;
            return UString(chars);
        }
    }

    /// <summary>Collects response tokens; the session sends them split into packets.</summary>
    internal sealed class TdsWriter : MemoryStream
    {
        // DONE status bits
        public const int DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttention = 0x20;

        public void U8(int v) => WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void I32(int v) => Raw(BitConverter.GetBytes(v));
        public void I64(long v) => Raw(BitConverter.GetBytes(v));
        public void Raw(byte[] b) => Write(b, 0, b.Length);
        public void BString(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

        /// <summary>DONE, DONEPROC or DONEINPROC; a row count of -1 is none.</summary>
        public void Done(byte token, int status, long rows = -1, int curCmd = 0)
        {
            U8(token); U16(status | (rows >= 0 ? DoneCount : 0)); U16(curCmd); I64(Math.Max(rows, 0));
        }

        /// <summary>ERROR token: number 50000, class 16 (SqlClient throws SqlException with this message).</summary>
        public void Error(string message)
        {
            const string server = "SqlServerStandIn";
            U8(0xAA); U16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            I32(50000); U8(1); U8(16);
            U16(message.Length); Raw(Encoding.Unicode.GetBytes(message));
            BString(server); BString("");   // server, procedure
            I32(1);                         // line
        }

        /// <summary>ENVCHANGE with string values (database).</summary>
        public void EnvChange(int type, string newValue, string oldValue)
        {
            U8(0xE3); U16(3 + (newValue.Length + oldValue.Length) * 2); U8(type); BString(newValue); BString(oldValue);
        }

        /// <summary>ENVCHANGE with binary values (collation, transaction descriptors, reset acknowledgement).</summary>
        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            U8(0xE3); U16(3 + newValue.Length + oldValue.Length);
            U8(type); U8(newValue.Length); Raw(newValue); U8(oldValue.Length); Raw(oldValue);
        }
    }

    /// <summary>A TDS TYPE_INFO: what SqlClient sent for a parameter, or what we send for a column.</summary>
    internal sealed class TdsType
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
        private const byte IntN = 0x26, BitN = 0x68, DecimalN = 0x6C, DateTimeN = 0x6F, NVarChar = 0xE7;
        private const int Max = 0xFFFF;   // nvarchar(max), sent as PLP

        private readonly byte type, scale;
        private readonly int length;   // in bytes

        private TdsType(byte type, int length, byte scale = 0) { this.type = type; this.length = length; this.scale = scale; }

        /// <summary>The type to send a MariaDB result column as, by the .NET type MySqlConnector reads it as.</summary>
        public static TdsType ForColumn(Type t, int scale) =>
            t == typeof(string) ? new TdsType(NVarChar, Max)
            : t == typeof(int) || t == typeof(ushort) ? new TdsType(IntN, 4)
            : t == typeof(long) || t == typeof(uint) ? new TdsType(IntN, 8)
            : t == typeof(short) || t == typeof(sbyte) ? new TdsType(IntN, 2)
            : t == typeof(byte) ? new TdsType(IntN, 1)
            : t == typeof(bool) ? new TdsType(BitN, 1)
            : t == typeof(DateTime) ? new TdsType(DateTimeN, 8)
            : t == typeof(decimal) || t == typeof(ulong) ? new TdsType(DecimalN, 17, (byte)Math.Min(scale, 28))
            : throw new NotSupportedException($"result columns of type {t.Name} are not supported by the stand-in");

        /// <summary>Reads a parameter's TYPE_INFO.</summary>
        public static TdsType Read(TdsReader r)
        {
            byte type = r.U8();
            switch (type)
            {
                case IntN: case BitN: case DateTimeN: return new TdsType(type, r.U8());
                case DecimalN: case 0x6A: return new TdsType(DecimalN, 17, r.Bytes(3)[2]);   // length, precision, scale
                case NVarChar:
                    var t = new TdsType(NVarChar, r.U16());
                    r.Bytes(5);   // collation
                    return t;
                default: throw new NotSupportedException($"TDS parameter type 0x{type:X2} is not supported by the stand-in");
            }
        }

        /// <summary>Reads one parameter value of this type; DBNull.Value for NULL.</summary>
        public object ReadValue(TdsReader r)
        {
            if (type == NVarChar)
            {
                byte[] text;
                if (length == Max) text = ReadPlp(r);
                else { int n = r.U16(); text = n == 0xFFFF ? null : r.Bytes(n); }
                return text == null ? DBNull.Value : Encoding.Unicode.GetString(text);
            }
            byte[] b = r.Bytes(r.U8());
            if (b.Length == 0) return DBNull.Value;
            switch (type)
            {
                case IntN: return b.Length == 1 ? (object)b[0] : b.Length == 2 ? BitConverter.ToInt16(b) : b.Length == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
                case BitN: return b[0] != 0;
                case DateTimeN:   // days since 1900 and 1/300 s
                    return SqlEpoch.AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                default:          // decimal: sign, then the magnitude (up to 96 bits here)
                    Array.Resize(ref b, 13);
                    return new decimal(BitConverter.ToInt32(b, 1), BitConverter.ToInt32(b, 5), BitConverter.ToInt32(b, 9), b[0] == 0, scale);
            }
        }

        /// <summary>A PLP body: total length (all ones for NULL), chunks, a zero-length terminator.</summary>
        private static byte[] ReadPlp(TdsReader r)
        {
            if (r.I64() == -1) return null;
            var body = new MemoryStream();
            for (int n = r.I32(); n != 0; n = r.I32()) body.Write(r.Bytes(n));
            return body.ToArray();
        }

        /// <summary>Writes this TYPE_INFO (after the user type and flags).</summary>
        public void WriteInfo(TdsWriter w)
        {
            w.U8(type);
            if (type == NVarChar) { w.U16(length); w.Raw(Collation); }
            else { w.U8(length); if (type == DecimalN) { w.U8(38); w.U8(scale); } }
        }

        /// <summary>Writes one value (DBNull as NULL), converting it to this type.</summary>
        public void WriteValue(TdsWriter w, object value)
        {
            if (type == NVarChar)
            {
                byte[] b = value is null or DBNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                if (length != Max) { w.U16(b?.Length ?? 0xFFFF); w.Raw(b ?? Array.Empty<byte>()); return; }
                w.I64(b?.Length ?? -1);   // PLP: total length, one chunk, terminator
                if (b == null) return;
                if (b.Length > 0) { w.I32(b.Length); w.Raw(b); }
                w.I32(0);
                return;
            }
            if (value is null or DBNull) { w.U8(0); return; }
            w.U8(length);
            switch (type)
            {
                case IntN:
                    long n = Convert.ToInt64(value);
                    for (int i = 0; i < length; i++) w.U8((int)(n >> (8 * i)));
                    break;
                case BitN: w.U8(Convert.ToBoolean(value) ? 1 : 0); break;
                case DateTimeN:
                    DateTime t = Convert.ToDateTime(value);
                    long ticks = (long)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3);
                    bool nextDay = ticks == 300 * 86400;
                    w.I32((t.Date - SqlEpoch).Days + (nextDay ? 1 : 0)); w.I32(nextDay ? 0 : (int)ticks);
                    break;
                default:   // decimal(38, scale): sign, then 128 bits of magnitude
                    decimal d = Math.Round(Convert.ToDecimal(value), scale) + new decimal(0, 0, 0, false, scale);   // exactly that scale
                    int[] bits = decimal.GetBits(d);
                    w.U8(d < 0 ? 0 : 1); w.I32(bits[0]); w.I32(bits[1]); w.I32(bits[2]); w.I32(0);
                    break;
            }
        }
    }
}
