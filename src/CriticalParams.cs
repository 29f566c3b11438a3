/*
 * Entity row holding only an integer key and a name.
 */
namespace ChroneService
{
    public class CriticalParams
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
