// Stand-in for BO_Chrone's measurement block, written from the service's calls.
//
// Layout (all numbers big-endian):
//   settings: 128 bytes; bytes 0-3 the full scale (amplitude of the top window's upper edge),
//             bytes 4-7 the measuring time in ms, bytes 116-117 the status word (MainStatus).
//   ph_a, ph_b, ph_c: 128 bytes each, 32 uint32 pulse counts per amplitude window, lowest window
//             first: 16 windows of the positive half-period, then 16 of the negative one.
using System;

namespace BO_Chrone
{
    public class ChroneData
    {
        internal const int SettingsLength = 128;
        internal const int PhaseLength = 128;
        internal const int Windows = 16;

        public ChroneData(DateTime datetime, byte[] settings, byte[] ph_a, byte[] ph_b, byte[] ph_c)
        {
            this.datetime = datetime;
            this.settings = settings;
            this.ph_a = ph_a;
            this.ph_b = ph_b;
            this.ph_c = ph_c;
        }

        public DateTime datetime { get; }
        public byte[] settings { get; }
        public byte[] ph_a { get; }
        public byte[] ph_b { get; }
        public byte[] ph_c { get; }

        internal static uint ReadUInt32(byte[] bytes, int index)
        {
            return (uint)(bytes[index] << 24 | bytes[index + 1] << 16 | bytes[index + 2] << 8 | bytes[index + 3]);
        }
    }
}
