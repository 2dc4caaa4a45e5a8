/*
 * Declares eleven length units in alphabetical order, numbered from zero in that order.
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
