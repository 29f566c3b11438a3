/*
 * Holds the two nullable thresholds that RuleLevel.SeverityLvl compares the largest Qm against.
 * The constructor starts the collection empty so a new instance never holds null.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace ChroneService
{
    /// <summary>
    /// Set point
    /// </summary>
    public class SetPoints
    {
        public SetPoints()
        {
            this.SeverityLevels = new HashSet<SeverityLevels>();
        }

        public int Id { get; set; }
        public Nullable<double> FirstValue { get; set; }
        public Nullable<double> SecondValue { get; set; }

        public virtual ICollection<SeverityLevels> SeverityLevels { get; set; }
    }
}
