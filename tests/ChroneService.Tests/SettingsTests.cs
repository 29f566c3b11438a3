/*
 * Checks that the connection settings saved to CommonApplicationData come back on load, the
 * formats of the three connection strings, and that the completeness check needs all four
 * settings.
 */
using System;
using System.IO;
using Xunit;

namespace ChroneService.Tests
{
    public class ConnecitonDBSerialzeTests
    {
        [Fact]
        public void SavedSettingsAreLoadedBack()
        {
            string[] saved = { ConnectingString.IpAdr, ConnectingString.DBName, ConnectingString.Login, ConnectingString.Password };
            ConnecitonDBSerialze.SaveDbConnection();
            // All four settings are overwritten so that only loading can bring the saved values
            // back.
            ConnectingString.IpAdr = ConnectingString.DBName = ConnectingString.Login = ConnectingString.Password = "changed";

            ConnecitonDBSerialze.LoadDbConnection();

            Assert.Equal(saved, new[] { ConnectingString.IpAdr, ConnectingString.DBName, ConnectingString.Login, ConnectingString.Password });
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Assert.True(File.Exists(Path.Combine(appData, "1807-34", "DbConnection.dat")));
        }
    }

    public class ConnectingStringTests
    {
        [Fact]
        public void StringsCarryTheFourSettings()
        {
            string ado = ConnectingString.GetConnectionStringForAdo();

            Assert.Equal($"Host={ConnectingString.IpAdr};Database={ConnectingString.DBName};Username={ConnectingString.Login};Password={ConnectingString.Password};Pooling=true", ado);
            Assert.Contains("provider=Npgsql;provider connection string=\"" + ado + "\"", ConnectingString.GetConnectionString());
            // This string uses the SQL Server key names, not the Npgsql ones of the other two.
            Assert.StartsWith("Data Source=host;Initial Catalog=base;Persist Security Info=True;User ID=user;Password=pass",
                ConnectingString.GetDBConnection("host", "base", "user", "pass").ConnectionString);
        }

        [Fact]
        public void CheckedFullParamNeedsAllFour()
        {
            string login = ConnectingString.Login;
            Assert.True(ConnectingString.CheckedFullParam());
            try
            {
                // The shared static login is restored in finally so that later tests see the
                // original value.
                ConnectingString.Login = "";
                Assert.False(ConnectingString.CheckedFullParam());
            }
            finally
            {
                ConnectingString.Login = login;
            }
        }
    }
}
