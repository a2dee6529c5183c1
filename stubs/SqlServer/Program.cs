// Stand-in for SQL Server for Back end's tests and runs, relaying to MariaDB.
// Entry point: reads SqlServer.json beside the program (or the file named by the first argument),
// listens on 127.0.0.1 and serves each TDS client on its own thread with its own MariaDB connection.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace SqlServerStandIn
{
    internal sealed class Settings
    {
        public int Port { get; set; } = 1433;
        public string MariaDb { get; set; } = "Server=127.0.0.1;Port=3306;User ID=isrm;Password=isrm;Database=ISRM";
    }

    internal static class Program
    {
        private static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "SqlServer.json");
            Settings settings = File.Exists(path)
                ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                : new Settings();

            var listener = new TcpListener(IPAddress.Loopback, settings.Port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{settings.Port}, relaying to MariaDB");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(new TdsSession(client, settings.MariaDb).Run) { IsBackground = true }.Start();
            }
        }
    }
}
