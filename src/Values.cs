/*
 * Is one stored recording: a timestamp, a settings block and three phase byte arrays for an
 * element. Sample's constructor reads all of these but not humidity or temp.
 */
using System;
using System.Web;

namespace ChroneService
{
    public class Values
    {
        public int Id { get; set; }
        public Nullable<System.DateTime> datetime { get; set; }
        public byte[] settings { get; set; }
        public byte[] ph_a { get; set; }
        public byte[] ph_b { get; set; }
        public byte[] ph_c { get; set; }
        public Nullable<int> ElementId { get; set; }
        public Nullable<double> humidity { get; set; }
        public Nullable<double> temp { get; set; }

        public virtual EquipmentElements EquipmentElements { get; set; }
    }
}
