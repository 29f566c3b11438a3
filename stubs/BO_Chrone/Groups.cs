// Stand-in for BO_Chrone's zones wrapper, published by TcpSlave.WriteData.
namespace BO_Chrone
{
    public class Groups
    {
        public Groups(double?[] zones)
        {
            Zones = zones ?? new double?[0];
        }

        internal double?[] Zones { get; }
    }
}
