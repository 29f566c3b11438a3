/*
 * Describes one measurement scale by full and short name and a nullable Facrot value. It also
 * holds the ConnectionPython entries that use it, starting as an empty set.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace ChroneService
{
    /// <summary>
    /// Типы шкал измерения
    /// </summary>
    public class Units
    {
        public Units()
        {
            this.ConnectionPython = new HashSet<ConnectionPython>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string NameShort { get; set; }
        public Nullable<int> Facrot { get; set; }

        public virtual ICollection<ConnectionPython> ConnectionPython { get; set; }
    }
}
