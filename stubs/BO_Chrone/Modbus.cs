// Modbus frames shared by BO_Chrone's Modbus masters and the alarm-unit stand-in.
using System.Collections.Generic;
using System.IO;

namespace BO_Chrone
{
    /// <summary>
    /// Only functions 1 and 15 and exception answers can be framed below; any other function code
    /// makes ReadRtuFrame throw, though the Modbus standard defines many more functions.
    /// </summary>
    internal static class Modbus
    {
        /// <summary>
        /// Function 15, write multiple coils from coil 0.
        /// </summary>
        internal static byte[] WriteCoils(bool[] coils)
        {
            byte[] bits = PackBits(coils);
            var pdu = new List<byte> { 15, 0, 0, (byte)(coils.Length >> 8), (byte)coils.Length, (byte)bits.Length };
            pdu.AddRange(bits);
            return pdu.ToArray();
        }

        internal static byte[] PackBits(bool[] coils)
        {
            byte[] bits = new byte[(coils.Length + 7) / 8];
            for (int i = 0; i < coils.Length; i++)
            {
                if (coils[i]) bits[i / 8] |= (byte)(1 << i % 8);
            }
            return bits;
        }

        /// <summary>
        /// The RTU frame of a PDU: unit, PDU, CRC-16/MODBUS low byte first.
        /// </summary>
        internal static byte[] ToRtu(byte unit, byte[] pdu)
        {
            var frame = new List<byte> { unit };
            frame.AddRange(pdu);
            ushort crc = Crc(frame);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            return frame.ToArray();
        }

        /// <summary>
        /// Reads one RTU frame (a request or an answer of function 1 or 15, or an exception) and
        /// checks its CRC.
        /// </summary>
        internal static byte[] ReadRtuFrame(Stream stream, bool request)
        {
            // The frame's end is found from its function code and length fields rather than from
            // the silent gap that Modbus RTU puts between frames.
            var frame = new List<byte>(ChroneControl.ReadExact(stream, 2));
            byte function = frame[1];
            if ((function & 0x80) != 0)
            {
                frame.AddRange(ChroneControl.ReadExact(stream, 1));
            }
            else if (function == 15 && request)
            {
                frame.AddRange(ChroneControl.ReadExact(stream, 5));
                frame.AddRange(ChroneControl.ReadExact(stream, frame[6]));
            }
            else if (function == 15 || function == 1 && request)
            {
                frame.AddRange(ChroneControl.ReadExact(stream, 4));
            }
            else if (function == 1)
            {
                frame.AddRange(ChroneControl.ReadExact(stream, 1));
                frame.AddRange(ChroneControl.ReadExact(stream, frame[2]));
            }
            else
            {
                throw new IOException("Unsupported Modbus function " + function);
            }
            frame.AddRange(ChroneControl.ReadExact(stream, 2));
            ushort crc = Crc(frame.GetRange(0, frame.Count - 2));
            if (frame[frame.Count - 2] != (byte)crc || frame[frame.Count - 1] != (byte)(crc >> 8))
            {
                throw new IOException("Modbus CRC error");
            }
            return frame.ToArray();
        }

        private static ushort Crc(List<byte> bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
