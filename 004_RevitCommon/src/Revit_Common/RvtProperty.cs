/*
 * Reads every parameter of a Revit element into a dictionary keyed by parameter definition name,
 * formatting each value as text according to its storage type. It can also record each parameter
 * name it sees into a caller-supplied list, so repeated calls over many elements build up one
 * shared set of column headers.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using System.Runtime.CompilerServices;

namespace Revit_Common
{
    public class RvtProperty
    {
        /// <summary>
        /// Each call returns a new dictionary, but PropertyColumn is changed in place: names are
        /// appended in first-seen order and never duplicated, so the list keeps growing across
        /// calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, string> GetProperties(Element element, List<string> PropertyColumn = null)
        {
            Dictionary<string, string> Properties = new Dictionary<string, string>();

            try
            {

                foreach (Parameter param in element.Parameters)
                {

                    string text = "";

                    switch (param.StorageType)
                    {
                        case StorageType.Double:
                            // Doubles use the parameter's display formatting from AsValueString
                            // rather than the raw stored number.
                            text += param.AsValueString();
                            break;

                        case StorageType.ElementId:
                            ElementId id = param.AsElementId();
                            // Non-negative ids are resolved to the referenced element's name;
                            // negative ids, such as the invalid id -1, are written as the bare
                            // integer.
                            if (id.IntegerValue >= 0)
                            {
                                text += element.Document.GetElement(id).Name;
                            }
                            else
                            {
                                text += id.IntegerValue.ToString();
                            }
                            break;

                        case StorageType.Integer:

                            // Yes/No parameters are stored as integers, so 0 becomes "false" and
                            // any other value, for example 1, becomes "true".
                            if (ParameterType.YesNo == param.Definition.ParameterType)
                            {
                                if (param.AsInteger() == 0)
                                {
                                    text += "false";
                                }
                                else
                                {
                                    text += "true";
                                }
                            }
                            else
                            {
                                text += param.AsInteger().ToString();
                            }

                            break;

                        case StorageType.String:
                            text += param.AsString();
                            break;

                        default:
                            text = "Unexposed parameter.";
                            break;
                    }

                    if (PropertyColumn != null && !PropertyColumn.Contains(param.Definition.Name))
                    { PropertyColumn.Add(param.Definition.Name); }

                    // When two parameters share a definition name, the first value seen is kept
                    // and later ones are dropped.
                    if (!Properties.ContainsKey(param.Definition.Name))
                    {
                        Properties.Add(param.Definition.Name, text);
                    }
               
                }
                
                return Properties;
            }
            catch
            {

                // Any exception ends the loop early; the entries gathered so far are returned
                // instead of the error being passed on.
                return Properties;
            }

           
        }
        
       


    }


}
