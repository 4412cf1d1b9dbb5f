// TDS encoding for the SQL Server stand-in: the tokens it writes and the RPC parameters it reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Builds server-to-client token streams in a growing buffer through chainable little-endian
    /// writers, and parses the parameters of RPC requests. Columns must run before Row for each
    /// result set, since Row encodes each value by the column type that Columns recorded. Unlike
    /// SQL Server, this writer cuts text longer than 4000 characters and sends decimals as float.
    /// </summary>
    internal sealed class TokenWriter
    {
        /// <summary>LCID 0x0409, case-insensitive, sort id 52 (SQL_Latin1_General_CP1_CI_AS).</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly List<Type> columnTypes = new List<Type>();

        public byte[] ToArray() { return buffer.ToArray(); }

        public TokenWriter Byte(int value) { buffer.WriteByte((byte)value); return this; }
        public TokenWriter Bytes(byte[] value) { buffer.Write(value, 0, value.Length); return this; }
        public TokenWriter UShort(int value) { return Bytes(BitConverter.GetBytes((ushort)value)); }
        public TokenWriter Int(int value) { return Bytes(BitConverter.GetBytes(value)); }
        public TokenWriter BigEndian(int value) { return Byte(value >> 8).Byte(value); }
        public TokenWriter BVarChar(string value) { return Byte(value.Length).Bytes(Encoding.Unicode.GetBytes(value)); }
        public TokenWriter UsVarChar(string value) { return UShort(value.Length).Bytes(Encoding.Unicode.GetBytes(value)); }

        public TokenWriter EnvChange(int type, string value)
        {
            return Byte(0xE3).UShort(3 + value.Length * 2).Byte(type).BVarChar(value).Byte(0);
        }

        public TokenWriter Done(byte token, int status, long rows)
        {
            return Byte(token).UShort(status).UShort(0xC1).Bytes(BitConverter.GetBytes(rows));
        }

        public TokenWriter Error(int number, int severity, string message)
        {
            // Error tokens here carry line number 1 and empty server and procedure names, where
            // SQL Server fills in its server name and the line of the batch.
            var body = new TokenWriter().Int(number).Byte(1).Byte(severity).UsVarChar(message).BVarChar("").BVarChar("").Int(1).ToArray();
            return Byte(0xAA).UShort(body.Length).Bytes(body);
        }

        /// <summary>COLMETADATA typed as SQL Server types them: bit, int, bigint, datetime, float, nvarchar(4000).</summary>
        public TokenWriter Columns(NpgsqlDataReader rd)
        {
            columnTypes.Clear();
            Byte(0x81).UShort(rd.FieldCount);
            for (int i = 0; i < rd.FieldCount; i++)
            {
                Type type = rd.GetFieldType(i);
                columnTypes.Add(type);
                Int(0).UShort(1);
                if (type == typeof(bool)) Byte(0x68).Byte(1);
                else if (type == typeof(short) || type == typeof(int)) Byte(0x26).Byte(4);
                else if (type == typeof(long)) Byte(0x26).Byte(8);
                else if (type == typeof(DateTime)) Byte(0x6F).Byte(8);
                else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal)) Byte(0x6D).Byte(8);
                else Byte(0xE7).UShort(8000).Bytes(Collation);
                BVarChar(rd.GetName(i));
            }
            return this;
        }

        public TokenWriter Row(NpgsqlDataReader rd)
        {
            Byte(0xD1);
            for (int i = 0; i < rd.FieldCount; i++)
            {
                Type type = columnTypes[i];
                bool isNull = rd.IsDBNull(i);
                if (type == typeof(bool)) { if (isNull) Byte(0); else Byte(1).Byte(rd.GetBoolean(i) ? 1 : 0); }
                else if (type == typeof(short) || type == typeof(int)) { if (isNull) Byte(0); else Byte(4).Int(Convert.ToInt32(rd.GetValue(i))); }
                else if (type == typeof(long)) { if (isNull) Byte(0); else Byte(8).Bytes(BitConverter.GetBytes(rd.GetInt64(i))); }
                else if (type == typeof(DateTime))
                {
                    if (isNull) { Byte(0); continue; }
                    TimeSpan since = rd.GetDateTime(i) - SqlEpoch;
                    Byte(8).Int((int)Math.Floor(since.TotalDays)).Int((int)Math.Round((since - TimeSpan.FromDays(Math.Floor(since.TotalDays))).TotalMilliseconds * 0.3));
                }
                else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                {
                    if (isNull) Byte(0); else Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(rd.GetValue(i))));
                }
                else if (isNull) UShort(0xFFFF);
                else
                {
                    string text = Convert.ToString(rd.GetValue(i));
                    if (text.Length > 4000) text = text.Substring(0, 4000);
                    UShort(text.Length * 2).Bytes(Encoding.Unicode.GetBytes(text));
                }
            }
            return this;
        }
    }

    /// <summary>Reads an RPC request: names and values of int, bit and (n)(var)char parameters.</summary>
    internal sealed class RpcReader
    {
        private readonly byte[] m;
        private int pos;

        public RpcReader(byte[] message, int start)
        {
            m = message;
            pos = start;
        }

        public bool End { get { return pos >= m.Length; } }

        public int UShort()
        {
            pos += 2;
            return BitConverter.ToUInt16(m, pos - 2);
        }

        public string Unicode(int bytes)
        {
            pos += bytes;
            return Encoding.Unicode.GetString(m, pos - bytes, bytes);
        }

        public KeyValuePair<string, object> Parameter()
        {
            string name = Unicode(m[pos++] * 2);
            pos++; // status flags
            byte type = m[pos++];
            object value;
            if (type == 0x26 || type == 0x68)
            {
                pos++; // maximum length
                int length = m[pos++];
                value = length == 0 ? null
                    : type == 0x68 ? (object)(m[pos] != 0)
                    : length == 8 ? BitConverter.ToInt64(m, pos) : length == 4 ? BitConverter.ToInt32(m, pos)
                    : length == 2 ? (object)BitConverter.ToInt16(m, pos) : m[pos];
                pos += length;
            }
            else if (type == 0xE7 || type == 0xEF || type == 0xA7 || type == 0xAF)
            {
                if (UShort() == 0xFFFF) throw new NotSupportedException("(n)varchar(max) parameters are not supported.");
                pos += 5; // collation
                int length = UShort();
                value = length == 0xFFFF ? null
                    : type == 0xE7 || type == 0xEF ? Unicode(length)
                    : Encoding.Latin1.GetString(m, (pos += length) - length, length);
            }
            else
            {
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
            return new KeyValuePair<string, object>(name, value);
        }
    }
}
