/*
 * Runs as a Windows service. Startup waits ten seconds, then starts a background loop that keeps a
 * database service running. It then loads the saved connection settings into ConnectingString and
 * runs Reading.Start on a dedicated thread. Stopping aborts that thread, and continuing starts the
 * work again only if no Reading was ever created.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO.Ports;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;


namespace ChroneService
{
    public partial class ChroneService : ServiceBase
    {

        Reading reading;
        Thread readingThread;

        public ChroneService()
        {
            InitializeComponent();
            this.CanStop = true;
            this.CanPauseAndContinue = true;
            this.AutoLog = true;
        }

        /// <summary>
        /// Runs the service's startup path directly, outside the service host. The argument is
        /// null, and OnStart never reads it.
        /// </summary>
        public void onDebug()
        {
            OnStart(null);
        }
        protected override void OnStart(string[] args)
        {
            System.Threading.Thread.Sleep(10000);

            // CheckServiceDB returns at its first await, so the watchdog runs on a pool thread and
            // startup does not wait for the database service.
            CheckServiceDB();



            LoggerTxt.WriteLog( -1, "OnStart");
            // This must come before Reading is created so that ConnectingString already holds the
            // saved host, database and credentials.
            ConnecitonDBSerialze.LoadDbConnection();
            reading = new Reading();
            readingThread = new System.Threading.Thread(reading.Start);
            readingThread.Start();

        }


        protected override void OnStop()
        {
            try
            {
                // Every exception from aborting or sleeping is swallowed, so the stop request
                // itself does not fail.
                readingThread.Abort();
                System.Threading.Thread.Sleep(1000);
            }
            catch { }
        }

        protected override void OnContinue()
        {
            // Pausing stops nothing, so resuming starts only what is not running yet.
            if (reading == null)
                OnStart(null);
        }


        private async void CheckServiceDB()
        {
            await Task.Run(() =>
           {
               // Loops for the life of the process. Every five seconds it checks the named service
               // and, if it is not running, starts it and waits up to 30 seconds. A missing
               // service, lack of rights or a timeout is ignored and retried on the next round.
               while (true)
               {


                   #region BDConnect
                   try
                   {
                       using (ServiceController service = new ServiceController("postgresql-x64-13"))
                       if (service.Status != ServiceControllerStatus.Running)
                       {
                           service.Start();
                           service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                       }
                   }
                   catch { }




                   #endregion
                   System.Threading.Thread.Sleep(5000);
                   GC.Collect();
                   GC.WaitForPendingFinalizers();
               }
           });

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
