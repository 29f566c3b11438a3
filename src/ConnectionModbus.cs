/*
 * Entity row for a Modbus connection: address, optional port, name and optional group number.
 */
namespace ChroneService
{
    using System;
    
    public class ConnectionModbus
    {
        public int Id { get; set; }
        public string ip { get; set; }
        public Nullable<int> port { get; set; }
        public string Name { get; set; }
        public Nullable<int> Group { get; set; }
    }
}
