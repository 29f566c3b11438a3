/*
 * Holds one named entry's timing values, cycle counter and connection; the timeouts default to
 * 300000 and 60000.
 */
namespace ChroneService.Clasess
{
    public class Settings
    {
        public string Name { get; set; }
        public int TimeOutSleep { get; set; } = 300000;
        public int TimeOutStep { get; set; } = 60000;
        public int CounterCycle { get; set; } = 0;

        public ConnectionPython Connector { get; set; }
    }
}
