// Stand-in for BO_Chrone's TCP client of one measuring board, written from the service's calls.
//
// Protocol: the client sends one command byte, the board answers a 4-byte big-endian length and
// that many bytes.
//   'S'            status: the two status bytes (MainStatus)
//   'W'            wake: one byte, 1
//   'Q'            sleep query: one byte, 1 while the board sleeps
//   'D' + 6 digits the measurement of that number: 8 bytes of Unix time in ms, then settings,
//                  ph_a, ph_b and ph_c (ChroneData.cs); the board sleeps again after it
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace BO_Chrone
{
    public class ChroneControl
    {
        private readonly string url;
        private readonly int port;
        // The background status poll and the inspection share one instance from two threads.
        private readonly object locker = new object();
        private TcpClient client;

        public ChroneControl(string url, int port)
        {
            this.url = url;
            this.port = port;
        }

        public bool StatusInspection { get; set; }

        public void Connect()
        {
            lock (locker)
            {
                client = new TcpClient { ReceiveTimeout = 10000, SendTimeout = 10000 };
                client.Connect(url, port);
            }
        }

        public void Reconnect()
        {
            lock (locker)
            {
                client?.Close();
                Connect();
            }
        }

        public MainStatus GetStatus()
        {
            return new MainStatus(Request("S"));
        }

        public void Awake()
        {
            Request("W");
        }

        public bool CheckSleep()
        {
            return Request("Q")[0] == 1;
        }

        public ChroneData GetData(string number)
        {
            byte[] answer = Request("D" + number);
            long ms = 0;
            for (int i = 0; i < 8; i++)
            {
                ms = ms << 8 | answer[i];
            }
            int at = 8;
            Func<int, byte[]> take = length =>
            {
                byte[] part = new byte[length];
                Array.Copy(answer, at, part, 0, length);
                at += length;
                return part;
            };
            return new ChroneData(DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime, take(ChroneData.SettingsLength),
                take(ChroneData.PhaseLength), take(ChroneData.PhaseLength), take(ChroneData.PhaseLength));
        }

        private byte[] Request(string command)
        {
            lock (locker)
            {
                NetworkStream stream = client.GetStream();
                byte[] bytes = Encoding.ASCII.GetBytes(command);
                stream.Write(bytes, 0, bytes.Length);
                byte[] head = ReadExact(stream, 4);
                return ReadExact(stream, head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]);
            }
        }

        internal static byte[] ReadExact(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("Connection closed or no answer");
                }
                read += n;
            }
            return buffer;
        }
    }
}
