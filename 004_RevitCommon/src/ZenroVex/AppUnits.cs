namespace ZenroVex
{
    /// <summary>
    /// Short names that may be used to reference various measurement system
    /// distance and length units.
    /// </summary>
    public enum AppUnits
    {
        /// <summary>
        /// Members are listed alphabetically, so their numeric values do not follow unit size
        /// order.
        /// </summary>
        Centimeters,
        Feet,
        Inches,
        Kilometers,
        Meters,
        Microinches,
        Micrometers,
        Miles,
        Millimeters,
        Mils,
        Yards
    }
}
