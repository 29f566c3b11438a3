/*
 * Appends timestamped lines to one text file under the common application-data folder, using the
 * system default encoding. All three writers take the same lock, so within the process, writes
 * from concurrent threads never interleave. Each write opens, appends to and closes the file. The
 * methods differ only in the prefix they add: a thread number, a name, or nothing.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace ChroneService
{
    public static class LoggerTxt
    {
        static object locker = new object();
        static string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        static string path = appData + "\\1807-34\\Logger.txt";
        static string direct = appData + "\\1807-34";

        /// <summary>
        /// For example, WriteLog(-1, "OnStart") writes the thread prefix with -1, then DateTime.Now
        /// in the current culture's format, four spaces and the message.
        /// </summary>
        public static void WriteLog(int numberThread, string str)
        {
            lock (locker)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(direct);
                }
                using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.Default))
                {
                    sw.WriteLine(string.Format("Поток {0} | ", numberThread ) + DateTime.Now.ToString() + "    " + str);
                }
            }
        }
        /// <summary>
        /// An empty namePython still adds one space, so the message follows the timestamp after
        /// five spaces.
        /// </summary>
        public static void WriteLog( string str, string namePython = "")
        {
            namePython = namePython + " ";
            lock (locker)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(direct);
                }
                using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.Default))
                {
                    sw.WriteLine( DateTime.Now.ToString() + "    " + namePython + str);
                }
            }
        }
        /// <summary>
        /// Writes the text exactly as given, with no timestamp or line break, so callers must add
        /// their own newline.
        /// </summary>
        public static void WriteLogStr(string str)
        {
            lock (locker)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(direct);
                }
                using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.Default))
                {
                    sw.Write(str);
                }
            }
        }
    }
}
