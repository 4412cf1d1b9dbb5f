// One client connection of the SQL Server stand-in: reads TDS messages, answers the login, and runs
// each statement on its own PostgreSQL connection, sending the results back as TDS tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs one connection. Run reads whole messages, answers PRELOGIN and LOGIN7, and hands SQL
    /// batches and sp_executesql calls to Execute. Execute writes the result sets, row counts and
    /// any error into one TokenWriter, and Send splits it into reply packets of at most 4096 bytes.
    /// The PostgreSQL connection opens only after a successful login and is disposed when the
    /// client goes or a read fails.
    /// </summary>
    internal sealed class TdsSession
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        private const byte TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const int PacketSize = 4096;
        private const int ExecuteSqlProcId = 10;

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly string login, password, postgres;
        private NpgsqlConnection db;

        public TdsSession(TcpClient client, string login, string password, string postgres)
        {
            this.client = client;
            stream = client.GetStream();
            this.login = login;
            this.password = password;
            this.postgres = postgres;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    if (type == PreLogin) Send(PreLoginResponse());
                    else if (type == Login7 && !LogIn(message)) return;
                    else if (type == SqlBatch) Send(Execute(Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)), null, false));
                    else if (type == Rpc) Send(ExecuteRpc(message));
                    else if (type == Attention) Send(new TokenWriter().Done(TokenDone, DoneAttention, 0));
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (db != null) db.Dispose();
                client.Close();
            }
        }

        /// <summary>Reads packets up to the one marked end of message; null when the client has gone.</summary>
        private byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(header)) return null;
                type = header[0];
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(data)) return null;
                message.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        private void Send(TokenWriter tokens)
        {
            byte[] data = tokens.ToArray();
            byte packetId = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 }, 0, 8);
                stream.Write(data, offset, length);
                offset += length;
            } while (offset < data.Length);
        }

        /// <summary>VERSION, ENCRYPTION (not supported, so nothing is encrypted), INSTOPT and MARS.</summary>
        private static TokenWriter PreLoginResponse()
        {
            var options = new[] { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            var tokens = new byte[] { 0x00, 0x01, 0x02, 0x04 };
            var w = new TokenWriter();
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                w.Byte(tokens[i]).BigEndian(offset).BigEndian(options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] option in options) w.Bytes(option);
            return w;
        }

        private static string LoginField(byte[] m, int at, bool obfuscated = false)
        {
            int offset = m[at] | (m[at + 1] << 8), length = (m[at + 2] | (m[at + 3] << 8)) * 2;
            var bytes = new byte[length];
            Array.Copy(m, offset, bytes, 0, length);
            if (obfuscated)
                for (int i = 0; i < length; i++)
                {
                    int b = bytes[i] ^ 0xA5;
                    bytes[i] = (byte)((b << 4) | (b >> 4));
                }
            return Encoding.Unicode.GetString(bytes);
        }

        private bool LogIn(byte[] m)
        {
            string user = LoginField(m, 40), given = LoginField(m, 44, true), database = LoginField(m, 68);
            var w = new TokenWriter();
            if (user != login || given != password)
            {
                Send(w.Error(18456, 14, "Login failed for user '" + user + "'.").Done(TokenDone, DoneError, 0));
                return false;
            }
            db = new NpgsqlConnection(postgres);
            db.Open();
            w.Byte(0xAD).UShort(Encoding.Unicode.GetByteCount("Microsoft SQL Server") + 10).Byte(1).Bytes(new byte[] { 0x74, 0, 0, 0x04 })
                .BVarChar("Microsoft SQL Server").Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            // The packet size is fixed at 4096 and announced whatever size the login asked for,
            // where SQL Server takes the size the client requests.
            w.EnvChange(1, database).EnvChange(4, PacketSize.ToString());
            w.Byte(0xE3).UShort(8).Byte(7).Byte(5).Bytes(TokenWriter.Collation).Byte(0);
            Send(w.Done(TokenDone, 0, 0));
            return true;
        }

        private static int HeadersLength(byte[] m)
        {
            return BitConverter.ToInt32(m, 0);
        }

        /// <summary>Only sp_executesql: the statement, the parameter list, then the parameters.</summary>
        private TokenWriter ExecuteRpc(byte[] m)
        {
            var r = new RpcReader(m, HeadersLength(m));
            int nameLength = r.UShort();
            bool executeSql = nameLength == 0xFFFF ? r.UShort() == ExecuteSqlProcId
                : string.Equals(r.Unicode(nameLength * 2), "sp_executesql", StringComparison.OrdinalIgnoreCase);
            r.UShort();
            var values = new List<KeyValuePair<string, object>>();
            try
            {
                while (!r.End)
                    values.Add(r.Parameter());
            }
            catch (NotSupportedException e)
            {
                return new TokenWriter().Error(50000, 16, e.Message).Done(TokenDoneProc, DoneError, 0);
            }
            if (!executeSql || values.Count == 0)
                return new TokenWriter().Error(2812, 16, "Only sp_executesql is supported.").Done(TokenDoneProc, DoneError, 0);
            return Execute((string)values[0].Value, values.GetRange(Math.Min(2, values.Count), Math.Max(0, values.Count - 2)), true);
        }

        private TokenWriter Execute(string sql, List<KeyValuePair<string, object>> parameters, bool rpc)
        {
            var w = new TokenWriter();
            try
            {
                using (var cmd = new NpgsqlCommand(Translator.Translate(sql), db))
                {
                    foreach (var p in parameters ?? new List<KeyValuePair<string, object>>())
                    {
                        // Text and nulls go untyped so that PostgreSQL types them from their use (citext compares without case).
                        var parameter = p.Value is string || p.Value == null ? new NpgsqlParameter(p.Key, NpgsqlDbType.Unknown) : new NpgsqlParameter { ParameterName = p.Key };
                        parameter.Value = p.Value ?? DBNull.Value;
                        cmd.Parameters.Add(parameter);
                    }
                    using (NpgsqlDataReader rd = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (rd.FieldCount == 0) continue;
                            w.Columns(rd);
                            long rows = 0;
                            for (; rd.Read(); rows++) w.Row(rd);
                            w.Done(rpc ? TokenDoneInProc : TokenDone, DoneMore | DoneCount, rows);
                        } while (rd.NextResult());
                        rd.Close();
                        if (rpc)
                        {
                            if (rd.RecordsAffected >= 0) w.Done(TokenDoneInProc, DoneMore | DoneCount, rd.RecordsAffected);
                            return w.Byte(0x79).Int(0).Done(TokenDoneProc, 0, 0);
                        }
                        return rd.RecordsAffected >= 0 ? w.Done(TokenDone, DoneCount, rd.RecordsAffected) : w.Done(TokenDone, 0, 0);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure goes back as error 50000 with PostgreSQL's message text, not with
                // the number SQL Server would give.
                string message = e is PostgresException pg ? pg.MessageText : e.Message;
                return new TokenWriter().Error(50000, 16, message).Done(rpc ? TokenDoneProc : TokenDone, DoneError, 0);
            }
        }
    }
}
