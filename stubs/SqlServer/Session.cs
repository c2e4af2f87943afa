// Stand-in for SQL Server: one client connection. Its requests are carried out on SQLite; the T-SQL
// forms that BaseClass.Data.DB sends and SQLite lacks are rewritten or carried out here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    class Session
    {
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly Regex Use = new Regex(@"^\s*use\s+(\S+?)\s*;?\s*$", Options);
        static readonly Regex Backup = new Regex(@"^\s*backup\s+database\s+(\S+)\s+to\s+disk\s*=\s*(\S+)\s*$", Options);
        static readonly Regex Restore = new Regex(@"^\s*restore\s+database\s+(\S+)\s+from\s+disk\s*=\s*(\S+)\s+with\s+replace\s*$", Options);
        static readonly Regex Kill = new Regex(@"^\s*kill\s+(\d+)\s*$", Options);
        static readonly Regex DumpTransaction = new Regex(@"^\s*dump\s+transaction\s+(\S+)\s+with\s+no_log\s*$", Options);
        static readonly Regex Shrink = new Regex(@"^\s*dbcc\s+shrinkdatabase\s*\(\s*([^)\s]+)\s*\)\s*$", Options);
        static readonly Regex InsertBulk = new Regex(@"^\s*insert\s+bulk\s+(\S+)\s*\(", Options);
        static readonly Regex Catalog = new Regex(@"\bfrom\s+syscolumns\s*,\s*sysobjects\s*,\s*systypes\b", Options);
        static readonly Regex TableCollations = new Regex(@"\bexec\s+\S*sp_tablecollations_100\s+N'((?:[^']|'')*)'", Options);
        static readonly Regex TranCount = new Regex(@"@@trancount", Options);

        /// <summary>T-SQL that DB.cs sends, and its SQLite form.</summary>
        static readonly (Regex, string)[] Rewrites =
        {
            (new Regex(@"\bif\s+exists\s*\(\s*select\s+name\s+from\s+sys\.tables\s+where\s+name\s*=\s*'[^']*'\s*\)\s*drop\s+table\s+", Options), "drop table if exists "),
            (new Regex(@"\bselect\s+((?:(?!\bfrom\b)[^;])+?)\s+into\s+(\S+)\s+from\b", Options), "create table $2 as select $1 from"),
            (new Regex(@"\)\s*\+\s*cast\s*\(", Options), ")||cast("),
            (new Regex(@"\btruncate\s+table\b", Options), "delete from"),
            (new Regex(@"\bSET\s+FMTONLY\s+ON\s+(.*?)\s+SET\s+FMTONLY\s+OFF\b", Options), "$1 limit 0;"),
        };

        readonly Server server;
        readonly TcpClient client;
        readonly Stream stream;
        readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        public readonly int Spid;
        public string Database;
        SqliteConnection connection;
        bool inTransaction;
        long transactionId;
        string bulkTable;
        int packetSize = 4096;

        public Session(Server server, TcpClient client, int spid)
        {
            this.server = server;
            this.client = client;
            stream = client.GetStream();
            Spid = spid;
        }

        SqliteConnection Db
        {
            get { return connection ?? (connection = server.Open(Database)); }
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = Receive(out type)) != null)
                {
                    var reply = new TdsWriter();
                    try
                    {
                        Handle(type, message, reply);
                    }
                    catch (Exception ex)
                    {
                        reply.Error(50000, ex.Message);
                        reply.Done(TdsWriter.DoneError, -1);
                    }
                    Send(reply.ToArray());
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                server.Sessions.TryRemove(Spid, out _);
                connection?.Dispose();
                client.Dispose();
                ended.Set();
            }
        }

        /// <summary>kill: ends the session and waits until its database is closed.</summary>
        public void End()
        {
            try
            {
                client.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) { }
            ended.Wait(TimeSpan.FromSeconds(10));
        }

        void Handle(byte type, byte[] message, TdsWriter reply)
        {
            var reader = new TdsReader(message);
            switch (type)
            {
                case 0x12: PreLogin(reply); break;
                case 0x10: Login(reader, reply); break;
                case 0x01:
                    reader.SkipAllHeaders();
                    Execute(reader.Chars((message.Length - (int)reader.BaseStream.Position) / 2), new Dictionary<string, object>(), reply, false);
                    break;
                case 0x03: Rpc(reader, reply); break;
                case 0x0E: TransactionRequest(reader, reply); break;
                case 0x07: BulkLoad(reader, reply); break;
                case 0x06: reply.Done(TdsWriter.DoneAttention, -1); break;
                default: throw new NotSupportedException("The SQL Server stand-in does not take TDS messages of type " + type + ".");
            }
        }

        /// <summary>A whole message: the bodies of its packets up to the one marked last.</summary>
        byte[] Receive(out byte type)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(header)) return null;
                type = header[0];
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(data)) return null;
                body.Write(data);
            }
            while ((header[1] & 0x01) == 0);
            return body.ToArray();
        }

        bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            }
            return true;
        }

        /// <summary>Sends a reply as tabular-result packets of the agreed size.</summary>
        void Send(byte[] body)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(packetSize - 8, body.Length - offset);
                bool last = offset + length == body.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), (byte)(Spid >> 8), (byte)Spid, packetId++, 0 });
                stream.Write(body, offset, length);
                offset += length;
            }
            while (offset < body.Length);
        }

        /// <summary>PRELOGIN: version, no encryption, no instance name check, no MARS.</summary>
        static void PreLogin(TdsWriter reply)
        {
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                reply.Write(tokens[i]);
                reply.Write((byte)(offset >> 8));
                reply.Write((byte)offset);
                reply.Write((byte)0);
                reply.Write((byte)options[i].Length);
                offset += options[i].Length;
            }
            reply.Write((byte)0xFF);
            foreach (var option in options) reply.Write(option);
        }

        /// <summary>LOGIN7: takes the database and packet size; no password is checked.</summary>
        void Login(TdsReader reader, TdsWriter reply)
        {
            reader.BaseStream.Position = 8;
            int requested = reader.ReadInt32();
            reader.BaseStream.Position = 68;
            int databaseOffset = reader.ReadUInt16(), databaseLength = reader.ReadUInt16();
            reader.BaseStream.Position = databaseOffset;
            Database = databaseLength > 0 ? reader.Chars(databaseLength) : "master";
            packetSize = Math.Max(512, Math.Min(requested, 32767));

            reply.EnvChange(1, Database, "master");
            reply.EnvChange(7, TdsWriter.Collation, new byte[0]);
            reply.EnvChange(4, packetSize.ToString(), "4096");
            string program = "SqlServerStandIn";
            reply.Write((byte)0xAD);
            reply.Write((ushort)(1 + 4 + 1 + 2 * program.Length + 4));
            reply.Write((byte)1);
            reply.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            reply.BVarChar(program);
            reply.Write(new byte[] { 16, 0, 0, 0 });
            reply.Done(0, -1);
        }

        /// <summary>RPC: sp_executesql with its statement, parameter list and parameters.</summary>
        void Rpc(TdsReader reader, TdsWriter reply)
        {
            reader.SkipAllHeaders();
            int nameLength = reader.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "") : reader.Chars(nameLength);
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("The SQL Server stand-in runs sp_executesql only.");
            }
            reader.ReadUInt16();
            var values = new List<KeyValuePair<string, object>>();
            while (!reader.AtEnd)
            {
                string name = reader.BVarChar();
                reader.ReadByte();
                values.Add(new KeyValuePair<string, object>(name, reader.ReadValue(reader.ReadTypeInfo())));
            }
            // The second value, the parameter declarations, is skipped, so each parameter keeps
            // the type it was sent with, whereas SQL Server converts it to the declared type.
            Execute((string)values[0].Value, values.Skip(2).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase), reply, true);
        }

        /// <summary>Transaction manager requests: begin, commit and rollback of the session's SQLite transaction.</summary>
        void TransactionRequest(TdsReader reader, TdsWriter reply)
        {
            reader.SkipAllHeaders();
            int request = reader.ReadUInt16();
            var descriptor = BitConverter.GetBytes(transactionId);
            switch (request)
            {
                case 5:
                    Exec("begin");
                    inTransaction = true;
                    reply.EnvChange(8, BitConverter.GetBytes(++transactionId), new byte[0]);
                    break;
                case 7:
                case 8:
                    if (inTransaction) Exec(request == 7 ? "commit" : "rollback");
                    inTransaction = false;
                    reply.EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], descriptor);
                    break;
                default:
                    throw new NotSupportedException("The SQL Server stand-in does not take transaction request " + request + ".");
            }
            reply.Done(0, -1);
        }

        void Exec(string sql)
        {
            using (var command = Db.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>BulkLoad after "insert bulk T": COLMETADATA, then ROWs inserted into T.</summary>
        void BulkLoad(TdsReader reader, TdsWriter reply)
        {
            if (bulkTable == null) throw new InvalidOperationException("BulkLoad without insert bulk.");
            var names = new List<string>();
            var types = new List<byte>();
            int rows = 0;
            SqliteCommand insert = null;
            try
            {
                for (byte token = reader.ReadByte(); token != 0xFD; token = reader.ReadByte())
                {
                    if (token == 0x81)
                    {
                        int count = reader.ReadUInt16();
                        for (int i = 0; i < count; i++)
                        {
                            reader.ReadUInt32();
                            reader.ReadUInt16();
                            types.Add(reader.ReadTypeInfo());
                            names.Add(reader.BVarChar());
                        }
                        insert = Db.CreateCommand();
                        insert.CommandText = "insert into " + Quote(bulkTable) + " (" + string.Join(", ", names.Select(Quote))
                            + ") values (" + string.Join(", ", names.Select((_, i) => "@p" + i)) + ")";
                    }
                    else if (token == 0xD1)
                    {
                        insert.Parameters.Clear();
                        for (int i = 0; i < types.Count; i++) insert.Parameters.AddWithValue("@p" + i, reader.ReadValue(types[i]) ?? DBNull.Value);
                        insert.ExecuteNonQuery();
                        rows++;
                    }
                    else throw new NotSupportedException("The SQL Server stand-in does not take bulk token 0x" + token.ToString("X2") + ".");
                }
            }
            finally
            {
                insert?.Dispose();
                bulkTable = null;
            }
            reply.Done(0, rows);
        }

        /// <summary>Runs a batch or the statement of sp_executesql, and writes its results.</summary>
        void Execute(string sql, Dictionary<string, object> parameters, TdsWriter reply, bool inProcedure)
        {
            Match match;
            long affected = -1;
            if ((match = Use.Match(sql)).Success)
            {
                string database = Unquote(match.Groups[1].Value);
                reply.EnvChange(1, database, Database);
                connection?.Dispose();
                connection = null;
                Database = database;
            }
            else if ((match = Backup.Match(sql)).Success)
            {
                string database = Argument(match.Groups[1].Value, parameters), file = Argument(match.Groups[2].Value, parameters);
                using (var source = OpenExisting(database))
                using (var command = source.CreateCommand())
                {
                    // The backup is a SQLite copy of the database made with VACUUM INTO, and any
                    // file already at that path is deleted first; SQL Server writes its own backup
                    // format and by default appends a new backup set to an existing file.
                    File.Delete(file);
                    command.CommandText = "vacuum into @file";
                    command.Parameters.AddWithValue("@file", file);
                    command.ExecuteNonQuery();
                }
            }
            else if ((match = Restore.Match(sql)).Success)
            {
                string database = Argument(match.Groups[1].Value, parameters), file = Argument(match.Groups[2].Value, parameters);
                // Restore is a plain copy over the database's file: apart from the file's
                // existence, the only check is that no other session has the database as its
                // current one, whereas SQL Server also refuses a file that is not a valid backup.
                if (!File.Exists(file)) throw new FileNotFoundException("Cannot open backup device '" + file + "'.");
                if (server.Sessions.Values.Any(s => s != this && database.Equals(s.Database, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidOperationException("Exclusive access could not be obtained because the database is in use.");
                }
                File.Copy(file, server.FileOf(database), true);
            }
            else if ((match = Kill.Match(sql)).Success)
            {
                int spid = int.Parse(match.Groups[1].Value);
                Session other;
                if (spid == Spid) throw new InvalidOperationException("Cannot use KILL to kill your own process.");
                if (!server.Sessions.TryGetValue(spid, out other)) throw new InvalidOperationException("Process ID " + spid + " is not an active process ID.");
                other.End();
            }
            else if ((match = DumpTransaction.Match(sql)).Success || (match = Shrink.Match(sql)).Success)
            {
                // The nearest SQLite work: a checkpoint of the log, or a VACUUM.
                string database = Unquote(match.Groups[1].Value);
                bool own = database.Equals(Database, StringComparison.OrdinalIgnoreCase);
                var target = own ? Db : OpenExisting(database);
                using (var command = target.CreateCommand())
                {
                    command.CommandText = match.Value.TrimStart().StartsWith("dump", StringComparison.OrdinalIgnoreCase) ? "pragma wal_checkpoint(truncate)" : "vacuum";
                    command.ExecuteNonQuery();
                }
                if (!own) target.Dispose();
            }
            else if ((match = InsertBulk.Match(sql)).Success)
            {
                // Only the table name is kept; the column list of insert bulk is not read, and the
                // columns of the load come from the COLMETADATA of the BulkLoad message that
                // follows, whereas SQL Server takes them from that list.
                bulkTable = Unquote(match.Groups[1].Value);
            }
            else if (Catalog.IsMatch(sql))
            {
                // Any statement that joins syscolumns, sysobjects and systypes gets the same seven
                // columns about the table named by @OBJNAME, whatever its select list and
                // conditions ask for, unlike SQL Server, which runs the query as written.
                reply.Result(Columns(Argument("@OBJNAME", parameters)), inProcedure);
            }
            else
            {
                affected = Query(sql, parameters, reply, inProcedure);
            }

            if (inProcedure)
            {
                if (affected >= 0) reply.Done(TdsWriter.DoneMore, affected, 0xFF);
                reply.Write((byte)0x79);
                reply.Write(0);
                reply.Done(0, -1, 0xFE);
            }
            else reply.Done(0, affected);
        }

        /// <summary>SQL handed on to SQLite after the rewrites; returns the rows it changed.</summary>
        long Query(string sql, Dictionary<string, object> parameters, TdsWriter reply, bool inProcedure)
        {
            foreach (var (pattern, replacement) in Rewrites) sql = pattern.Replace(sql, replacement);
            // @@trancount is only ever 1 inside this session's transaction and 0 outside it,
            // whereas SQL Server counts each nested BEGIN TRANSACTION.
            sql = TranCount.Replace(sql, inTransaction ? "1" : "0");
            using (var command = Db.CreateCommand())
            {
                var collations = TableCollations.Match(sql);
                if (collations.Success)
                {
                    // sp_tablecollations_100: the columns of the table and the collation of the character ones.
                    sql = sql.Replace(collations.Value, "select cid + 1 as colid, name,"
                        + " case when type like '%char%' or type like '%text%' then @collation end as tds_collation,"
                        + " case when type like '%char%' or type like '%text%' then 'Latin1_General_CI_AS' end as collation_name"
                        + " from pragma_table_info(@collations_table)");
                    // Every character column is reported with the same collation,
                    // Latin1_General_CI_AS, whatever collation it was declared with, unlike SQL
                    // Server, which reports each column's own.
                    command.Parameters.AddWithValue("@collation", TdsWriter.Collation);
                    command.Parameters.AddWithValue("@collations_table", Unquote(collations.Groups[1].Value.Replace("''", "'")));
                }
                if (sql.IndexOf("sysprocesses", StringComparison.OrdinalIgnoreCase) >= 0) FillProcesses();
                command.CommandText = sql;
                foreach (var parameter in parameters) command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                using (var reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0) reply.Result(Table.Read(reader), inProcedure);
                    }
                    while (reader.NextResult());
                    return reader.RecordsAffected;
                }
            }
        }

        /// <summary>sysprocesses, as a temporary table of this connection: the open sessions and their databases.</summary>
        void FillProcesses()
        {
            Exec("create temp table if not exists sysprocesses (spid int, dbid int); delete from temp.sysprocesses");
            using (var insert = Db.CreateCommand())
            {
                insert.CommandText = "insert into temp.sysprocesses values (@spid, @dbid)";
                foreach (var session in server.Sessions.Values.Where(s => s.Database != null))
                {
                    insert.Parameters.Clear();
                    insert.Parameters.AddWithValue("@spid", session.Spid);
                    insert.Parameters.AddWithValue("@dbid", (object)server.DbId(session.Database) ?? DBNull.Value);
                    insert.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The catalog query of ConvCreateTypeString, answered from the table's own columns.</summary>
        Table Columns(string tableName)
        {
            var table = new Table
            {
                Names = new[] { "COLUMN", "TYPE", "LENGTH", "PREC", "SCALE", "KEY", "NULLABLE" },
                Types = new[] { ColumnType.NVarChar, ColumnType.NVarChar, ColumnType.Int, ColumnType.Int, ColumnType.Int, ColumnType.NVarChar, ColumnType.NVarChar },
            };
            using (var command = Db.CreateCommand())
            {
                command.CommandText = "select name, type, \"notnull\", pk from pragma_table_info(@table)"
                    + " where exists (select 1 from sqlite_master where type = 'table' and name = @table) order by cid";
                command.Parameters.AddWithValue("@table", tableName);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var declared = Regex.Match(reader.GetString(1).ToLowerInvariant(), @"^\s*(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?");
                        string type = declared.Groups[1].Value;
                        bool key = reader.GetInt64(3) > 0;
                        table.Rows.Add(new object[]
                        {
                            reader.GetString(0), type, Length(type, declared.Groups[2].Value),
                            Precision(type, declared.Groups[2].Value), Scale(type, declared.Groups[2].Value, declared.Groups[3].Value), key ? "Y" : "",
                            key || reader.GetInt64(2) == 1 ? "not null" : "null",
                        });
                    }
                }
            }
            return table;
        }

        /// <summary>syscolumns.length: a column's size in bytes as SQL Server gives it.</summary>
        static int Length(string type, string size)
        {
            int n;
            bool sized = int.TryParse(size, out n);
            switch (type)
            {
                case "nvarchar": case "nchar": return sized ? 2 * n : -1;
                case "varchar": case "char": case "varbinary": case "binary": return sized ? n : -1;
                case "tinyint": case "bit": return 1;
                case "smallint": return 2;
                case "int": case "smalldatetime": case "real": return 4;
                case "bigint": case "datetime": case "float": case "money": return 8;
                case "date": return 3;
                case "decimal": case "numeric": n = sized ? n : 18; return n <= 9 ? 5 : n <= 19 ? 9 : n <= 28 ? 13 : 17;
                case "text": case "ntext": case "image": case "uniqueidentifier": return 16;
                default: return 8;
            }
        }

        /// <summary>syscolumns.xprec of the decimal types (18 unless declared); 0 for the rest.</summary>
        static int Precision(string type, string size)
        {
            int n;
            return type != "decimal" && type != "numeric" ? 0 : int.TryParse(size, out n) ? n : 18;
        }

        /// <summary>syscolumns.xscale: a decimal's scale (0 unless declared), a time type's fractional digits (7 unless declared); 0 for the rest.</summary>
        static int Scale(string type, string size, string scale)
        {
            int n;
            if (type == "decimal" || type == "numeric") return int.TryParse(scale, out n) ? n : 0;
            if (type == "datetime2" || type == "time" || type == "datetimeoffset") return int.TryParse(size, out n) ? n : 7;
            return 0;
        }

        SqliteConnection OpenExisting(string database)
        {
            if (!File.Exists(server.FileOf(database))) throw new InvalidOperationException("Database '" + database + "' does not exist.");
            return server.Open(database);
        }

        /// <summary>A parameter (@name), a quoted literal or a name.</summary>
        static string Argument(string text, Dictionary<string, object> parameters)
        {
            if (text.StartsWith("@"))
            {
                object value;
                if (!parameters.TryGetValue(text, out value)) throw new ArgumentException("Must declare the scalar variable \"" + text + "\".");
                return Convert.ToString(value);
            }
            var literal = Regex.Match(text, @"^N?'(.*)'$", RegexOptions.Singleline);
            return literal.Success ? literal.Groups[1].Value.Replace("''", "'") : Unquote(text);
        }

        /// <summary>The last part of a name such as [dbo].[T], without its brackets.</summary>
        static string Unquote(string name)
        {
            // Only the last part of a dotted name is kept, so a database or schema prefix in front
            // of it has no effect here, whereas SQL Server resolves every part of the name.
            var parts = Regex.Matches(name, @"\[((?:[^\]]|\]\])*)\]|""([^""]*)""|([^.\[\]""]+)");
            if (parts.Count == 0) return name;
            var last = parts[parts.Count - 1];
            return last.Groups[1].Success ? last.Groups[1].Value.Replace("]]", "]") : last.Groups[2].Success ? last.Groups[2].Value : last.Groups[3].Value;
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
