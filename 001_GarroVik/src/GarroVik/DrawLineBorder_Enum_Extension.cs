namespace GarroVik
{
    public static class DrawLineBorder_Enum_Extension
    {
        /// <summary>
        /// Whether every side of border is drawn: All contains Top, Top does not contain All.
        /// </summary>
        public static bool Contains(this DrawLineBorder_Enum value, DrawLineBorder_Enum border)
        {
            return (value & border) == border;
        }
    }
}
