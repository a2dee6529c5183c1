// Stand-in for SQL Server for Back end's tests and runs, relaying to MariaDB.
// One client connection: answers PRELOGIN and LOGIN7, then relays SQL batches, RPC (stored
// procedure) calls and transaction requests to this client's own MariaDB connection.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>An error with a SQL Server error number, sent to the client as an ERROR token.</summary>
    internal sealed class TdsError : Exception
    {
        public readonly int Number;
        public TdsError(int number, string message) : base(message) { Number = number; }
    }

    internal sealed class TdsSession
    {
        // packet types, packet status bits and DONE tokens
        private const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
        private const int StatusEom = 0x01, StatusResetConnection = 0x08;
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private const int CurCmdSelect = 0xC1;

        /// <summary>A MariaDB procedure and its parameters in ORDINAL_POSITION order.</summary>
        private sealed class ProcInfo
        {
            public string Name;
            public readonly List<(string Name, ParameterDirection Direction, string DataType)> Params = new();
            public int IndexOf(string name) => Params.FindIndex(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>One RPC parameter as SqlClient sent it (Output: the fByRefValue flag).</summary>
        private sealed record RpcParam(string Name, bool Output, TdsType Type, object Value);

        private static int lastSpid = 50;

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly string mariaDbConnectionString;
        private readonly bool verbose;
        private readonly int spid = Interlocked.Increment(ref lastSpid);
        private int packetSize = 4096;
        private MySqlConnection db;
        private string loginDatabase;
        private MySqlTransaction transaction;
        private string transactionName = "";
        private long transactionId;
        // procedures by "database.procedure", per client connection so that a reloaded schema is seen by new connections
        private readonly Dictionary<string, ProcInfo> procCache = new(StringComparer.OrdinalIgnoreCase);

        public TdsSession(TcpClient client, string mariaDbConnectionString, bool verbose)
        {
            this.client = client;
            stream = client.GetStream();
            this.mariaDbConnectionString = mariaDbConnectionString;
            this.verbose = verbose;
        }

        public void Close() => client.Close();

        /// <summary>Serves requests until the client disconnects.</summary>
        public void Run()
        {
            try
            {
                byte[] message;
                while ((message = ReadMessage(out byte type, out int status)) != null)
                {
                    var r = new TdsReader(message);
                    var w = new TdsWriter();
                    if ((status & StatusResetConnection) != 0) ResetConnection(w);
                    switch (type)
                    {
                        case PreLogin: WritePreLogin(w); break;
                        case Login7:
                            if (!Login(r, w)) { Send(w); return; }
                            break;
                        case SqlBatch: Guard(w, Done, () => RunBatch(r, w)); break;
                        case Rpc: Guard(w, DoneProc, () => RunRpcs(r, w)); break;
                        case TransactionManager: Guard(w, Done, () => RunTransactionRequest(r, w)); break;
                        case Attention:   // requests run to completion here, so only acknowledge
                            if (verbose) Console.WriteLine($"[spid {spid}] attention");
                            w.Done(Done, TdsWriter.DoneAttn);
                            break;
                        default: Guard(w, Done, () => throw new TdsError(50000, $"TDS packet type {type} is not supported")); break;
                    }
                    Send(w);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine($"[spid {spid}] {e}"); }
            finally
            {
                transaction?.Dispose();
                db?.Dispose();
                client.Close();
                if (verbose) Console.WriteLine($"[spid {spid}] disconnected");
            }
        }

        // ---- packets ----

        /// <summary>Reads one message (packets up to end-of-message); null at end of stream.</summary>
        private byte[] ReadMessage(out byte type, out int status)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = 0; status = 0;
            for (bool first = true; ; first = false)
            {
                if (stream.ReadAtLeast(header, 8, throwOnEndOfStream: false) < 8) return null;
                if (first) { type = header[0]; status = header[1]; }
                var payload = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(payload);
                body.Write(payload);
                if ((header[1] & StatusEom) != 0) return body.ToArray();
            }
        }

        /// <summary>Sends the collected tokens as one reply message split into packets.</summary>
        private void Send(TdsWriter w)
        {
            byte[] data = w.Buffer.ToArray();
            int offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(packetSize - 8, data.Length - offset);
                var packet = new byte[n + 8];
                packet[0] = Reply;
                packet[1] = (byte)(offset + n == data.Length ? StatusEom : 0);
                packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
                packet[4] = (byte)(spid >> 8); packet[5] = (byte)spid;
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, n);
                stream.Write(packet);
                offset += n;
            } while (offset < data.Length);
        }

        // ---- PRELOGIN and LOGIN7 ----

        private static void WritePreLogin(TdsWriter w)
        {
            // options (big-endian offsets): VERSION 14.0, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT ok, MARS off
            byte[] tokens = { 0, 1, 2, 4 };
            byte[][] values = { new byte[] { 14, 0, 0x0C, 0x1C, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                w.U8(tokens[i]); w.U8(offset >> 8); w.U8(offset); w.U8(0); w.U8(values[i].Length);
                offset += values[i].Length;
            }
            w.U8(0xFF);
            foreach (byte[] v in values) w.Raw(v);
        }

        /// <summary>Accepts any user and password; opens the MariaDB connection on the login's database.</summary>
        private bool Login(TdsReader r, TdsWriter w)
        {
            r.Pos = 4;
            uint tdsVersion = (uint)r.I32();
            int requestedSize = r.I32();
            string user = r.Field(40), app = r.Field(48), database = r.Field(68);
            packetSize = requestedSize >= 512 && requestedSize <= 32767 ? requestedSize : 4096;

            var csb = new MySqlConnectionStringBuilder(mariaDbConnectionString) { AllowUserVariables = true, ConvertZeroDateTime = true };
            if (database.Length > 0) csb.Database = database;
            loginDatabase = csb.Database;
            try
            {
                db = new MySqlConnection(csb.ConnectionString);
                db.Open();
            }
            catch (MySqlException e)
            {
                w.Error(4060, 16, $"Cannot open database \"{loginDatabase}\" requested by the login. The login failed. ({e.Message})");
                w.Done(Done, TdsWriter.DoneError);
                return false;
            }
            if (verbose) Console.WriteLine($"[spid {spid}] login user={user} app={app} database={loginDatabase}");

            w.EnvChange(1, loginDatabase, "master");
            w.EnvChange(7, TdsType.DefaultCollation, Array.Empty<byte>());
            // LOGINACK: interface T-SQL, the client's TDS version (high byte first), program name and version 14.0.3100
            const string program = "Microsoft SQL Server";
            w.U8(0xAD); w.U16(1 + 4 + 1 + program.Length * 2 + 4);
            w.U8(1);
            w.U8((int)(tdsVersion >> 24)); w.U8((int)(tdsVersion >> 16)); w.U8((int)(tdsVersion >> 8)); w.U8((int)tdsVersion);
            w.BString(program);
            w.U8(14); w.U8(0); w.U8(0x0C); w.U8(0x1C);
            w.EnvChange(4, packetSize.ToString(), "4096");
            w.Done(Done, TdsWriter.DoneFinal);
            return true;
        }

        /// <summary>Pool reset: roll back an open transaction, go back to the login database, acknowledge.</summary>
        private void ResetConnection(TdsWriter w)
        {
            if (db == null) return;
            if (verbose) Console.WriteLine($"[spid {spid}] reset connection{(transaction != null ? ", rolling back the open transaction" : "")}");
            try
            {
                if (transaction != null) { transaction.Rollback(); EndTransaction(); }
                EnsureOpen();
                if (db.Database != loginDatabase) db.ChangeDatabase(loginDatabase);
            }
            catch (MySqlException e) { Console.Error.WriteLine($"[spid {spid}] reset: {e.Message}"); EndTransaction(); }
            w.EnvChange(18, Array.Empty<byte>(), Array.Empty<byte>());
        }

        private void EnsureOpen()
        {
            if (db.State == ConnectionState.Open) return;
            EndTransaction();
            db.Close();
            db.Open();
        }

        // ---- requests ----

        /// <summary>Runs a request; a failure becomes an ERROR token plus a closing DONE with the error bit.</summary>
        private void Guard(TdsWriter w, byte doneToken, Action action)
        {
            try { action(); }
            catch (Exception e) when (!(e is IOException || e is SocketException))
            {
                WriteError(w, e, "");
                w.Done(doneToken, TdsWriter.DoneError);
            }
        }

        private void WriteError(TdsWriter w, Exception e, string proc)
        {
            if (!(e is MySqlException || e is TdsError)) Console.Error.WriteLine($"[spid {spid}] {e}");
            else if (verbose) Console.WriteLine($"[spid {spid}] error: {e.Message}");
            string message = e.Message.Length > 4000 ? e.Message.Substring(0, 4000) : e.Message;
            w.Error(e is TdsError t ? t.Number : 50000, 16, message, proc);
        }

        /// <summary>SQLBatch: the text goes to MariaDB as it is ("use [db]" is handled here).</summary>
        private void RunBatch(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            string sql = r.UString(r.Remaining / 2);
            if (verbose) Console.WriteLine($"[spid {spid}] batch: {sql}");
            EnsureOpen();
            Match use = Regex.Match(sql, @"^\s*use\s+[\[`""]?([^\]`""\s;]+)[\]`""]?\s*;?\s*$", RegexOptions.IgnoreCase);
            if (use.Success)
            {
                string old = db.Database;
                db.ChangeDatabase(use.Groups[1].Value);
                w.EnvChange(1, db.Database, old);
                w.Done(Done, TdsWriter.DoneFinal);
                return;
            }
            using var cmd = new MySqlCommand(sql, db, transaction);
            int affected = RelayResults(cmd, w, Done);
            w.Done(Done, affected >= 0 ? TdsWriter.DoneCount : 0, Math.Max(affected, 0));
        }

        /// <summary>Sends every result set of the command (COLMETADATA, ROWs, DONE); returns MariaDB's affected row count.</summary>
        private int RelayResults(MySqlCommand cmd, TdsWriter w, byte doneToken)
        {
            using MySqlDataReader reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                TdsType[] types = WriteColumns(reader, w);
                long rows = 0;
                while (reader.Read())
                {
                    w.Whole(() =>
                    {
                        w.U8(0xD1);   // ROW
                        for (int i = 0; i < types.Length; i++) types[i].WriteValue(w, reader.IsDBNull(i) ? null : reader.GetValue(i));
                    });
                    rows++;
                }
                w.Done(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, rows, CurCmdSelect);
            } while (reader.NextResult());
            return reader.RecordsAffected;
        }

        /// <summary>COLMETADATA: every column nullable, typed by what MySqlConnector reads it as.</summary>
        private static TdsType[] WriteColumns(MySqlDataReader reader, TdsWriter w)
        {
            var schema = reader.GetColumnSchema();
            var types = new TdsType[reader.FieldCount];
            w.U8(0x81); w.U16(types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                int size = (int)Math.Min(schema[i].ColumnSize ?? 0, int.MaxValue);
                types[i] = TdsType.ForColumn(reader.GetFieldType(i), size, schema[i].NumericScale ?? 0);
                w.I32(0);          // user type
                w.U16(0x0001);     // flags: nullable
                types[i].WriteInfo(w);
                string name = reader.GetName(i);
                w.BString(name.Length > 128 ? name.Substring(0, 128) : name);
            }
            return types;
        }

        /// <summary>RPC: one or more procedure calls (separated by batch flags).</summary>
        private void RunRpcs(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            while (true)
            {
                ushort nameLength = r.U16();
                string name = nameLength != 0xFFFF ? r.UString(nameLength) : r.U16() == 10 ? "sp_executesql" : "(special procedure)";
                r.U16();   // option flags
                var args = new List<RpcParam>();
                while (r.More && r.Peek() != 0xFF && r.Peek() != 0xFE)
                {
                    string paramName = r.BString();
                    bool output = (r.U8() & 0x01) != 0;
                    TdsType type = TdsType.Read(r);
                    args.Add(new RpcParam(paramName, output, type, type.ReadValue(r)));
                }
                bool more = r.More;
                if (more) r.U8();   // batch flag: another call follows
                int moreBit = more ? TdsWriter.DoneMore : 0;
                if (verbose) Console.WriteLine($"[spid {spid}] rpc: {name}({string.Join(", ", args.ConvertAll(a => $"{a.Name}{(a.Output ? " out" : "")}=[0x{a.Type.Type:X2}/{a.Type.Length}] {Show(a.Value)}"))})");
                try
                {
                    EnsureOpen();
                    if (name == "sp_executesql") ExecuteSql(args, w, moreBit);
                    else CallProcedure(name, args, w, moreBit);
                }
                catch (Exception e) when (!(e is IOException || e is SocketException))
                {
                    WriteError(w, e, name);
                    w.Done(DoneProc, TdsWriter.DoneError | moreBit);
                }
                if (!more) return;
            }
        }

        private static string Show(object v) => v is DBNull ? "NULL" : v is string s ? $"'{(s.Length > 60 ? s.Substring(0, 60) + "..." : s)}' ({v.GetType().Name})" : $"{v} ({v.GetType().Name})";

        /// <summary>Calls the MariaDB procedure of that name: named arguments by name, unnamed ones by position.</summary>
        private void CallProcedure(string name, List<RpcParam> args, TdsWriter w, int moreBit, bool retry = true)
        {
            ProcInfo proc = LookupProc(name);
            var values = new object[proc.Params.Count];
            Array.Fill(values, DBNull.Value);   // MariaDB has no parameter defaults: missing ones are NULL
            var target = new int[args.Count];
            int position = 0;
            for (int k = 0; k < args.Count; k++)
            {
                // SqlClient names unnamed parameters @Parameter1, @Parameter2, ...: those count as positional
                string bare = args[k].Name.TrimStart('@');
                int i = proc.IndexOf(bare);
                if (i < 0 && (bare.Length == 0 || Regex.IsMatch(bare, @"^Parameter\d+$"))) i = position++;
                if (i < 0) throw new TdsError(8145, $"{args[k].Name} is not a parameter for procedure {name}.");
                if (i >= values.Length) throw new TdsError(8144, $"Procedure or function {name} has too many arguments specified.");
                values[i] = Coerce(args[k].Value, proc.Params[i].DataType);
                target[k] = i;
            }

            // CALL proc(...): IN parameters as values, OUT/INOUT ones through session variables read back afterwards
            var sql = new StringBuilder();
            var callArgs = new string[values.Length];
            var outVars = new List<string>();
            using var cmd = new MySqlCommand { Connection = db, Transaction = transaction };
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
                callArgs[i] = "@p" + i;
                if (proc.Params[i].Direction == ParameterDirection.Input) continue;
                callArgs[i] = "@tds_out" + i;
                outVars.Add(callArgs[i]);
                sql.Append($"SET @tds_out{i} = @p{i}; ");
            }
            cmd.CommandText = sql.Append($"CALL `{proc.Name}`({string.Join(", ", callArgs)})").ToString();
            int affected;
            try { affected = RelayResults(cmd, w, DoneInProc); }
            catch (MySqlException e) when ((e.Number == 1318 || e.Number == 1305) && retry)
            {
                // wrong argument count or no such procedure: it changed since we cached it, so read it again
                procCache.Remove(db.Database + "." + proc.Name);
                CallProcedure(name, args, w, moreBit, false);
                return;
            }
            if (outVars.Count > 0)
            {
                using var read = new MySqlCommand("SELECT " + string.Join(", ", outVars), db, transaction);
                using var reader = read.ExecuteReader();
                reader.Read();
                for (int i = 0, o = 0; i < values.Length; i++)
                    if (proc.Params[i].Direction != ParameterDirection.Input) values[i] = reader.GetValue(o++);
            }

            w.U8(0x79); w.I32(0);   // RETURNSTATUS 0
            for (int k = 0; k < args.Count; k++)
            {
                if (!args[k].Output) continue;
                // RETURNVALUE: ordinal, the name as sent (SqlClient matches it to the parameter), the declared type
                TdsType type = args[k].Type.ForReturn();
                object value = values[target[k]];
                w.Whole(() =>
                {
                    w.U8(0xAC); w.U16(k); w.BString(args[k].Name); w.U8(0x01); w.I32(0); w.U16(0x0001);
                    type.WriteInfo(w);
                    type.WriteValue(w, value);
                });
            }
            w.Done(DoneProc, moreBit | (affected >= 0 ? TdsWriter.DoneCount : 0), Math.Max(affected, 0));
        }

        /// <summary>Implicit conversions SQL Server makes and MariaDB would refuse: 'True'/'False' to 1/0 for numeric
        /// parameters, and date strings as SqlClient formats a DateTime given as NVarChar (invariant culture).</summary>
        private static object Coerce(object value, string dataType)
        {
            if (!(value is string s)) return value;
            if (Regex.IsMatch(dataType, "int|bit|bool|decimal") && bool.TryParse(s, out bool b)) return b ? 1 : 0;
            if (Regex.IsMatch(dataType, "date|timestamp") && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)) return d;
            return value;
        }

        /// <summary>Reads a procedure's parameters from information_schema (cached); the name may be [dbo].[Name].</summary>
        private ProcInfo LookupProc(string name)
        {
            string[] parts = name.Split('.');
            string bare = parts[parts.Length - 1].Trim('[', ']', '`', '"');
            string key = db.Database + "." + bare;
            if (procCache.TryGetValue(key, out ProcInfo cached)) return cached;

            var proc = new ProcInfo();
            using (var cmd = new MySqlCommand(
                @"SELECT r.ROUTINE_NAME, p.PARAMETER_NAME, p.PARAMETER_MODE, p.DATA_TYPE
                  FROM information_schema.ROUTINES r
                  LEFT JOIN information_schema.PARAMETERS p
                    ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.SPECIFIC_NAME AND p.ROUTINE_TYPE = 'PROCEDURE'
                  WHERE r.ROUTINE_SCHEMA = DATABASE() AND r.ROUTINE_NAME = @name AND r.ROUTINE_TYPE = 'PROCEDURE'
                  ORDER BY p.ORDINAL_POSITION", db, transaction))
            {
                cmd.Parameters.AddWithValue("@name", bare);
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    proc.Name = reader.GetString(0);
                    if (reader.IsDBNull(1)) continue;   // a procedure without parameters
                    string mode = reader.GetString(2);
                    var direction = mode == "OUT" ? ParameterDirection.Output : mode == "INOUT" ? ParameterDirection.InputOutput : ParameterDirection.Input;
                    proc.Params.Add((reader.GetString(1), direction, reader.GetString(3)));
                }
            }
            if (proc.Name == null) throw new TdsError(2812, $"Could not find stored procedure '{name}'.");
            return procCache[key] = proc;
        }

        /// <summary>sp_executesql (parameterized CommandType.Text): @stmt runs with the rest as @named parameters.</summary>
        private void ExecuteSql(List<RpcParam> args, TdsWriter w, int moreBit)
        {
            using var cmd = new MySqlCommand(Convert.ToString(args[0].Value), db, transaction);
            for (int k = 2; k < args.Count; k++) cmd.Parameters.AddWithValue(args[k].Name, args[k].Value);
            int affected = RelayResults(cmd, w, DoneInProc);
            w.U8(0x79); w.I32(0);   // RETURNSTATUS 0
            w.Done(DoneProc, moreBit | (affected >= 0 ? TdsWriter.DoneCount : 0), Math.Max(affected, 0));
        }

        // ---- transactions ----

        /// <summary>Transaction manager request: begin, commit, rollback (also to a savepoint), save.</summary>
        private void RunTransactionRequest(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            int request = r.U16();
            if (verbose) Console.WriteLine($"[spid {spid}] transaction request {request}");
            EnsureOpen();
            switch (request)
            {
                case 5:   // TM_BEGIN_XACT: isolation level, name
                    Begin(r.U8(), TmName(r), w);
                    break;
                case 7:   // TM_COMMIT_XACT / TM_ROLLBACK_XACT: name, flags (bit 0: begin a new one: isolation level, name)
                case 8:
                    string name = TmName(r);
                    bool beginAgain = r.More && (r.U8() & 0x01) != 0;
                    if (transaction == null)
                        throw new TdsError(request == 7 ? 3902 : 3903,
                            $"The {(request == 7 ? "COMMIT" : "ROLLBACK")} TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    if (request == 8 && name.Length > 0 && name != transactionName)
                    {
                        transaction.Rollback(name);   // back to a savepoint; the transaction stays open
                        break;
                    }
                    if (request == 7) transaction.Commit(); else transaction.Rollback();
                    w.EnvChange(request == 7 ? 9 : 10, Array.Empty<byte>(), Descriptor());
                    EndTransaction();
                    if (beginAgain) Begin(r.U8(), TmName(r), w);
                    break;
                case 9:   // TM_SAVE_XACT: savepoint name
                    if (transaction == null) throw new TdsError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
                    transaction.Save(TmName(r));
                    break;
                default:
                    throw new TdsError(50000, $"Transaction manager request {request} is not supported by the stand-in.");
            }
            w.Done(Done, TdsWriter.DoneFinal);
        }

        private void Begin(int isolation, string name, TdsWriter w)
        {
            if (transaction != null) throw new TdsError(50000, "A transaction is already open on this connection.");
            IsolationLevel level = isolation switch
            {
                1 => IsolationLevel.ReadUncommitted,
                2 => IsolationLevel.ReadCommitted,
                3 => IsolationLevel.RepeatableRead,
                4 => IsolationLevel.Serializable,
                5 => IsolationLevel.Snapshot,
                _ => IsolationLevel.Unspecified,
            };
            transaction = db.BeginTransaction(level);
            transactionName = name;
            transactionId = ((long)spid << 32) | (uint)(transactionId + 1);
            w.EnvChange(8, Descriptor(), Array.Empty<byte>());
        }

        /// <summary>Transaction and savepoint names: SqlClient sends their length in bytes, not characters.</summary>
        private static string TmName(TdsReader r) => r.UString(r.U8() / 2);

        private byte[] Descriptor() => BitConverter.GetBytes(transactionId);

        private void EndTransaction()
        {
            transaction?.Dispose();
            transaction = null;
            transactionName = "";
        }
    }
}
