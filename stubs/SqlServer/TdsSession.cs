// Stand-in for SQL Server for Back end's tests and runs, relaying to MariaDB.
// One client connection: answers PRELOGIN and LOGIN7, then relays SQL batches, RPC calls (stored
// procedures and sp_executesql) and transaction requests to this client's own MariaDB connection.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        // packet types, DONE tokens, the size of the packets we send
        private const byte SqlBatch = 1, Rpc = 3, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private const int PacketSize = 4096;

        private readonly TcpClient client;
        private readonly Stream stream;
        private readonly string mariaDb;
        private MySqlConnection db;
        private MySqlTransaction transaction;
        private long transactionCount;   // transaction descriptors

        public TdsSession(TcpClient client, string mariaDb)
        {
            this.client = client;
            stream = client.GetStream();
            this.mariaDb = mariaDb;
        }

        /// <summary>Serves requests until the client disconnects.</summary>
        public void Run()
        {
            try
            {
                while (ReadMessage(out byte type, out int status) is byte[] message)
                {
                    var r = new TdsReader(message);
                    var w = new TdsWriter();
                    if ((status & 0x08) != 0)   // RESETCONNECTION (pool reuse): roll back what the last user left open
                    {
                        transaction?.Dispose();
                        transaction = null;
                        w.EnvChange(18, Array.Empty<byte>(), Array.Empty<byte>());
                    }
                    long start = w.Length;
                    try
                    {
                        switch (type)
                        {
                            case PreLogin: WritePreLogin(w); break;
                            case Login7: Login(r, w); break;
                            case SqlBatch:
                                r.SkipAllHeaders();
                                using (var cmd = new MySqlCommand(r.Rest(), db, transaction)) w.Done(Done, 0, Relay(cmd, w, Done));
                                break;
                            case Rpc: RunRpc(r, w); break;
                            case TransactionManager: RunTransactionRequest(r, w); break;
                            case Attention: w.Done(Done, TdsWriter.DoneAttention); break;   // requests run to completion here
                            default: throw new NotSupportedException($"TDS packet type {type} is not supported by the stand-in");
                        }
                    }
                    catch (Exception e) when (e is not IOException)
                    {
                        if (e is not MySqlException) Console.Error.WriteLine(e);
                        w.SetLength(start);   // no partial results: just the error
                        w.Error(e.Message);
                        w.Done(type == Rpc ? DoneProc : Done, TdsWriter.DoneError);
                    }
                    Send(w);
                    if (db == null && type == Login7) return;   // the login failed
                }
            }
            catch (Exception e) when (e is not IOException) { Console.Error.WriteLine(e); }
            finally
            {
                transaction?.Dispose();
                db?.Dispose();
                client.Dispose();
            }
        }

        /// <summary>Reads one message (packets up to end-of-message); null at end of stream.</summary>
        private byte[] ReadMessage(out byte type, out int status)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = 0; status = 0;
            do
            {
                if (stream.ReadAtLeast(header, 8, throwOnEndOfStream: false) < 8) return null;
                type = header[0];
                status |= header[1];
                var payload = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(payload);
                body.Write(payload);
            } while ((header[1] & 0x01) == 0);   // end of message
            return body.ToArray();
        }

        /// <summary>Sends the collected tokens as one reply message split into packets.</summary>
        private void Send(TdsWriter w)
        {
            byte[] data = w.ToArray();
            int offset = 0;
            for (byte id = 1; ; id++)
            {
                int n = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + n == data.Length;
                var packet = new byte[n + 8];
                packet[0] = 4;   // reply
                packet[1] = (byte)(last ? 0x01 : 0);
                packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
                packet[6] = id;
                Array.Copy(data, offset, packet, 8, n);
                stream.Write(packet);
                offset += n;
                if (last) return;
            }
        }

        private static void WritePreLogin(TdsWriter w)
        {
            // options (token, big-endian offset and length): VERSION 14.0, ENCRYPTION = ENCRYPT_NOT_SUP
            w.Raw(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 14, 0, 0x0C, 0x1C, 0, 0, 2 });
        }

        /// <summary>Accepts any user and password; opens the MariaDB connection on the login's database.</summary>
        private void Login(TdsReader r, TdsWriter w)
        {
            r.Pos = 4;
            byte[] tdsVersion = r.Bytes(4);
            string database = r.Field(68);
            var csb = new MySqlConnectionStringBuilder(mariaDb);
            if (database.Length > 0) csb.Database = database;
            var connection = new MySqlConnection(csb.ConnectionString);
            connection.Open();
            db = connection;

            w.EnvChange(1, csb.Database, "master");
            w.EnvChange(7, TdsType.Collation, Array.Empty<byte>());
            // LOGINACK: interface T-SQL, the client's TDS version (high byte first), program name and version 14.0.3100
            const string program = "Microsoft SQL Server";
            w.U8(0xAD); w.U16(1 + 4 + 1 + program.Length * 2 + 4);
            w.U8(1);
            Array.Reverse(tdsVersion); w.Raw(tdsVersion);
            w.BString(program);
            w.Raw(new byte[] { 14, 0, 0x0C, 0x1C });
            w.Done(Done, 0);
        }

        /// <summary>RPC: a stored procedure, its arguments named or all unnamed (SqlClient calls those @Parameter1,
        /// @Parameter2, ...: they go by position), or sp_executesql (a text command with parameters).</summary>
        private void RunRpc(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            int nameLength = r.U16();
            string name = nameLength != 0xFFFF ? r.UString(nameLength)
                : r.U16() == 10 ? null : throw new NotSupportedException("of the special procedures, the stand-in runs only sp_executesql");
            r.U16();   // option flags
            var args = new List<(string Name, bool Output, TdsType Type, object Value)>();
            while (r.More)
            {
                string argName = r.BString();
                bool output = (r.U8() & 0x01) != 0;
                TdsType type = TdsType.Read(r);
                args.Add((argName, output, type, type.ReadValue(r)));
            }

            using var cmd = new MySqlCommand { Connection = db, Transaction = transaction };
            bool positional = name != null && args.TrueForAll(a => Regex.IsMatch(a.Name, @"^@Parameter\d+$"));
            int first = name == null ? 2 : 0;   // sp_executesql: the statement, the declarations, then the parameters
            if (name == null) cmd.CommandText = (string)args[0].Value;
            else if (positional) cmd.CommandText = $"CALL `{name.Replace("`", "``")}`({string.Join(", ", args.Select((a, k) => "@p" + k))})";
            else
            {
                cmd.CommandText = name;   // MySqlConnector matches the arguments by name and reads OUT / INOUT ones back
                cmd.CommandType = CommandType.StoredProcedure;
            }
            for (int k = first; k < args.Count; k++) cmd.Parameters.AddWithValue(positional ? "@p" + k : args[k].Name, args[k].Value);
            long affected = Relay(cmd, w, DoneInProc);

            w.U8(0x79); w.I32(0);   // RETURNSTATUS 0
            for (int k = first; k < args.Count; k++)
            {
                if (!args[k].Output) continue;
                // RETURNVALUE: ordinal, the name as sent, status, user type, flags, the declared type, the value
                w.U8(0xAC); w.U16(k); w.BString(args[k].Name); w.U8(0x01); w.I32(0); w.U16(0x0001);
                args[k].Type.WriteInfo(w);
                args[k].Type.WriteValue(w, cmd.Parameters[k - first].Value);
            }
            w.Done(DoneProc, 0, affected);
        }

        /// <summary>Sends every result set (COLMETADATA, ROWs, DONE); returns MariaDB's affected row count.</summary>
        private static long Relay(MySqlCommand cmd, TdsWriter w, byte doneToken)
        {
            using MySqlDataReader reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                var schema = reader.GetColumnSchema();
                var types = new TdsType[reader.FieldCount];
                w.U8(0x81); w.U16(types.Length);   // COLMETADATA: every column nullable
                for (int i = 0; i < types.Length; i++)
                {
                    types[i] = TdsType.ForColumn(reader.GetFieldType(i), schema[i].NumericScale ?? 0);
                    w.I32(0); w.U16(0x0001);   // user type, flags
                    types[i].WriteInfo(w);
                    string name = reader.GetName(i);
                    w.BString(name.Length > 128 ? name[..128] : name);
                }
                long rows = 0;
                for (; reader.Read(); rows++)
                {
                    w.U8(0xD1);   // ROW
                    for (int i = 0; i < types.Length; i++) types[i].WriteValue(w, reader.GetValue(i));
                }
                w.Done(doneToken, TdsWriter.DoneMore, rows, 0xC1);   // 0xC1: after a SELECT
            } while (reader.NextResult());
            return reader.RecordsAffected;
        }

        /// <summary>Transaction manager request: begin, commit or roll back (the isolation level and names: the defaults).</summary>
        private void RunTransactionRequest(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            int request = r.U16();
            switch (request)
            {
                case 5:   // TM_BEGIN_XACT
                    transaction = db.BeginTransaction();
                    w.EnvChange(8, BitConverter.GetBytes(++transactionCount), Array.Empty<byte>());
                    break;
                case 7:   // TM_COMMIT_XACT
                case 8:   // TM_ROLLBACK_XACT
                    if (transaction == null) throw new InvalidOperationException("No transaction is open on this connection.");
                    if (request == 7) transaction.Commit(); else transaction.Rollback();
                    transaction.Dispose();
                    transaction = null;
                    w.EnvChange(request == 7 ? 9 : 10, Array.Empty<byte>(), BitConverter.GetBytes(transactionCount));
                    break;
                default: throw new NotSupportedException($"transaction manager request {request} is not supported by the stand-in");
            }
            w.Done(Done, 0);
        }
    }
}
