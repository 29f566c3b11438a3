namespace ChroneService
{
    /// <summary>
    /// Entity row for one group of zones.
    /// </summary>
    public class Groups
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
