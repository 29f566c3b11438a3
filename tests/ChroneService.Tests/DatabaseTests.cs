/*
 * Tests the connection check against the model database and a round trip of a Values row through
 * Entity Framework and the database.
 */
using System;
using System.Linq;
using Xunit;

namespace ChroneService.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void CheckConnectionIsTrueOnlyForTheModelDatabase()
        {
            Assert.True(ConnectingString.CheckConnection("127.0.0.1", "1807-34", "postgres", ""));
            // A database that does not exist on the same server must give false, not an exception.
            Assert.False(ConnectingString.CheckConnection("127.0.0.1", "no-such-database", "postgres", ""));
        }

        [Fact]
        public void ValuesRowStoredAsTheRoundStoresItIsReadBack()
        {
            // The byte arrays include 0, 255 and an empty array, so the binary columns must keep
            // edge values and emptiness.
            var stored = new Values { datetime = DateTime.Now, settings = new byte[] { 1, 2, 0, 255 }, ph_a = new byte[] { 9 }, ph_b = new byte[0], ph_c = new byte[] { 7, 7 }, ElementId = 2 };
            using (var data = new Entities(ConnectingString.GetConnectionString()))
            {
                try
                {
                    // Max over an empty table throws in Entity Framework, so the catch starts the
                    // ids at 1; otherwise the new id is two above the largest one.
                    stored.Id = data.Values.Max(prop => prop.Id) + 1 + 1;
                }
                catch
                {
                    stored.Id = 0 + 1;
                }
                data.Values.Add(stored);
                data.SaveChanges();
            }

            // A second context reads the row back from the database instead of returning the
            // object the first context still tracks.
            using (var data = new Entities(ConnectingString.GetConnectionString()))
            {
                Values read = data.Values.Where(prop => prop.Id == stored.Id).FirstOrDefault();
                Assert.Equal(stored.settings, read.settings);
                Assert.Equal(stored.ph_a, read.ph_a);
                Assert.Equal(stored.ph_b, read.ph_b);
                Assert.Equal(stored.ph_c, read.ph_c);
                Assert.Equal(2, read.ElementId);
            }
        }
    }
}
