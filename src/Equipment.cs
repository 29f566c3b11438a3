namespace ChroneService
{
    /// <summary>
    /// Entity row for one piece of equipment.
    /// </summary>
    public class Equipment
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
