// Stand-in for SQL Server for Back end's tests and runs, relaying to MariaDB.
// Entry point: reads SqlServer.json beside the program, listens on 127.0.0.1 and serves each
// TDS client on its own thread with its own MariaDB connection; stops on SIGTERM or Ctrl-C.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;

namespace SqlServerStandIn
{
    internal sealed class Settings
    {
        public int Port { get; set; } = 1433;
        public string MariaDb { get; set; } = "Server=127.0.0.1;Port=3306;User ID=isrm;Password=isrm;Database=ISRM";
        public bool Verbose { get; set; }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            // settings: SqlServer.json beside the program, or the file named by the first argument
            string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "SqlServer.json");
            Settings settings = File.Exists(path)
                ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                : new Settings();

            var listener = new TcpListener(IPAddress.Loopback, settings.Port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{settings.Port}, relaying to MariaDB");

            var sessions = new ConcurrentDictionary<TdsSession, Thread>();
            bool stopping = false;
            void Stop(PosixSignalContext context)
            {
                context.Cancel = true;   // we exit by ourselves
                stopping = true;
                listener.Stop();
            }
            using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
            using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);

            while (!stopping)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { break; }
                client.NoDelay = true;
                var session = new TdsSession(client, settings.MariaDb, settings.Verbose);
                var thread = new Thread(() =>
                {
                    session.Run();
                    sessions.TryRemove(session, out _);
                }) { IsBackground = true, Name = "tds-client" };
                sessions[session] = thread;
                thread.Start();
            }

            // close the clients; each session rolls back and closes its MariaDB connection
            foreach (var pair in sessions)
            {
                pair.Key.Close();
                pair.Value.Join(2000);
            }
            Console.WriteLine("SQL Server stand-in stopped");
            return 0;
        }
    }
}
