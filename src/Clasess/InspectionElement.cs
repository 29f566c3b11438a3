/*
 * Counts created instances in the shared static Counter, which starts at -1 so the first instance
 * brings it to 0.
 */
using BO_Chrone;

namespace ChroneService.Clasess
{
    public class InspectionElement
    {
        public InspectionElement()
        {
            Counter++;
        }

        public ChroneControl Python { get; set; }
        public int IdElement { get; set; }        
        public static int Counter = -1;

    }
}
