/*
 * Entity Framework context over a database-first model, exposing one DbSet per entity type. It is
 * built either from the named configuration entry or from a full connection string such as
 * ConnectingString.GetConnectionString.
 */
namespace ChroneService
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class Entities : DbContext
    {
        public Entities()
            : base("name=Entities")
        {
        }
    
        public Entities(string con)
            : base(con)
        {
        }
    
        /// <summary>
        /// Throwing here makes any attempt to build the model by code-first conventions fail. The
        /// model must come from the metadata resources named in the connection string.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<ConnectionModbus> ConnectionModbus { get; set; }
        public virtual DbSet<ConnectionPython> ConnectionPython { get; set; }
        public virtual DbSet<CriticalParams> CriticalParams { get; set; }
        public virtual DbSet<Equipment> Equipment { get; set; }
        public virtual DbSet<EquipmentElements> EquipmentElements { get; set; }
        public virtual DbSet<GroupData> GroupData { get; set; }
        public virtual DbSet<Groups> Groups { get; set; }
        public virtual DbSet<ModeLevel> ModeLevel { get; set; }
        public virtual DbSet<SetPoints> SetPoints { get; set; }
        public virtual DbSet<SeverityLevels> SeverityLevels { get; set; }
        public virtual DbSet<Units> Units { get; set; }
        public virtual DbSet<Values> Values { get; set; }
    }
}
