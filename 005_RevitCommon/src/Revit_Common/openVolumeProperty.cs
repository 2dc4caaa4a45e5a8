/*
 * Turns the document's volume computation option on or off through reflection, so one call works
 * with whichever settings class the loaded Revit assembly exposes. It first searches the assembly
 * that defines the document's type for a class named AreasAndVolumesSettings. If that class is
 * found, its GetSettings result gets ComputeVolumes set. Otherwise the option is reached through
 * the document's Settings object and a nested settings property.
 */
using System;
using System.Linq;

using System.Reflection;
using Autodesk.Revit.DB;

namespace Revit_Common
{
    public static class openVolumeProperty
    {
        /// <summary>
        /// Returns the value it was given, not the setting read back after the change.
        /// </summary>
        public static bool CalculateVolumeArea2(this Document doc, bool value)
        {
            //AreasAndVolumesSettings
            var types = (from domainAssembly in ((Object)doc).GetType().Assembly.GetTypes() where domainAssembly.IsClass && domainAssembly.Name == "AreasAndVolumesSettings" select domainAssembly).ToList();

            if(types.Count > 0)
            {
                var type = types[0];

                var para = new object[] { doc };

                // The lookup types come from doc's runtime type, so GetSettings must declare
                // exactly that parameter type to be found.
                Type[] paraTypes = para.Select(con => con.GetType()).ToArray();
                var test = type.GetMethod("GetSettings", paraTypes);
                // The target is null because GetSettings is invoked as a static method.
                var obj = test.Invoke(null, para);

                obj.GetType().GetProperty("ComputeVolumes").SetValue(obj, value, null);

            }
            else
            {
                //PhysicalVolumesAndBuildingAreasSettings 
                var settings = doc.Settings;
                var test = settings.GetType().GetProperty("PhysicalVolumesAndBuildingAreasSettings");
                var targetSettings = test.GetValue(settings, null);

                // The name of the nested property is taken from a string table lookup.
                targetSettings = targetSettings.GetType().GetProperty((string)Resources.StringTable.Lflo7wUq6q(1748)).GetValue(targetSettings, null);

                targetSettings.GetType().GetProperty("ComputeVolumes").SetValue(targetSettings, value, null);
            }

            return value;
        }
    }
}
