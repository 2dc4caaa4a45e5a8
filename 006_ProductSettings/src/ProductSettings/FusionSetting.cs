/*
 * Static accessors that read export options from the shared CommonSettings instance at call time,
 * so a change made there shows up on the next call. Most of them pass a value straight through.
 * getMeshQuality buckets the level of detail into a mesh class from 0 to 4. getUnit turns the unit
 * name into a numeric factor by hashing it with StringHasher and matching the hash.
 */
namespace ProductSettings
{
    public class FusionSetting
    {
        #region PublicMethods

        /// <summary>
        /// Maps the level of detail in CommonSettings.lod (1 to 15) to a mesh quality class from 0
        /// to 4. Values are grouped in threes: 1-3, 4-6, 7-9, 10-12 and 13-15. The default lod of 8
        /// gives High.
        /// </summary>
        public static int getMeshQuality()
        {
            CommonSettings settings = CommonSettings.getSettings;
            // Local names for the five classes; only the integer leaves the method, so callers see
            // 0 to 4.
            int MeshQualitySmallPolygon = 0;
            int MeshQualityNormal = 1;
            int MeshQualityHigh = 2;
            int MeshQualityUltra = 3;
            int MeshQualityAllTriangles = 4;

            int quality = settings.lod;
            int meshQuality;

            switch (quality)
            {
                case 1: meshQuality = MeshQualitySmallPolygon; 
                    break;
                case 2: meshQuality = MeshQualitySmallPolygon;
                    break;
                case 3: meshQuality = MeshQualitySmallPolygon;
                    break;
                
                case 4: meshQuality = MeshQualityNormal;
                    break;
                case 5: meshQuality = MeshQualityNormal;
                    break;
                case 6: meshQuality = MeshQualityNormal;
                    break;

                case 7: meshQuality = MeshQualityHigh;
                    break;
                case 8: meshQuality = MeshQualityHigh;
                    break;
                case 9: meshQuality = MeshQualityHigh;
                    break;

                // Case order has no effect in a switch: 10, 11 and 12 all give Ultra.
                case 11: meshQuality = MeshQualityUltra;
                    break;
                case 10: meshQuality = MeshQualityUltra;
                    break;
                case 12: meshQuality = MeshQualityUltra;
                    break;

                case 13: meshQuality = MeshQualityAllTriangles;
                    break;
                case 14: meshQuality = MeshQualityAllTriangles;
                    break;
                case 15: meshQuality = MeshQualityAllTriangles;
                    break;
                // Levels outside 1 to 15, such as 0 or 20, land here and get High instead of an
                // error.
                default: meshQuality = MeshQualityHigh;
                    break;
            }

            return meshQuality;
        }

        public static int getAccuracyLevel()
        {
            return CommonSettings.getSettings.Accuracy;
        }

        public static bool getNormalValue()
        {
            return CommonSettings.getSettings.Normals;
        }

        public static bool getCheckBoxDontShowAtConcertValue()
        {
            return CommonSettings.getSettings.CheckBoxDontShowAtConvert;
        }

        public static bool getFlipYZvalue()
        {
            return CommonSettings.getSettings.Y_Z_Flip;
        }

        public static double getUnit()
        {
            string unit = (string)CommonSettings.getSettings.Unit;
            // A null Unit hashes to 0, which matches no case below, so it falls through to a
            // factor of 1.
            uint unitHash = StringHasher.ComputeStringHash(unit);

            // Each case is the factor for one unit name, stored only as its hash; adding a unit
            // means computing its hash with StringHasher.ComputeStringHash and adding a case.
            switch (unitHash)
            {
                case 4115880384: return 1;
                case 996264821: return 0.0328;
                case 3312656897: return 0.393701;
                case 3503163398: return 1e-5;
                case 910262627: return 0.01;
                case 2169284683: return 393700.79;
                case 1886959913: return 10000;
                case 2915358977: return 6.213e-6;
                case 51892444: return 10;
                case 3882850346: return 393.70078;
                case 2810624126: return 0.0109361;
                case 1509209116: return 1;
            }

            // Unmatched names quietly get 1, the same factor that two of the cases return
            // explicitly.
            return 1;
        }

        public static bool ExportCSVProperty()
        {
            return CommonSettings.getSettings.PropCSVExport;
        }

        public static bool PropertyToPDF()
        {
            return CommonSettings.getSettings.PropertyToPDF;
        }
        #endregion
    }
}
