// Stand-in for SQL Server for Back end's tests and runs, relaying to MariaDB.
// TDS wire helpers: a reader over one request message, a writer of response tokens,
// and TdsType, which decodes parameter values and encodes column / return values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Reads little-endian TDS fields from one request message.</summary>
    internal sealed class TdsReader
    {
        private readonly byte[] data;
        public int Pos;

        public TdsReader(byte[] data, int pos = 0) { this.data = data; Pos = pos; }

        public bool More => Pos < data.Length;
        public byte Peek() => data[Pos];
        public byte U8() => data[Pos++];
        public ushort U16() { ushort v = BitConverter.ToUInt16(data, Pos); Pos += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(data, Pos); Pos += 4; return v; }
        public long I64() { long v = BitConverter.ToInt64(data, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { byte[] b = new byte[n]; Array.Copy(data, Pos, b, 0, n); Pos += n; return b; }
        public string UString(int chars) { string s = Encoding.Unicode.GetString(data, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BString() => UString(U8());
        public int Remaining => data.Length - Pos;

        /// <summary>A LOGIN7 string: offset and character count stored at <paramref name="at"/>.</summary>
        public string Field(int at)
        {
            Pos = at;
            int offset = U16(), chars = U16();
            Pos = offset;
            return UString(chars);
        }

        /// <summary>Skips the ALL_HEADERS block (the transaction descriptor: one transaction per connection here).</summary>
        public void SkipAllHeaders()
        {
            int total = BitConverter.ToInt32(data, Pos);
            if (total >= 4 && Pos + total <= data.Length) Pos += total;
        }

        /// <summary>Reads a PLP body (8-byte total length, chunks, zero terminator); null for PLP NULL.</summary>
        public byte[] Plp()
        {
            if ((ulong)I64() == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int len = I32(); len != 0; len = I32()) ms.Write(Bytes(len), 0, len);
            return ms.ToArray();
        }
    }

    /// <summary>Collects response tokens; the session sends them split into packets.</summary>
    internal sealed class TdsWriter
    {
        public readonly MemoryStream Buffer = new MemoryStream();

        /// <summary>Writes one whole token or nothing: a failure midway leaves no partial token in the stream.</summary>
        public void Whole(Action write)
        {
            long mark = Buffer.Length;
            try { write(); }
            catch { Buffer.SetLength(mark); throw; }
        }

        public void U8(int v) => Buffer.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void I32(int v) => Raw(BitConverter.GetBytes(v));
        public void I64(long v) => Raw(BitConverter.GetBytes(v));
        public void Raw(byte[] b) => Buffer.Write(b, 0, b.Length);
        public void BString(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

        // DONE (0xFD), DONEPROC (0xFE), DONEINPROC (0xFF) status bits
        public const int DoneFinal = 0, DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;

        public void Done(byte token, int status, long rows = 0, int curCmd = 0)
        {
            U8(token); U16(status); U16(curCmd); I64(rows);
        }

        /// <summary>ERROR token (0xAA); class 16 and up makes SqlClient throw SqlException.</summary>
        public void Error(int number, byte severity, string message, string proc = "")
        {
            byte[] msg = Encoding.Unicode.GetBytes(message), server = Encoding.Unicode.GetBytes("SqlServerStandIn"),
                   procName = Encoding.Unicode.GetBytes(proc);
            U8(0xAA);
            U16(4 + 1 + 1 + 2 + msg.Length + 1 + server.Length + 1 + procName.Length + 4);
            I32(number); U8(1); U8(severity);
            U16(message.Length); Raw(msg);
            U8(server.Length / 2); Raw(server);
            U8(procName.Length / 2); Raw(procName);
            I32(1);
        }

        /// <summary>ENVCHANGE (0xE3) with string values (database, packet size, ...).</summary>
        public void EnvChange(int type, string newValue, string oldValue)
        {
            U8(0xE3); U16(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
            U8(type); BString(newValue); BString(oldValue);
        }

        /// <summary>ENVCHANGE (0xE3) with binary values (collation, transaction descriptors, reset ack).</summary>
        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            U8(0xE3); U16(1 + 1 + newValue.Length + 1 + oldValue.Length);
            U8(type); U8(newValue.Length); Raw(newValue); U8(oldValue.Length); Raw(oldValue);
        }
    }

    /// <summary>A TDS TYPE_INFO: what SqlClient sent for a parameter, or what we send for a column.</summary>
    internal sealed class TdsType
    {
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        // fixed-length types (int, bit, float, datetime, money and their small forms): nullable equivalent and size
        private static readonly Dictionary<byte, (byte Nullable, int Size)> Fixed = new()
        {
            [0x30] = (0x26, 1), [0x34] = (0x26, 2), [0x38] = (0x26, 4), [0x7F] = (0x26, 8), [0x32] = (0x68, 1),
            [0x3B] = (0x6D, 4), [0x3E] = (0x6D, 8), [0x3A] = (0x6F, 4), [0x3D] = (0x6F, 8), [0x7A] = (0x6E, 4), [0x3C] = (0x6E, 8),
        };

        public byte Type;     // TDS type byte
        public int Length;    // max length in bytes; 0xFFFF for (MAX) = PLP
        public byte Precision, Scale;

        private TdsType(byte type, int length, byte precision = 0, byte scale = 0)
        {
            Type = type; Length = length; Precision = precision; Scale = scale;
        }

        private bool IsChar => Type == 0xA7 || Type == 0xAF || Type == 0xE7 || Type == 0xEF || Type == 0x23 || Type == 0x63;
        private bool IsUShortLen => Type == 0xA5 || Type == 0xA7 || Type == 0xAD || Type == 0xAF || Type == 0xE7 || Type == 0xEF;

        // ---- types we send: the nullable variable-length forms ----
        public static TdsType IntN(int bytes) => new TdsType(0x26, bytes);
        public static readonly TdsType BitN = new TdsType(0x68, 1);
        public static TdsType FloatN(int bytes) => new TdsType(0x6D, bytes);
        public static TdsType DecimalN(int precision, int scale) => new TdsType(0x6A, 17, 38, (byte)Math.Min(Math.Max(scale, 0), precision));
        public static readonly TdsType DateTimeN = new TdsType(0x6F, 8);
        public static readonly TdsType TimeN = new TdsType(0x29, 5, 0, 7);
        public static readonly TdsType Guid = new TdsType(0x24, 16);
        public static TdsType NVarChar(int chars) => new TdsType(0xE7, chars > 0 && chars <= 4000 ? chars * 2 : 0xFFFF);
        public static TdsType VarBinary(int bytes) => new TdsType(0xA5, bytes > 0 && bytes <= 8000 ? bytes : 0xFFFF);

        /// <summary>Picks the TDS type for a MariaDB result column by the .NET type MySqlConnector reads it as.</summary>
        public static TdsType ForColumn(Type t, int size, int scale)
        {
            if (t == typeof(bool)) return BitN;
            if (t == typeof(byte)) return IntN(1);
            if (t == typeof(sbyte) || t == typeof(short)) return IntN(2);
            if (t == typeof(ushort) || t == typeof(int)) return IntN(4);
            if (t == typeof(uint) || t == typeof(long)) return IntN(8);
            if (t == typeof(ulong)) return DecimalN(38, 0);
            if (t == typeof(decimal)) return DecimalN(38, scale);
            if (t == typeof(float)) return FloatN(4);
            if (t == typeof(double)) return FloatN(8);
            if (t == typeof(DateTime)) return DateTimeN;
            if (t == typeof(TimeSpan)) return TimeN;
            if (t == typeof(System.Guid)) return Guid;
            if (t == typeof(byte[])) return VarBinary(size);
            return NVarChar(size);
        }

        /// <summary>The type to send an output parameter back as: the one the client declared, in a form we can write.</summary>
        public TdsType ForReturn()
        {
            if (Fixed.TryGetValue(Type, out var f)) return new TdsType(f.Nullable, f.Size).ForReturn();
            switch (Type)
            {
                case 0x6E: return DecimalN(19, 4);   // money as decimal(19,4)
                case 0x6A: case 0x6C: return DecimalN(Precision, Scale);
                case 0x26: case 0x68: case 0x6D: case 0x24: case 0x29: case 0x2A: case 0x28: return this;
                case 0x6F: return DateTimeN;
                case 0xA5: case 0xAD: return VarBinary(Length);
                case 0xE7: case 0xEF: return NVarChar(Length == 0xFFFF ? 0 : Length / 2);
                case 0xA7: case 0xAF: return NVarChar(Length == 0xFFFF ? 0 : Length);
                default: return NVarChar(0);
            }
        }

        // ---- decoding what SqlClient sends in RPC parameters ----

        public static TdsType Read(TdsReader r)
        {
            byte type = r.U8();
            var t = new TdsType(type, 0);
            if (Fixed.ContainsKey(type)) return t;
            switch (type)
            {
                case 0x1F: case 0x28: break;                                         // NULL type; DATEN has no length
                case 0x29: case 0x2A: case 0x2B: t.Scale = r.U8(); break;            // TIMEN, DATETIME2N, DATETIMEOFFSETN
                case 0x6A: case 0x6C: t.Length = r.U8(); t.Precision = r.U8(); t.Scale = r.U8(); break;
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: t.Length = r.U8(); break;
                case 0x22: case 0x23: case 0x63:                                     // IMAGE, TEXT, NTEXT
                    t.Length = r.I32(); if (t.IsChar) r.Bytes(5); break;
                case 0xF1: if (r.U8() != 0) { r.BString(); r.BString(); r.UString(r.U16()); } t.Length = 0xFFFF; break; // XML
                default:
                    if (!t.IsUShortLen) throw new NotSupportedException($"TDS parameter type 0x{type:X2} is not supported by the stand-in");
                    t.Length = r.U16(); if (t.IsChar) r.Bytes(5); break;
            }
            return t;
        }

        /// <summary>Reads one value of this type; DBNull.Value for NULL.</summary>
        public object ReadValue(TdsReader r)
        {
            byte[] b;
            if (Fixed.TryGetValue(Type, out var f)) return Decode(f.Nullable, r.Bytes(f.Size));
            switch (Type)
            {
                case 0x1F: return DBNull.Value;
                case 0x22: case 0x23: case 0x63:
                    int len = r.I32();
                    b = len < 0 ? null : r.Bytes(len); break;
                default:
                    if (Length == 0xFFFF) b = r.Plp();                                             // (MAX) and XML
                    else if (IsUShortLen) { int n = r.U16(); b = n == 0xFFFF ? null : r.Bytes(n); }
                    else { int n = r.U8(); b = n == 0 ? null : r.Bytes(n); }                      // INTN, BITN, ...
                    break;
            }
            return b == null ? DBNull.Value : Decode(Type, b);
        }

        private object Decode(byte type, byte[] b)
        {
            switch (type)
            {
                case 0x26:
                    return b.Length == 1 ? b[0] : b.Length == 2 ? BitConverter.ToInt16(b, 0)
                         : b.Length == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                case 0x68: return b[0] != 0;
                case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b, 0) : (object)BitConverter.ToDouble(b, 0);
                case 0x6E:   // money: 8 bytes high dword first, or smallmoney: 4 bytes; in 1/10000
                    long money = b.Length == 4 ? BitConverter.ToInt32(b, 0)
                               : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4);
                    return money / 10000m;
                case 0x6F:   // datetime: days since 1900 + 1/300 s; smalldatetime: days + minutes
                    if (b.Length == 4) return SqlEpoch.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return SqlEpoch.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
                case 0x24: return new System.Guid(b);
                case 0x6A: case 0x6C:
                    var mag = new BigInteger(b.AsSpan(1), isUnsigned: true);
                    decimal d = (decimal)mag / (decimal)BigInteger.Pow(10, Scale);
                    return b[0] == 1 ? d : -d;
                case 0x28: return DateTime.MinValue.AddDays(Int24(b, 0));
                case 0x29: return TimeSpan.FromTicks(TimeTicks(b, b.Length));
                case 0x2A: return DateTime.MinValue.AddDays(Int24(b, b.Length - 3)).AddTicks(TimeTicks(b, b.Length - 3));
                case 0x2B:
                    var utc = DateTime.MinValue.AddDays(Int24(b, b.Length - 5)).AddTicks(TimeTicks(b, b.Length - 5));
                    var offset = TimeSpan.FromMinutes(BitConverter.ToInt16(b, b.Length - 2));
                    return new DateTimeOffset(utc + offset, offset);
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(b);
                case 0xA7: case 0xAF: case 0x23: return Encoding.Latin1.GetString(b);
                case 0xF1: return Encoding.Unicode.GetString(b).TrimStart('\uFEFF');
                default: return b;  // binary types
            }
        }

        private static int Int24(byte[] b, int at) => b[at] | b[at + 1] << 8 | b[at + 2] << 16;

        /// <summary>Time part of time/datetime2: the first n bytes, in 10^-scale seconds, as .NET ticks.</summary>
        private long TimeTicks(byte[] b, int n)
        {
            long units = 0;
            for (int i = n - 1; i >= 0; i--) units = units << 8 | b[i];
            for (int s = Scale; s < 7; s++) units *= 10;
            return units;
        }

        // ---- encoding what we send ----

        /// <summary>Writes this TYPE_INFO (after the column's user type and flags).</summary>
        public void WriteInfo(TdsWriter w)
        {
            w.U8(Type);
            switch (Type)
            {
                case 0x28: break;
                case 0x29: case 0x2A: w.U8(Scale); break;
                case 0x6A: case 0x6C: w.U8(Length); w.U8(Precision); w.U8(Scale); break;
                case 0xE7: case 0xA5:
                    w.U16(Length);
                    if (Type == 0xE7) w.Raw(DefaultCollation);
                    break;
                default: w.U8(Length); break;
            }
        }

        /// <summary>Writes one value (DBNull/null as NULL), converting it to this type.</summary>
        public void WriteValue(TdsWriter w, object value)
        {
            bool isNull = value == null || value is DBNull;
            if (Type == 0xE7 || Type == 0xA5)
            {
                byte[] b = isNull ? null : Type == 0xA5 ? ToBytes(value) : Encoding.Unicode.GetBytes(ToText(value));
                if (Length != 0xFFFF)
                {
                    if (b == null) { w.U16(0xFFFF); return; }
                    if (b.Length > Length) Array.Resize(ref b, Length);   // truncated to the declared size
                    w.U16(b.Length); w.Raw(b);
                    return;
                }
                if (b == null) { w.I64(-1); return; }                  // PLP NULL
                w.I64(b.Length);
                if (b.Length > 0) { w.I32(b.Length); w.Raw(b); }       // one chunk
                w.I32(0);                                              // terminator
                return;
            }
            if (isNull) { w.U8(0); return; }
            switch (Type)
            {
                case 0x26:
                    long n = Convert.ToInt64(value);
                    w.U8(Length);
                    for (int i = 0; i < Length; i++) w.U8((int)(n >> (8 * i)));
                    break;
                case 0x68: w.U8(1); w.U8(Convert.ToBoolean(value) ? 1 : 0); break;
                case 0x6D:
                    w.U8(Length);
                    w.Raw(Length == 4 ? BitConverter.GetBytes(Convert.ToSingle(value)) : BitConverter.GetBytes(Convert.ToDouble(value)));
                    break;
                case 0x6A: case 0x6C:
                    // mantissa * 10^(Scale - scale of the rounded value)
                    decimal d = Math.Round(Convert.ToDecimal(value), Math.Min((int)Scale, 28));
                    int[] bits = decimal.GetBits(d);
                    BigInteger mag = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
                    mag *= BigInteger.Pow(10, Scale - ((bits[3] >> 16) & 0xFF));
                    byte[] bytes = new byte[16];
                    mag.TryWriteBytes(bytes, out _, isUnsigned: true);
                    w.U8(17); w.U8(d >= 0 ? 1 : 0); w.Raw(bytes);
                    break;
                case 0x6F:
                    DateTime dt = Convert.ToDateTime(value);
                    int days = (dt.Date - SqlEpoch).Days;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    w.U8(8); w.I32(days); w.I32((int)ticks);
                    break;
                case 0x29: case 0x2A: case 0x28:
                    DateTime when = value is TimeSpan ts ? DateTime.MinValue + ts : Convert.ToDateTime(value);
                    int timeBytes = Type == 0x28 ? 0 : Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
                    long units = when.TimeOfDay.Ticks;
                    for (int s = Scale; s < 7; s++) units /= 10;
                    bool withDate = Type != 0x29;
                    w.U8(timeBytes + (withDate ? 3 : 0));
                    for (int i = 0; i < timeBytes; i++) w.U8((int)(units >> (8 * i)));
                    if (withDate) { int dd = (when.Date - DateTime.MinValue).Days; w.U8(dd); w.U8(dd >> 8); w.U8(dd >> 16); }
                    break;
                case 0x24:
                    w.U8(16); w.Raw(value is System.Guid g ? g.ToByteArray() : new System.Guid(ToText(value)).ToByteArray());
                    break;
                default: throw new NotSupportedException($"cannot send TDS type 0x{Type:X2}");
            }
        }

        private static string ToText(object v) =>
            v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, CultureInfo.InvariantCulture);

        private static byte[] ToBytes(object v) =>
            v is byte[] b ? b : v is System.Guid g ? g.ToByteArray() : Encoding.UTF8.GetBytes(ToText(v));
    }
}
