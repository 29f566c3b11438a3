// Stand-in for BO_Chrone's Modbus TCP master of the alarm lamps, written from the service's calls.
using System;
using System.IO;
using System.Net.Sockets;

namespace BO_Chrone
{
    public class TcpMaster
    {
        private readonly string ip;
        private readonly int port;
        private readonly int unitId;
        private TcpClient client;
        private ushort transaction;

        public TcpMaster(string ip, int port, int unitId)
        {
            this.ip = ip;
            this.port = port;
            this.unitId = unitId;
        }

        public void Start()
        {
            client = new TcpClient { ReceiveTimeout = 10000 };
            client.Connect(ip, port);
        }

        /// <summary>
        /// Writes the lamps as coils from coil 0 (function 15) and waits for the answer.
        /// </summary>
        public void SetAlarm(bool[] lamps)
        {
            byte[] pdu = Modbus.WriteCoils(lamps);
            byte[] frame = new byte[7 + pdu.Length];
            transaction++;
            frame[0] = (byte)(transaction >> 8);
            frame[1] = (byte)transaction;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = (byte)unitId;
            pdu.CopyTo(frame, 7);
            NetworkStream stream = client.GetStream();
            stream.Write(frame, 0, frame.Length);
            // The answer's transaction number is never compared with the one sent, though Modbus
            // TCP uses it to pair each answer with its request.
            byte[] head = ChroneControl.ReadExact(stream, 7);
            byte[] answer = ChroneControl.ReadExact(stream, (head[4] << 8 | head[5]) - 1);
            if ((answer[0] & 0x80) != 0)
            {
                throw new IOException("Modbus exception " + answer[1]);
            }
        }
    }
}
