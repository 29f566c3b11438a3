using System;
using System.Diagnostics;
using System.IO;
using ChroneService.Classes;
using Xunit;

namespace ChroneService.Tests
{
    public class BackupTests
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public BackupTests()
        {
            // The pg_dump.exe stand-in on PATH and for libs\pg_dump.exe here: Mono's Process.Start
            // wants that name as a file and runs it as libs/pg_dump.exe.
            Environment.SetEnvironmentVariable("PATH", StandIns.Stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            Directory.CreateDirectory("libs");
            foreach (string target in new[] { "libs/pg_dump.exe", "libs\\pg_dump.exe" })
            {
                // Waiting for cp to exit ensures the copy is in place before a test calls Execute.
                Process.Start(new ProcessStartInfo("cp", $"\"{StandIns.Stubs}/pg_dump.exe\" \"{target}\"") { UseShellExecute = false }).WaitForExit();
            }
        }

        private static bool Restorable(string dump)
        {
            if (!File.Exists(dump)) return false;
            var restore = Process.Start(new ProcessStartInfo("pg_restore", $"--list \"{dump}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string list = restore.StandardOutput.ReadToEnd();
            restore.WaitForExit();
            // A missing file, a failing pg_restore or a listing without the Values table all count
            // as not restorable.
            return restore.ExitCode == 0 && list.Contains("TABLE public Values");
        }

        private string Dump(string name)
        {
            // Month and year are joined without a separator, so day 5 of month 3 gives full_5_3
            // followed by the year; the tests expect Execute to append this suffix to the path
            // they pass.
            return Path.Combine(folder, name + "_" + DateTime.Now.Day + "_" + DateTime.Now.Month + DateTime.Now.Year);
        }

        [Fact]
        public void ExecuteWithParametersDumpsTheDatabase()
        {
            Backup.Execute("127.0.0.1", "5432", "postgres", "", "1807-34", Path.Combine(folder, "full"));

            // Polled every half second for up to 30 seconds rather than checked once.
            Assert.True(StandIns.WaitFor(() => Restorable(Dump("full")), 30));
        }

        [Fact]
        public void ExecuteWithSavedSettingsDumpsTheDatabase()
        {
            Backup.Execute(Path.Combine(folder, "saved"));

            Assert.True(StandIns.WaitFor(() => Restorable(Dump("saved")), 30));
        }
    }
}
