// Stand-ins for the devices, which are not rebuilt here:
//   Devices.exe board PORT FILE   a measuring board on 127.0.0.1:PORT, speaking the protocol of
//                                 BO_Chrone's ChroneControl; it sleeps until woken and serves the
//                                 measurement described by FILE (read anew for every request)
//   Devices.exe alarm PATH UNIT   the alarm unit: a Modbus RTU slave with address UNIT on the serial
//                                 path PATH that prints the lamps it is set to
//
// FILE lines: "scale N" (full scale), "time N" (measuring time in ms), "status bbbb bbbb bbbb bbbb"
// (the status bits, highest first), and "A+", "A-", "B+", "B-", "C+", "C-" each followed by the
// pulse counts of the 16 amplitude windows, lowest first (windows left out count 0); "#" starts
// a comment.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BO_Chrone;

namespace Devices
{
    public static class Program
    {
        private static bool sleeping = true;

        public static void Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "board")
            {
                Board(int.Parse(args[1]), args[2]);
            }
            else if (args.Length == 3 && args[0] == "alarm")
            {
                Alarm(args[1], byte.Parse(args[2]));
            }
            else
            {
                Console.Error.WriteLine("Devices.exe board PORT FILE | alarm PATH UNIT");
                Environment.Exit(2);
            }
        }

        private static void Board(int port, string file)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Плата слушает порт " + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, file)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, string file)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        char command = (char)ChroneControl.ReadExact(stream, 1)[0];
                        byte[] answer;
                        if (command == 'S') answer = Status(Read(file));
                        else if (command == 'W') { sleeping = false; answer = new byte[] { 1 }; }
                        else if (command == 'Q') answer = new byte[] { (byte)(sleeping ? 1 : 0) };
                        else if (command == 'D') { ChroneControl.ReadExact(stream, 6); answer = Measurement(Read(file)); sleeping = true; }
                        else throw new IOException("Unknown command " + command);
                        int length = answer.Length;
                        stream.Write(new[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length }, 0, 4);
                        stream.Write(answer, 0, length);
                    }
                }
            }
            catch (IOException)
            {
                // The client closed the connection.
            }
            catch (Exception e)
            {
                Console.WriteLine("Ошибка платы: " + e.Message);
            }
        }

        private static Dictionary<string, string[]> Read(string file)
        {
            return File.ReadAllLines(file)
                .Select(line => line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(words => words.Length > 0)
                .ToDictionary(words => words[0], words => words.Skip(1).ToArray());
        }

        private static byte[] Status(Dictionary<string, string[]> file)
        {
            int word = Convert.ToInt32(string.Concat(file["status"]), 2);
            return new[] { (byte)(word >> 8), (byte)word };
        }

        private static byte[] Measurement(Dictionary<string, string[]> file)
        {
            var bytes = new List<byte>();
            Action<long, int> put = (value, count) =>
            {
                for (int shift = (count - 1) * 8; shift >= 0; shift -= 8) bytes.Add((byte)(value >> shift));
            };
            put(DateTimeOffset.Now.ToUnixTimeMilliseconds(), 8);
            put(long.Parse(file["scale"][0]), 4);
            put(long.Parse(file["time"][0]), 4);
            bytes.AddRange(new byte[108]);
            bytes.AddRange(Status(file));
            bytes.AddRange(new byte[10]);
            foreach (char phase in "ABC")
            {
                foreach (string half in new[] { "+", "-" })
                {
                    foreach (string count in file[phase + half].Concat(Enumerable.Repeat("0", 16)).Take(16))
                    {
                        put(long.Parse(count), 4);
                    }
                }
            }
            return bytes.ToArray();
        }

        private static void Alarm(string path, byte unit)
        {
            // Two streams: Mono's FileStream mixes its read buffer into writes on a terminal.
            var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var output = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            Process.Start(new ProcessStartInfo("stty", "-F " + path + " raw -echo min 1 time 0") { UseShellExecute = false }).WaitForExit();
            bool[] coils = new bool[16];
            Console.WriteLine("Блок сигнализации " + unit + " на " + path);
            while (true)
            {
                byte[] request;
                try
                {
                    request = Modbus.ReadRtuFrame(input, true);
                }
                catch (IOException e)
                {
                    Console.WriteLine("Ошибка кадра: " + e.Message);
                    continue;
                }
                if (request[0] != unit) continue;
                int start = request[2] << 8 | request[3];
                int count = request[4] << 8 | request[5];
                byte[] pdu;
                if (start + count > coils.Length)
                {
                    pdu = new byte[] { (byte)(request[1] | 0x80), 2 };
                }
                else if (request[1] == 15)
                {
                    for (int i = 0; i < count; i++) coils[start + i] = (request[7 + i / 8] & 1 << i % 8) != 0;
                    pdu = new byte[] { 15, request[2], request[3], request[4], request[5] };
                    Console.WriteLine("Лампы: " + string.Join(" ", coils.Take(start + count).Select(c => c ? 1 : 0)));
                }
                else
                {
                    byte[] bits = Modbus.PackBits(coils.Skip(start).Take(count).ToArray());
                    pdu = new[] { (byte)1, (byte)bits.Length }.Concat(bits).ToArray();
                }
                byte[] answer = Modbus.ToRtu(unit, pdu);
                output.Write(answer, 0, answer.Length);
                output.Flush();
            }
        }
    }
}
