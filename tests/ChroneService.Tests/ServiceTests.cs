using System;
using System.Linq;
using System.Threading;
using Npgsql;
using Xunit;

namespace ChroneService.Tests
{
    [Collection("stand-ins")]
    public class ServiceTests
    {
        private static bool Stored(int element, DateTime since)
        {
            using (var db = new Entities(ConnectingString.GetConnectionString()))
            {
                return db.Values.Where(value => value.ElementId == element && value.datetime >= since).FirstOrDefault() != null;
            }
        }

        private static void SetSlavePort(int port)
        {
            StandIns.Execute("UPDATE \"ConnectionModbus\" SET port = @port WHERE \"Id\" = 1", new NpgsqlParameter("port", port));
        }

        [Fact]
        public void OnDebugLoadsTheSavedSettingsAndStartsTheRound()
        {
            ConnecitonDBSerialze.SaveDbConnection();
            ConnectingString.DBName = "not-saved";
            int logStart = StandIns.Log().Length;
            DateTime since = DateTime.Now;

            // On a thread of its own, as the service manager calls it: xunit would otherwise wait
            // for the never-ending async watchdog that OnStart starts.
            var start = new Thread(new ChroneService().onDebug);
            start.Start();
            start.Join();

            Assert.Equal("1807-34", ConnectingString.DBName);
            Assert.True(StandIns.WaitFor(() => Stored(1, since) && Stored(2, since), 60));
            Assert.Contains("    Start", StandIns.Log().Substring(logStart));
        }

        [Fact]
        public void RoundStoresAndRatesEachBoard()
        {
            // Each Reading publishes on ConnectionModbus 1: this one gets a port of its own.
            int logStart = StandIns.Log().Length;
            DateTime since = DateTime.Now;
            SetSlavePort(StandIns.FreePort());
            Reading reading;
            try
            {
                reading = new Reading();
            }
            finally
            {
                SetSlavePort(15020);
            }
            new Thread(reading.Start).Start();

            Assert.True(StandIns.WaitFor(() => Stored(2, since), 60));
            string log = StandIns.Log().Substring(logStart);
            Assert.Contains("Element 1 Сигнализация: Уставка 1 = False, Уставка 2 = False, Доп.Уставка = False", log);
            Assert.Contains("Element 2 Сигнализация: Уставка 1 = True, Уставка 2 = False, Доп.Уставка = True", log);
        }
    }
}
