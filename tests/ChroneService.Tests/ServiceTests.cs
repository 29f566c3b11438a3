using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BO_Chrone;
using ChroneService.Clasess;
using Npgsql;
using Xunit;

namespace ChroneService.Tests
{
    [Collection("stand-ins")]
    public class ServiceTests
    {
        /// <summary>
        /// True when any row of the element carries a time at or after the given moment, so rows
        /// from earlier tests do not count.
        /// </summary>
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

        /// <summary>
        /// Each Reading publishes on ConnectionModbus 1: this one gets a port of its own.
        /// </summary>
        private static Reading NewReading()
        {
            SetSlavePort(StandIns.FreePort());
            try
            {
                // The port is restored in finally even when the constructor throws.
                return new Reading();
            }
            finally
            {
                SetSlavePort(15020);
            }
        }

        private static object Call(object target, string method, params object[] arguments)
        {
            // Exceptions thrown inside the method come back wrapped in TargetInvocationException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
        }

        [Fact]
        public void OnDebugLoadsTheSavedSettingsAndStartsTheRound()
        {
            ConnecitonDBSerialze.SaveDbConnection();
            // Overwriting the database name proves that onDebug loads the settings saved just
            // before.
            ConnectingString.DBName = "not-saved";
            // Only the log text after this offset is checked, so lines from earlier tests cannot
            // pass the test.
            int logStart = StandIns.Log().Length;
            DateTime since = DateTime.Now;

            // On a thread of its own, as the service manager calls it: xunit would otherwise wait
            // for the never-ending async watchdog that OnStart starts.
            var service = new ChroneService();
            var start = new Thread(service.onDebug);
            start.Start();
            start.Join();

            Assert.Equal("1807-34", ConnectingString.DBName);
            Assert.True(StandIns.WaitFor(() => Stored(1, since) && Stored(2, since), 60));
            Assert.Contains("    Start", StandIns.Log().Substring(logStart));

            // Continuing after a pause leaves the running round alone instead of starting a second.
            var resume = new Thread(() => Call(service, "OnContinue")) { IsBackground = true };
            resume.Start();
            Assert.True(resume.Join(5000));
        }

        [Fact]
        public void RoundStoresAndRatesEachBoard()
        {
            int logStart = StandIns.Log().Length;
            DateTime since = DateTime.Now;
            Reading reading = NewReading();
            new Thread(reading.Start).Start();

            Assert.True(StandIns.WaitFor(() => Stored(2, since), 60));
            string log = StandIns.Log().Substring(logStart);
            Assert.Contains("Element 1 Сигнализация: Уставка 1 = False, Уставка 2 = False, Доп.Уставка = False", log);
            Assert.Contains("Element 2 Сигнализация: Уставка 1 = True, Уставка 2 = False, Доп.Уставка = True", log);
        }

        [Fact]
        public void ABoardUnreachableAtStartIsKeptAndDoesNotEndTheRound()
        {
            // FreePort releases the port and nothing listens on it, so board 3 cannot be reached.
            StandIns.Execute("INSERT INTO \"ConnectionPython\" (\"Id\", port, url) VALUES (3, @port, @url)", new NpgsqlParameter("port", StandIns.FreePort()), new NpgsqlParameter("url", "127.0.0.1"));
            try
            {
                Reading reading = NewReading();
                var python = (ChroneControl)Call(reading, "GetPython", new EquipmentElements { Id = 3, Name = "Element 3", Setting = 3 });
                var round = (Task<List<Task<bool[]>>>)Call(reading, "Inspection", new List<InspectionElement> { new InspectionElement { Python = python, IdElement = 3 } }, DateTime.Now);

                // The round holds one task for the single element, and its four flags must all be
                // false.
                Assert.Equal(new[] { false, false, false, false }, round.Result.Single().Result);
            }
            finally
            {
                // The row is removed even after a failure, so Id 3 is free for the next run.
                StandIns.Execute("DELETE FROM \"ConnectionPython\" WHERE \"Id\" = 3");
            }
        }
    }
}
