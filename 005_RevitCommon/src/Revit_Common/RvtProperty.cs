/*
 * Reads each parameter of a Revit element into a dictionary from parameter name to display text,
 * formatting each value according to its storage type. An optional caller-supplied list also
 * collects the parameter names. That list is shared state: names are appended across calls, so
 * passing one list for many elements builds the union of their columns in first-seen order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace Revit_Common
{
     public class RvtProperty
    {
        /// <summary>
        /// The first value seen for a name wins, and later parameters with the same name are
        /// skipped. If any step throws, the entries collected so far are returned, so the result
        /// can be partial.
        /// </summary>
        public Dictionary<string, string> GetProperties(Element element, List<string> PropertyColumn = null)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                foreach (Parameter para in element.Parameters)
                {
                    string value = "";
                    switch (para.StorageType)
                    {
                        case StorageType.Double:
                            // AsValueString gives the display-formatted text, including units,
                            // rather than the raw internal double.
                            value += para.AsValueString();
                            break;
                        case StorageType.ElementId:
                            var id = para.AsElementId();

                            // Only negative ids, such as built-in or invalid references, are
                            // written as numbers; any non-negative id is written as the
                            // referenced element's name.
                            if (id.IntegerValue >= 0)
                                value += element.Document.GetElement(id).Name;
                            else
                                value += id.IntegerValue.ToString();
                            break;
                        case StorageType.Integer:

                            // Yes/No parameters are stored as integers: 0 becomes "False", and any
                            // other value, such as 1, becomes "True".
                            if (ParameterType.YesNo == para.Definition.ParameterType)
                            {
                                if (0 == para.AsInteger())
                                    value += "False";
                                else
                                    value += "True";
                            }
                            else
                            {
                                value += para.AsInteger().ToString();
                            }

                            break;
                        case StorageType.String:
                            value += para.AsString();
                            break;
                        default:
                            // Any other storage type, for example None, gets this fixed
                            // placeholder instead of a value.
                            value = "Unexposed";
                            break;
                    }

                    if (PropertyColumn != null)
                    {
                        // A name is added to the column list even when the dictionary later skips
                        // it as a duplicate. The Contains check keeps the list free of repeats.
                        if (!PropertyColumn.Contains(para.Definition.Name))
                            PropertyColumn.Add(para.Definition.Name);
                    }

                    if (!properties.ContainsKey(para.Definition.Name))
                    {
                        properties.Add(para.Definition.Name, value);
                    }
                }
                return properties;
            }
            catch
            {
                return properties;
            }
        }
    }
}
