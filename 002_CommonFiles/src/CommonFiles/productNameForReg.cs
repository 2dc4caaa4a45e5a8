/*
 * Maps a product name or host application name to a short code string using one switch, and
 * returns the empty string when no case matches.
 */
namespace CommonFiles
{
    public class productNameForReg
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so input such as "obj_converter" or a name with
        /// extra spaces gets the empty string. A null argument matches no case and also gets the
        /// empty string, with no exception thrown.
        /// </summary>
        public static string getstring(string productName)
        { 
            switch (productName)
            {
                case @"OBJ_Converter":
                    return "VWOBJConv";
                case @"PLD_Converter":
                    return "PLDConv";
                case @"PLY_Converter":
                    return "PLYConv";
                case @"OBJ_Importer":
                    return "VWOBJImport";
                case @"HTML_Converter":
                    return "VWHTMLConv";
                case @"FBX_Converter":
                    return "VWFBXConv";
                // Several case labels are not the text that ProductName.ToString() produces. For
                // example, ProductName._3DPDF_Converter gives "_3DPDF_Converter", which skips this
                // case and reaches the final return.
                case @"3DPDF_Converter":
                    return "VWPDFCheck";
                case @"Publish to Mobile View":
                    return "VWMobileConv";
                case @"DXF_Converter":
                    return "VWDXFConv";
                case @"AR/VR":
                    return "VWARVR";
                case @"ALL":
                    return "VWAll";
                // The AppliactionName members share this switch with the product names, and no
                // name appears in both sets.
                case @"Fusion":
                    return "FUSION_RD";
                case @"Navisworks":
                    return "NAVIS_PLUGIN";
                case @"Solidworks":
                    return "SLDWORK";
                case @"Revit":
                    return "REVIT_OBJ_CONV";
                case @"General":
                    return "GENERAL";
                case @"Max":
                    return "3DSMAX";
                case @"CADConverter":
                    return "CAD_CONV";
                case @"Maya":
                    return "MAYA_FBX_CONV";
                case @"Inventor":
                    return "INVENTOR";
                case @"AutoCAD":
                    return "AUTOCAD";
            }

            // Reached for any unmatched input, including the names of the ProductName members MC
            // and STEP.
            return "";
        }
    }
}
