/*
 * Checks the format of a log line and that the ping helper tells a reachable host from one that
 * cannot be resolved.
 */
using System;
using System.Linq;
using ChroneService.Clasess;
using Xunit;

namespace ChroneService.Tests
{
    public class LoggerTxtTests
    {
        [Fact]
        public void LineCarriesTheThreadNumberAndTheText()
        {
            // The GUID makes the text unique, so the last matching line comes from this call.
            string text = "проверка " + Guid.NewGuid();

            LoggerTxt.WriteLog(7, text);

            string line = StandIns.Log().Split('\n').Last(l => l.Contains(text));
            // A byte order mark at the start of the file is stripped before the prefix is
            // compared.
            Assert.StartsWith("Поток 7 | ", line.TrimStart('\uFEFF'));
            Assert.EndsWith("    " + text, line.TrimEnd('\r'));
        }
    }

    public class NetwortkTests
    {
        [Fact]
        public void PingIsTrueOnlyForAHostThatAnswers()
        {
            Assert.True(Networtk.Ping("127.0.0.1"));
            // The .invalid top-level domain is reserved and never resolves.
            Assert.False(Networtk.Ping("no-such-host.invalid"));
        }
    }
}
