// Stand-in for BO_Chrone's board status word, written from the service's calls.
// Bits: 14 autosearch running, 12 measurement finished (data ready), 8 error (data corrupt),
// 0 data valid.
using System;

namespace BO_Chrone
{
    public class MainStatus
    {
        private readonly int word;

        /// <summary>
        /// Two bytes, high byte first.
        /// </summary>
        public MainStatus(byte[] status)
        {
            word = status[0] << 8 | status[1];
        }

        public bool Autosearch => (word & 1 << 14) != 0;
        public bool DataReady => (word & 1 << 12) != 0;
        public bool DataCorrupt => (word & 1 << 8) != 0;

        /// <summary>
        /// The 16 bits, highest first, in four groups of four: "0001 0000 0000 0001".
        /// </summary>
        public override string ToString()
        {
            string bits = Convert.ToString(word, 2).PadLeft(16, '0');
            return bits.Substring(0, 4) + " " + bits.Substring(4, 4) + " " + bits.Substring(8, 4) + " " + bits.Substring(12, 4);
        }
    }
}
