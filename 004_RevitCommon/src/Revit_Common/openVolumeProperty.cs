/*
 * Turns a document's volume-and-area calculation flag on or off by reaching into internal types
 * through reflection. It first looks for a class named APIAppEventsExternalCache in the assembly
 * that defines Document. If that class exists, the flag is set on the object returned by its
 * static Get method. Otherwise it goes from the document's Settings through EventsGetter to a
 * nested object and sets the flag there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Revit_Common;
using ProductSettings;

namespace Revit_Common
{
    public static class openVolumeProperty
    {
        [MethodImpl(MethodImplOptions.NoInlining)]


        public static bool CalculateVolumeArea2(this Document doc, bool value)
        {
            // The match is by simple class name, and only the first match is used.
            List<Type> possibleTypes = (from a in doc.GetType().Assembly.GetTypes() where (a.IsClass && a.Name.Equals("APIAppEventsExternalCache")) select a).ToList<Type>();
            object[] parameters = new object[] { doc };
           

           
            if (possibleTypes.Count > 0)
            {
                Type APIAppEventsExternalCacheTypee = possibleTypes[0];
                // Argument types come from doc's runtime type, so only a Get overload taking
                // exactly that type is found.
                Type[] parameterTypes = (from a in parameters select a.GetType()).ToArray<Type>();
                object appCache = APIAppEventsExternalCacheTypee.GetMethod("Get", parameterTypes).Invoke(null, parameters);
                appCache.GetType().GetProperty("CalculateVolumeArea").SetValue(appCache, value, null);
            }
            else
            {
                object dbDoc = doc.Settings;
                object eventsGetter2 = dbDoc.GetType().GetProperty("EventsGetter").GetValue(dbDoc, null);
                // The nested property's name is read from the string resource table.
                object callbacks = eventsGetter2.GetType().GetProperty((string)GetString(1748)).GetValue(eventsGetter2, null);
                callbacks.GetType().GetProperty("CalculateVolumeArea").SetValue(callbacks, value, null);
            }

            // The input flag is returned as given, not read back from the object.
            return value;
        }

        internal static object GetString(int index)
        {
            return ResourceManager.StringResources.sLeW63PtFK(index);
        }

    }
}
