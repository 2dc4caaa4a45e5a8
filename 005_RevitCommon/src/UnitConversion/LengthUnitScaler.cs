/*
 * Produces a length scale factor: how many of the user's chosen display units make up one foot. It
 * starts from 0.3048 meters per foot and multiplies by the units-per-meter factor for the unit
 * named in the shared product settings.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;

using Element = Autodesk.Revit.DB.Element;
using System.Collections.Concurrent;
using Autodesk.Revit.UI.Selection;


namespace UnitConversion
{
    internal class LengthUnitScaler
    {
        /// <summary>
        /// Meters per foot, fixed by the constructor.
        /// </summary>
        private double m;

        public LengthUnitScaler()
        {
            m = 0.3048;
        }

        public double GetScaledLength()
        {
            // Each call starts again from the stored meters-per-foot base.
            double m = this.m;
            switch ((string)ProductSettings.CommonSettings.getSettings.Unit)
{
// in mm
case "SADL37WtWn8T159XhGJb":
// For example, 1000 × 0.3048 = 304.8 millimetres per foot.
m = 1000d * m; break;
// in meter
case "EMxJLq8r7VP2996MP4Gn":
m = 1d * m; break;
// in cm
case "OStU6X8IubhUqAzlCIIV":
m = 100d * m; break;
// in feets
case "FlZ0CA8QF8O92MPE1gVj":
// 3.28084 × 0.3048 ≈ 1.0, so choosing feet yields a factor of about one.
m = 3.28084 * m; break;
// in inch
case "tFClSB8XOZ57LiM0hPJ3":
m = 39.3701 * m; break;
case "UFAiKh82N8hPsweKXbJ2":
m = 1e+06 * m; break;
case "uVei6s8ZTWF0nmYA0M5y":
m = 0.001 * m; break;
case "ZqGpO48nuZpTPk8zmktO":
m = 39370.1 * m; break;
case "Zr8tQ88szvaXvJ7SNfOD":
m = 0.000621371 * m; break;
case "HHhgV60V6yDq57i1RuOH":
m = 1.09361 * m; break;
case "R8mRG70X_c1Jhn5qGg_Y":
m = 3.937007874e+07 * m; break;
default:
// An unrecognised unit setting returns 1 outright, without applying the meters-per-foot base.
m = 1d; break;
}
            return m;
        }

    }
}
