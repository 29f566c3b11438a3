// Stand-in for BO_Chrone's Modbus TCP slave, written from the service's calls: it answers reads
// of holding registers (function 3).
//
// WriteData lays one measurement into the registers from address on (one-based, as Modbus
// masters such as mbpoll count them), one word per two bytes, high byte first:
//   4 words   the measurement time, Unix time in ms
//   64 words  settings; then 64 words each of ph_a, ph_b and ph_c (layout in ChroneData.cs)
//   the inputs, one word each
//   the zones, two words each: a float, high word first (NaN for an empty zone)
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BO_Chrone
{
    public class TcpSlave
    {
        private const int BlockLength = 2600;
        private readonly ushort[] registers = new ushort[65536];
        private readonly string ip;
        private readonly int port;
        private readonly int unitId;
        private TcpListener listener;

        public TcpSlave(string ip, int port, int unitId)
        {
            this.ip = ip;
            this.port = port;
            this.unitId = unitId;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Parse(ip), port);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void WriteData(ChroneData data, ushort[] inputs, Groups groups, int address)
        {
            var words = new List<ushort>();
            long ms = new DateTimeOffset(data.datetime).ToUnixTimeMilliseconds();
            for (int shift = 48; shift >= 0; shift -= 16)
            {
                words.Add((ushort)(ms >> shift));
            }
            foreach (byte[] bytes in new[] { data.settings, data.ph_a, data.ph_b, data.ph_c })
            {
                for (int i = 0; i < bytes.Length; i += 2)
                {
                    words.Add((ushort)(bytes[i] << 8 | (i + 1 < bytes.Length ? bytes[i + 1] : 0)));
                }
            }
            words.AddRange(inputs);
            foreach (double? zone in groups.Zones)
            {
                int bits = BitConverter.ToInt32(BitConverter.GetBytes((float)(zone ?? double.NaN)), 0);
                words.Add((ushort)(bits >> 16));
                words.Add((ushort)bits);
            }
            if (words.Count > BlockLength || address < 1 || address - 1 + words.Count > registers.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(address), "The block does not fit its registers");
            }
            lock (registers)
            {
                words.CopyTo(registers, address - 1);
            }
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        byte[] head = ChroneControl.ReadExact(stream, 7);
                        byte[] pdu = ChroneControl.ReadExact(stream, (head[4] << 8 | head[5]) - 1);
                        byte[] answer = Answer(head[6], pdu);
                        byte[] frame = new byte[7 + answer.Length];
                        Array.Copy(head, frame, 4);
                        frame[4] = (byte)((answer.Length + 1) >> 8);
                        frame[5] = (byte)(answer.Length + 1);
                        frame[6] = head[6];
                        answer.CopyTo(frame, 7);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The master closed the connection or sent a broken frame.
            }
        }

        private byte[] Answer(byte unit, byte[] pdu)
        {
            if (pdu[0] != 3 || unit != unitId)
            {
                return new byte[] { (byte)(pdu[0] | 0x80), 1 };
            }
            int start = pdu[1] << 8 | pdu[2];
            int count = pdu[3] << 8 | pdu[4];
            if (count < 1 || count > 125 || start + count > registers.Length)
            {
                return new byte[] { 0x83, 2 };
            }
            byte[] answer = new byte[2 + count * 2];
            answer[0] = 3;
            answer[1] = (byte)(count * 2);
            lock (registers)
            {
                for (int i = 0; i < count; i++)
                {
                    answer[2 + i * 2] = (byte)(registers[start + i] >> 8);
                    answer[3 + i * 2] = (byte)registers[start + i];
                }
            }
            return answer;
        }
    }
}
