/*
 * Links a set point and a mode level, by both an id and an object reference, to the equipment
 * elements using this alarm level. The constructor gives the element collection an empty set.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace ChroneService
{
    /// <summary>
    /// Уровни аварийных сигналов
    /// </summary>
    public class SeverityLevels
    {
        public SeverityLevels()
        {
            this.EquipmentElements = new HashSet<EquipmentElements>();
        }

        public int Id { get; set; }
        public Nullable<int> SetPoint { get; set; }
        public Nullable<int> ModeLevel { get; set; }

        public virtual ICollection<EquipmentElements> EquipmentElements { get; set; }
        public virtual ModeLevel ModeLevel1 { get; set; }
        public virtual SetPoints SetPoints { get; set; }
    }
}
