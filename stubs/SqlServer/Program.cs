// Stand-in for SQL Server, for the tests of BaseClass.Data.DB's SQL Server jobs. It listens on a
// loopback port, speaks as much TDS 7.4 as System.Data.SqlClient needs for those jobs, and hands
// the SQL on to SQLite: one file per database name in the data folder.
// Usage: dotnet SqlServer.dll PORT DATAFOLDER
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SqlServer PORT DATAFOLDER");
                Environment.Exit(2);
            }
            new Server(args[1]).Listen(int.Parse(args[0]));
        }
    }

    /// <summary>Stand-in for SQL Server: the listener, the open sessions and the database numbers.</summary>
    class Server
    {
        public readonly string DataFolder;
        public readonly ConcurrentDictionary<int, Session> Sessions = new ConcurrentDictionary<int, Session>();
        readonly ConcurrentDictionary<string, int> dbIds = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        int nextSpid = 50;
        int nextDbId = 4;

        public Server(string dataFolder)
        {
            DataFolder = System.IO.Path.GetFullPath(dataFolder);
            System.IO.Directory.CreateDirectory(DataFolder);
            dbIds["master"] = 1;
        }

        public void Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port + ", data in " + DataFolder);
            while (true)
            {
                var session = new Session(this, listener.AcceptTcpClient(), Interlocked.Increment(ref nextSpid));
                Sessions[session.Spid] = session;
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        /// <summary>The SQLite file that holds a database.</summary>
        public string FileOf(string database)
        {
            return System.IO.Path.Combine(DataFolder, database.ToLowerInvariant() + ".db");
        }

        /// <summary>db_id(): the number of a database that exists, else null.</summary>
        public int? DbId(string database)
        {
            if (database == null || !(dbIds.ContainsKey(database) || System.IO.File.Exists(FileOf(database)))) return null;
            return dbIds.GetOrAdd(database, _ => Interlocked.Increment(ref nextDbId));
        }

        public Microsoft.Data.Sqlite.SqliteConnection Open(string database)
        {
            var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + FileOf(database) + ";Pooling=False");
            connection.Open();
            connection.CreateFunction("db_id", (string name) => DbId(name));
            return connection;
        }
    }
}
