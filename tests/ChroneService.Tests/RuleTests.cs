using System.IO;
using BO_Chrone;
using ChroneService.Type;
using Xunit;

namespace ChroneService.Tests
{
    public class RuleTests
    {
        private static readonly SetPoints SetPoints = new SetPoints { FirstValue = 500, SecondValue = 800 };

        /// <summary>
        /// Reads one measurement from a board stand-in serving the given pulse counts (2 s of
        /// measuring, full scale 1000 in 16 windows) and analyses it.
        /// </summary>
        private static Sample Measure(string counts)
        {
            string file = Path.GetTempFileName();
            // Each line of counts gives, per window, the pulses a channel saw in the 2 s
            // measurement.
            File.WriteAllText(file, "scale 1000\ntime 2000\nstatus 0001 0000 0000 0001\n" + counts);
            int port = StandIns.FreePort();
            var board = StandIns.StartBoard(port, file);
            try
            {
                var python = new ChroneControl("127.0.0.1", port);
                python.Connect();
                ChroneData data = python.GetData("000000");
                // Only time, settings and the three phase arrays are copied into the Values row
                // that Sample analyses.
                return new Sample(new Values { datetime = data.datetime, settings = data.settings, ph_a = data.ph_a, ph_b = data.ph_b, ph_c = data.ph_c });
            }
            finally
            {
                // Runs even when connecting or reading fails, so no board process or temporary
                // file is left behind.
                board.Kill();
                File.Delete(file);
            }
        }

        private static Sample WithMaxQm(string max)
        {
            Sample sample = Measure("A+ 40\nA- 40\nB+ 40\nB- 40\nC+ 40\nC- 40\n");
            // Every Qm but QmNegC is set to 100, so the argument alone decides the largest value
            // the rule sees.
            sample.QmPosA = sample.QmNegA = sample.QmPosB = sample.QmNegB = sample.QmPosC = "100";
            sample.QmNegC = max;
            return sample;
        }

        [Fact]
        public void QmIsTheTopWindowAtTenPulsesASecondAndZeroWithoutOne()
        {
            Sample sample = Measure("A+ 40 30 20 19\nA- 19 19\nB+ 20\nB- 20 0 20\nC+ 0\nC- 25 25 25 25 25 25 25 25 25 25 25 25 25 25 25 25\n");

            // 1000 over 16 windows gives 62.5 per window, and ten pulses a second over 2 s needs
            // 20 counts; A+ reaches 20 up to its third window, so 3 × 62.5 = 187.5, while A- with
            // 19 never does and gives 0.
            Assert.Equal("187.5", sample.QmPosA);
            Assert.Equal("0", sample.QmNegA);
            Assert.Equal("62.5", sample.QmPosB);
            Assert.Equal("187.5", sample.QmNegB);
            Assert.Equal("0", sample.QmPosC);
            // Sixteen windows of 25 each reach the threshold, so 16 × 62.5 = 1000, the full scale.
            Assert.Equal("1000", sample.QmNegC);
            Assert.True(sample.StatusReg);
        }

        [Fact]
        public void EachSetPointHoldsFromItsValueOn()
        {
            // The first flag holds in all three cases; 500 sets the second, 800 sets the third but
            // not the second.
            Assert.Equal(new[] { true, false, false, false }, RuleLevel.SeverityLvl(WithMaxQm("499"), 0, SetPoints, 0, "test"));
            Assert.Equal(new[] { true, true, false, false }, RuleLevel.SeverityLvl(WithMaxQm("500"), 0, SetPoints, 0, "test"));
            Assert.Equal(new[] { true, false, true, false }, RuleLevel.SeverityLvl(WithMaxQm("800"), 0, SetPoints, 0, "test"));
        }

        [Fact]
        public void ModeLevelIsPassedOnlyAboveIt()
        {
            Sample sample = WithMaxQm("100");

            // With the fourth argument 400, the last flag stays false when the second argument
            // equals 400 and turns true at 401.
            Assert.False(RuleLevel.SeverityLvl(sample, 400, SetPoints, 400, "test")[3]);
            Assert.True(RuleLevel.SeverityLvl(sample, 401, SetPoints, 400, "test")[3]);
        }
    }
}
