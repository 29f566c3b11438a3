// Stand-in for BO_Chrone's Modbus RTU master of the alarm lamps, written from the service's calls.
// Mono's SerialPort cannot open a pseudo-terminal, so PortName is opened as a byte stream and the
// line settings are applied with stty; an answer missing for a second times out. Reading and
// writing go through two streams, since Mono's FileStream mixes its read buffer into writes on a
// stream that cannot seek.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;

namespace BO_Chrone
{
    public class RtuMaster
    {
        private FileStream input;
        private FileStream output;
        private int lampCount = 4;

        public string PortName { get; set; }
        public int BauldRate { get; set; }
        public int DataBits { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }

        public void Start()
        {
            input = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            output = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            string parity = Parity == Parity.None ? "-parenb" : Parity == Parity.Odd ? "parenb parodd" : "parenb -parodd";
            string stop = StopBits == StopBits.Two ? "cstopb" : "-cstopb";
            var stty = Process.Start(new ProcessStartInfo("stty",
                $"-F {PortName} {BauldRate} cs{DataBits} {parity} {stop} raw -echo min 0 time 10") { UseShellExecute = false });
            stty.WaitForExit();
            if (stty.ExitCode != 0)
            {
                throw new IOException("stty failed on " + PortName);
            }
        }

        /// <summary>
        /// Writes the lamps as coils from coil 0 (function 15) and waits for the answer.
        /// </summary>
        public void SetAlarm(int unit, bool[] lamps)
        {
            lampCount = lamps.Length;
            Exchange(unit, Modbus.WriteCoils(lamps));
        }

        /// <summary>
        /// Reads the lamps back (function 1).
        /// </summary>
        public bool[] GetAlarm(int unit)
        {
            byte[] answer = Exchange(unit, new byte[] { 1, 0, 0, (byte)(lampCount >> 8), (byte)lampCount });
            bool[] lamps = new bool[lampCount];
            for (int i = 0; i < lampCount; i++)
            {
                lamps[i] = (answer[3 + i / 8] & 1 << i % 8) != 0;
            }
            return lamps;
        }

        private byte[] Exchange(int unit, byte[] pdu)
        {
            byte[] request = Modbus.ToRtu((byte)unit, pdu);
            output.Write(request, 0, request.Length);
            output.Flush();
            byte[] answer = Modbus.ReadRtuFrame(input, false);
            if ((answer[1] & 0x80) != 0)
            {
                throw new IOException("Modbus exception " + answer[2]);
            }
            return answer;
        }
    }
}
