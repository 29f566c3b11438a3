namespace ChroneService
{
    /// <summary>
    /// The four saved connection settings, written and read by ConnecitonDBSerialze.
    /// </summary>
    public class ConnectionDb
    {
        public string IpAdr { get; set; }
        public string DBName { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }
}
