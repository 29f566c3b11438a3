/*
 * Saves the four connection parameters held in ConnectingString to a file under the common
 * application-data folder with DataContractSerializer, and restores them at startup. Saving and
 * loading share one file path and one serialized type, ConnectionDb. After loading, it opens an
 * Entity Framework context with the resulting connection string and queries one ConnectionModbus
 * row, so a bad file or an unreachable database shows up in the log.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace ChroneService
{
    public class ConnecitonDBSerialze
    {
        static string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        static string path = appData + "\\1807-34\\DbConnection.dat";
        static string direct = appData + "\\1807-34";

        public static void SaveDbConnection()
        {
            // Copies whatever ConnectingString holds at the moment of the call.
            ConnectionDb db = new ConnectionDb();
            db.IpAdr = ConnectingString.IpAdr;
            db.DBName = ConnectingString.DBName;
            db.Login = ConnectingString.Login;
            db.Password = ConnectingString.Password;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(direct);
            }

            DataContractSerializer formatter = new DataContractSerializer(typeof(ConnectionDb));
            // FileMode.Create truncates an existing file, so each save replaces the previous
            // settings entirely.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                formatter.WriteObject(fs, db);
            }

            
        }

        /// <summary>
        /// Passing false for write suppresses both error log entries, so failures stay silent.
        /// </summary>
        public static void LoadDbConnection(bool write = true)
        {
            ConnectionDb db = null;
            DataContractSerializer formatter = new DataContractSerializer(typeof(ConnectionDb));
            try
            {
                // OpenOrCreate creates an empty file when none exists. Reading that file throws,
                // which lands in the catch below and leaves ConnectingString at its defaults.
                using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate))
                {
                    db = (ConnectionDb)formatter.ReadObject(fs);
                }

                //Изменение строки подключения

                if (db != null)
                {
                    ConnectingString.IpAdr = db.IpAdr;
                    ConnectingString.DBName = db.DBName;
                    ConnectingString.Login = db.Login;
                    ConnectingString.Password = db.Password;
                    LoggerTxt.WriteLog(-1, 
                        "Подключение по параметрам " + ConnectingString.IpAdr + "; " + ConnectingString.DBName + "; "
                       + ConnectingString.Login + "; " + "***" + "; ");

                }

            }
            catch (Exception ex)
            {
                if (write)
                    LoggerTxt.WriteLog(-1, "Ошибка сериализация подключения к базе" + ex.ToString());

            }
            // This runs even when loading failed, testing whichever values ConnectingString now
            // holds. FirstOrDefault forces a real query, so connection and mapping errors surface
            // here rather than later.
            try
            {
                using (Entities base1 = new Entities(ConnectingString.GetConnectionString()))
                {
                    base1.ConnectionModbus.FirstOrDefault();

                }
            }
            catch (Exception ex)
            {
                if (write)
                    LoggerTxt.WriteLog(-1, "Ошибка подключения к базе" + ex.ToString());
            }

        }
    }
}
