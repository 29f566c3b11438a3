/*
 * Entity row tying a nullable zone value to a group number and its Groups entry.
 */
namespace ChroneService
{
    using System;
    
    public class GroupData
    {
        public int Id { get; set; }
        public int Group { get; set; }
        public Nullable<double> Zone { get; set; }
    
        public virtual Groups Groups { get; set; }
    }
}
