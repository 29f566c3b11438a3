/*
 * Entity row with a nullable value and a criterial code, linked to many SeverityLevels. The
 * constructor starts that collection empty.
 */
namespace ChroneService
{
    using System;
    using System.Collections.Generic;
    
    public class ModeLevel
    {
        public ModeLevel()
        {
            this.SeverityLevels = new HashSet<SeverityLevels>();
        }
    
        public int Id { get; set; }
        public Nullable<double> Value { get; set; }
        public Nullable<int> Criterial { get; set; }
    
        public virtual ICollection<SeverityLevels> SeverityLevels { get; set; }
    }
}
