/*
 * Holds the database host, name, login and password as process-wide static state, seeded with
 * defaults and overwritten by ConnecitonDBSerialze.LoadDbConnection. The methods turn these values
 * into an Entity Framework connection string for Npgsql with the DB model metadata, a bare Npgsql
 * string, or a SqlClient connection built from explicit arguments.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;

namespace ChroneService
{
    public static class ConnectingString
    {


        public static string IpAdr { get; set; } = "127.0.0.1";
        public static string DBName { get; set; } = "1807-34";
        public static string Login { get; set; } = "postgres";
        public static string Password { get; set; } = "<db-password>";

        /// <summary>
        /// Uses only its arguments and ignores the static properties. The connection is returned
        /// unopened.
        /// </summary>
        public static SqlConnection GetDBConnection(string DataSource, string InitialCatalog, string Login, string Password)
        {

            return new SqlConnection(
                    "Data Source=" + DataSource + ";Initial Catalog="
                    + InitialCatalog + ";Persist Security Info=True;User ID="
                    + Login + ";Password=" + Password + ";Pooling=true");
        }

        /// <summary>
        /// Builds the same format as GetConnectionString from the arguments. It returns false on
        /// any exception, and success means the whole ConnectionPython table was loaded through the
        /// model.
        /// </summary>
        public static bool CheckConnection(string ipAdr, string dBName, string loginDB, string passDB)
        {
            EntityConnectionStringBuilder sqlBuilder = new EntityConnectionStringBuilder();
            sqlBuilder.Metadata = @"res://*/DB.csdl|res://*/DB.ssdl|res://*/DB.msl";

            sqlBuilder.Provider = "Npgsql";
            sqlBuilder.ProviderConnectionString =
                "Host=" + ipAdr + ";Database="
                + dBName + ";Username=" + loginDB + ";Password="
                + passDB + ";Pooling=true";

            string conn = sqlBuilder.ConnectionString;

            try
            {
                Entities base1 = new Entities(conn);
                base1.Configuration.ProxyCreationEnabled = false;

                base1.ConnectionPython.Load();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        public static string GetConnectionString()
        {
            EntityConnectionStringBuilder sqlBuilder = new EntityConnectionStringBuilder();
            sqlBuilder.Metadata = @"res://*/DB.csdl|res://*/DB.ssdl|res://*/DB.msl";

            sqlBuilder.Provider = "Npgsql";
            sqlBuilder.ProviderConnectionString =
                "Host="+ IpAdr+";Database="
                + DBName + ";Username=" + Login + ";Password="
                + Password + ";Pooling=true";

            return sqlBuilder.ConnectionString;
        }
        /// <summary>
        /// Returns only the provider part, without the metadata wrapper, for direct Npgsql use.
        /// </summary>
        public static string GetConnectionStringForAdo()
        {
          return "Host=" + IpAdr + ";Database="
                + DBName + ";Username=" + Login + ";Password="
                + Password + ";Pooling=true"; 
        }


        /// <summary>
        /// Returns false if any of the four values is null or empty. Values made only of whitespace
        /// pass.
        /// </summary>
        public static bool CheckedFullParam()
        {
          
            if (string.IsNullOrEmpty(IpAdr)||string.IsNullOrEmpty(DBName)||
                string.IsNullOrEmpty(Login)||string.IsNullOrEmpty(Password))
            {
                return false;
            }
            return true;
        }

       
       
    }
    
    
}
