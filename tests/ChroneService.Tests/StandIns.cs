using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChroneService.Tests
{
    /// <summary>
    /// Loads stubs/local.sql into 1807-34 and starts its two board stand-ins (ports 15021, 15022)
    /// for the tests of the "stand-ins" collection.
    /// </summary>
    public class StandIns : IDisposable
    {
        /// <summary>
        /// Five levels up from the build output folder.
        /// </summary>
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
        public static readonly string LogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\1807-34\\Logger.txt";
        private readonly Process[] boards;

        public StandIns()
        {
            Execute(File.ReadAllText(Path.Combine(Stubs, "local.sql")));
            boards = new[] { StartBoard(15021, Path.Combine(Stubs, "board1.txt")), StartBoard(15022, Path.Combine(Stubs, "board2.txt")) };
        }

        public void Dispose()
        {
            foreach (Process board in boards) board.Kill();
        }

        public static Process StartBoard(int port, string file)
        {
            string devices = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices.exe");
            var board = Process.Start(new ProcessStartInfo("mono", $"\"{devices}\" board {port} \"{file}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the board process writes its first line, so the caller continues only
            // after that point.
            board.StandardOutput.ReadLine();
            return board;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read back and released at once.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void Execute(string sql, params NpgsqlParameter[] parameters)
        {
            using (var connection = new NpgsqlConnection(ConnectingString.GetConnectionStringForAdo()))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                // Parameters are bound by name, so the SQL refers to them as @port and similar.
                command.Parameters.AddRange(parameters);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static string Log()
        {
            // A missing log reads as empty, so offsets taken from it start at 0.
            if (!File.Exists(LogPath)) return "";
            // Sharing ReadWrite lets the log be read while the service still holds it open for
            // writing.
            using (var stream = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            // The condition is checked every 500 ms until the time runs out; with 30 seconds that
            // is about 60 checks.
            for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; Thread.Sleep(500))
            {
                if (condition()) return true;
            }
            // One more check after the deadline, so a condition met during the final sleep still
            // counts.
            return condition();
        }
    }

    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
