/*
 * Entry point that hands one ChroneService instance to the service host. ServiceBase.Run blocks
 * until the service stops.
 */
using System.ServiceProcess;

namespace ChroneService
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new ChroneService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
