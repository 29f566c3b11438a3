namespace ChroneService.DataTable
{
    public static class Types
    {
        /// <summary>
        /// Phase and half-period whose Qm is compared with the mode level; codes 1 to 6, so an
        /// unset 0 matches none.
        /// </summary>
        public enum LevelMode
        {
            N1 = 1,
            N2 = 2,
            N3 = 3,
            N4 = 4,
            N5 = 5,
            N6 = 6
        }
    }
}
