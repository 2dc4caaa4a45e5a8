/*
 * Two enumerations list product names and host application names. Members carry no explicit
 * values, so each takes its declaration position counting from zero.
 */
namespace CommonFiles
{
    public class ProductInfocs
    {
        public enum ProductName
        {
            OBJ_Converter,
            PLD_Converter,
            PLY_Converter,
            OBJ_Importer,
            HTML_Converter,
            FBX_Converter,
            /// <summary>
            /// The leading underscore is needed because a C# identifier cannot start with a digit.
            /// </summary>
            _3DPDF_Converter,
            Publish_to_Mobile_View,
            DXF_Converter,
            AR_VR,
            ALL,
            MC,
            STEP,
        }

        public enum AppliactionName
        {
            Fusion,
            Inventor,
            Navisworks,
            AutoCAD,
            Max,
            Maya,
            Solidworks,
            Revit,
            General,
            CADConverter,
        }
    }
}
