// Stand-in for BO_Chrone's pulse-height analysis of one phase (layout in ChroneData.cs).
using System;

namespace BO_Chrone
{
    public class AnData
    {
        /// <summary>
        /// offset is the number of lowest windows left out as noise.
        /// </summary>
        public AnData(ChroneData data, char phase, int offset)
        {
            byte[] block = phase == 'A' ? data.ph_a : phase == 'B' ? data.ph_b : phase == 'C' ? data.ph_c : null;
            if (block == null)
            {
                throw new ArgumentException("Phase must be A, B or C", nameof(phase));
            }
            double scale = ChroneData.ReadUInt32(data.settings, 0);
            double seconds = ChroneData.ReadUInt32(data.settings, 4) / 1000.0;
            an_pos = new AnHalf(block, 0, offset, scale, seconds);
            an_neg = new AnHalf(block, ChroneData.Windows, offset, scale, seconds);
        }

        public AnHalf an_pos { get; }
        public AnHalf an_neg { get; }
    }

    public class AnHalf
    {
        internal AnHalf(byte[] block, int first, int offset, double scale, double seconds)
        {
            double width = scale / ChroneData.Windows;
            double logSum = 0, logFirst = 0, logLast = 0;
            for (int i = offset; i < ChroneData.Windows; i++)
            {
                double rate = ChroneData.ReadUInt32(block, (first + i) * 4) / seconds;
                // Qm: the upper edge of the highest window that repeats at least 10 times a second.
                if (rate >= 10)
                {
                    QM = (i + 1) * width;
                }
                double log = Math.Log10(Math.Max(rate, 1));
                if (i == offset) logFirst = log;
                logLast = log;
                logSum += log;
            }
            // NQN: the area under log10 of the pulse rate over the amplitude windows, trapezoid rule.
            NQN = width * (logSum - (logFirst + logLast) / 2);
        }

        public double QM { get; }
        public double NQN { get; }
    }
}
