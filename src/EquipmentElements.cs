/*
 * Entity row for one element of a piece of equipment. It holds a nullable setting, a severity
 * level, three offsets and an active flag, and links to its ConnectionPython, Equipment,
 * SeverityLevels and its Values.
 */
namespace ChroneService
{
    using System;
    using System.Collections.Generic;
    
    public class EquipmentElements
    {
        /// <summary>
        /// New instances start with an empty Values set, so items can be added without a null
        /// check.
        /// </summary>
        public EquipmentElements()
        {
            this.Values = new HashSet<Values>();
        }
    
        public int Id { get; set; }
        public string Name { get; set; }
        public Nullable<int> EquipmentId { get; set; }
        public Nullable<int> Setting { get; set; }
        public Nullable<int> SeverityLevel { get; set; }
        public Nullable<int> offsetpoint_A { get; set; }
        public Nullable<int> offsetpoint_B { get; set; }
        public Nullable<int> offsetpoint_C { get; set; }
        public Nullable<bool> active { get; set; }
    
        public virtual ConnectionPython ConnectionPython { get; set; }
        public virtual Equipment Equipment { get; set; }
        public virtual ICollection<Values> Values { get; set; }
        public virtual SeverityLevels SeverityLevels { get; set; }
    }
}
