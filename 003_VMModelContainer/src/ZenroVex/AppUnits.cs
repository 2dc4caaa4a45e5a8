/*
 * Lists length units alphabetically; implicit values run from Centimeters 0 to Yards 10.
 */
namespace ZenroVex
{
    public enum AppUnits
    {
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
