/*
 * Entity row for a connection with a url, optional port, interval and unit, linked to its
 * EquipmentElements and to one Units entry. The constructor starts with an empty HashSet, so a new
 * object has a non-null collection.
 */
namespace ChroneService
{
    using System;
    using System.Collections.Generic;
    
    public class ConnectionPython
    {
        public ConnectionPython()
        {
            this.EquipmentElements = new HashSet<EquipmentElements>();
        }
    
        public Nullable<int> port { get; set; }
        public int Id { get; set; }
        public string url { get; set; }
        public Nullable<double> Interval { get; set; }
        public Nullable<int> IntervalUnit { get; set; }
        public string Name { get; set; }
        public Nullable<double> minutthreadmeasurment { get; set; }
    
        public virtual ICollection<EquipmentElements> EquipmentElements { get; set; }
        public virtual Units Units { get; set; }
    }
}
