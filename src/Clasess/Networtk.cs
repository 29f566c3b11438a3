using System.Net.NetworkInformation;

namespace ChroneService.Clasess
{
    public static class Networtk
    {
        /// <summary>
        /// Check target point is alive
        /// </summary>
        /// <param name="nameOrAddress"> ip addres or URL resource</param>
        public static bool PingHost(string nameOrAddress)
        {
            bool pingable = false;
            Ping pinger = null;

            try
            {
                pinger = new Ping();
                // Any ping reply other than Success counts as not reachable.
                pingable = pinger.Send(nameOrAddress).Status == IPStatus.Success;
            }
            catch (PingException)
            {
                // Discard PingExceptions and return false;
            }
            catch (System.Net.Sockets.SocketException)
            {
                // Mono throws this, not a PingException, for a name that does not resolve.
            }
            finally
            {
                pinger?.Dispose();
            }

            return pingable;
        }

        public static bool Ping(string nameOrAddress)
        {
            bool ping = false;
            // Up to three attempts; the 3 s wait follows every attempt, including a successful
            // one, so a call takes 3 to 9 seconds.
            for (int i = 0;i<=2; i++)
            {
                ping = PingHost(nameOrAddress);
                System.Threading.Thread.Sleep(3000);
                if (ping) break;
            }
            return ping;
        }
    }
}
