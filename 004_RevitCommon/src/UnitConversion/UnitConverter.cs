/*
 * Computes a length scale factor from the unit named in the product's common settings. It starts
 * from the stored metres-per-foot base and multiplies it by a fixed factor. The factor is chosen
 * by comparing the settings unit against strings from the resource table, and if no string
 * matches, the base is dropped and 1 is returned. The static helpers fetch the settings, cast them
 * and compare the strings.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace UnitConversion
{
	internal class UnitConverter
	{
		private double lengthFactor;

		public UnitConverter()
		{
			lengthFactor = 0.3048;
		}

		/// <summary>
		/// Example: the branch with factor 100 returns 100 × 0.3048 = 30.48, and the 3.28084 branch
		/// returns about 1.0.
		/// </summary>
		public double ConvertLength()
		{
			// Each call starts again from the stored metres-per-foot base.
			double lengthFactor = this.lengthFactor;
			string text = (string)GetSettingsUnit(GetCommonSettings());

			if (StringEquals(text, GetString(338)))
			{
				lengthFactor = 3.28084 * lengthFactor;
			}
			else if (StringEquals(text, GetString(1348)))
			{
				lengthFactor = 100d * lengthFactor;
			}
			else if (StringEquals(text, GetString(1374)))
			{
				lengthFactor = 39.3701 * lengthFactor;
			}
			else if (StringEquals(text, GetString(1390)))
			{
				lengthFactor = 0.001 * lengthFactor;
			}
			else if (StringEquals(text, GetString(1414)))
			{
				lengthFactor = 1d * lengthFactor;
			}
			else if (StringEquals(text, GetString(1430)))
			{
				lengthFactor = 3.937007874e+07 * lengthFactor;
			}
			else if (StringEquals(text, GetString(1456)))
			{
				lengthFactor = 1e+06 * lengthFactor;
			}
			else if (StringEquals(text, GetString(1482)))
			{
				lengthFactor = 0.000621371 * lengthFactor;
			}
			else if (StringEquals(text, GetString(1496)))
			{
				lengthFactor = 1000d * lengthFactor;
			}
			else if (StringEquals(text, GetString(1522)))
			{
				lengthFactor = 39370.1 * lengthFactor;
			}
			else if (StringEquals(text, GetString(1534)))
			{
				lengthFactor = 1.09361 * lengthFactor;
			}
			else
			{
				// When nothing matches, the result is exactly 1, not 0.3048.
				lengthFactor = 1d;
			}

			return lengthFactor;
		}

		internal static object GetCommonSettings()
		{
			return ProductSettings.CommonSettings.getSettings;
		}

		internal static object GetSettingsUnit(object a)
		{
			return ((ProductSettings.CommonSettings)a).Unit;
		}

		internal static object GetString(int a)
		{
			return ResourceManager.StringResources.sLeW63PtFK(a);
		}

		internal static bool StringEquals(object a, object o)
		{
			// Both arguments are cast to string and compared by value, so two null values count as
			// equal.
			return (string)a == (string)o;
		}
	}
}
