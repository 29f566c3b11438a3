/*
 * Starts pg_dump to write a custom-format archive of a PostgreSQL database. The archive path is
 * the given folder prefix plus the current date. The password goes through the process environment
 * rather than the argument string. Both overloads build the argument string, set PGPASSWORD, start
 * the process and return right away without waiting for the dump to finish. The first overload
 * takes every connection value as a parameter. The second reads them from ConnectingString, with
 * port 5432 fixed.
 */
using System;
using System.Diagnostics;

namespace ChroneService.Classes
{
    public static class Backup
    {
        private const string PGPASSWORD = "PGPASSWORD";

        public static void Execute(string host, string port, string user, string password, string dbname, string folder)
        {
            // The file name ends with "_", the day, "_", then month and year joined with no
            // separator or zero padding. Every value is quoted, so spaces in paths or names stay
            // in one argument.
            string command =
                    "-h" + " " + QuoteArgument(host) +
                    " " + "-p" + " " + QuoteArgument(port) +
                    " " + "-U" + " " + QuoteArgument(user) +
                    " " + "-F c" +
                    " " + "-f" + " " + QuoteArgument(folder + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString()) +
                    " " + QuoteArgument(dbname);

            var startInfo = new ProcessStartInfo
            {
                FileName = "pg_dump.exe",
                Arguments = command,
                UseShellExecute = false
            };

            try
            {
                // pg_dump reads the password from PGPASSWORD, so it stays off the command line;
                // the given password replaces one the process already has.
                startInfo.EnvironmentVariables[PGPASSWORD] = password;

            }
            catch (Exception) { }

            // Disposing the returned Process object releases only the handle; the dump keeps
            // running and its exit code is never read.
            Process.Start(startInfo)?.Dispose();
        }
        public static void Execute(string folder )
        {
            var password = ConnectingString.Password;
            string command =
                    "-h " + QuoteArgument(ConnectingString.IpAdr) + " -p " + "5432" + " -U " + QuoteArgument(ConnectingString.Login) + " -F c" +
                    " -f " + QuoteArgument(folder + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString()) +
                    " " + QuoteArgument(ConnectingString.DBName);

            // This relative path is resolved against the working directory, not the executable's
            // folder.
            var startInfo = new ProcessStartInfo
            {
                FileName = "libs\\pg_dump.exe",
                Arguments = command,
                UseShellExecute = false
            };

            try
            {
                startInfo.EnvironmentVariables[PGPASSWORD] = password;

            }
            catch (Exception) { }

            Process.Start(startInfo)?.Dispose();
        }

        /// <summary>
        /// Wraps a value in double quotes and backslash-escapes inner quotes, so ab"c becomes
        /// "ab\"c"; null becomes an empty quoted string.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }

}
