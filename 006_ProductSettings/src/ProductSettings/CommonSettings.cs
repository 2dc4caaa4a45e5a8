/*
 * Keeps the export options in one shared instance made of plain read-write properties that do no
 * checking. The private constructor leaves getSettings as the only way in: it builds the object on
 * first use and returns that same object afterwards. A value set anywhere is therefore what every
 * later reader sees, including each static getter in FusionSetting. Options the constructor does
 * not assign are all bools or ints, so they start at false or 0.
 */
using System.Drawing;

namespace ProductSettings
{
    public class CommonSettings
    {
        private bool exportSelectedEntities;
        private bool skipHiddenEntities;
        private bool flipYZvalue;
        private bool showMsgBox;
        private string unit;
        private bool useSectionBox;
        private int detailing;
        private int accuracy;
        private bool separateObjFiles;
        private int level_of_layers;
        private bool normals;
        private bool use2dViewsInPdfExport;
        private string pdfLightType;
        private string pdfViewQuality;
        private Color pdfBackgroundColor;
        private bool texture;
        private string pdfRenderType;
        private double objScaleFactor;
        private bool propCSVExport;
        private bool checkBoxDontShowAtConvert;
        private double separateObjChunkSize;
        private bool checkBoxDontShowAtInstruction;
        private int polygonReduction;
        private bool guidAsGroupName;
        private bool _stadyConversionFlow;
        private bool _propertyToPDF;

        /// <summary>
        /// The single instance; it is null until getSettings is first read and is never replaced
        /// after that.
        /// </summary>
        private static CommonSettings settings;

        #region Constructor

        /// <summary>
        /// Private so that no second instance can exist; the values set here are the defaults each
        /// run starts from until some caller overwrites them.
        /// </summary>
        private CommonSettings()
        {
            PolygonReduction = 25;

            Y_Z_Flip = true;
            ExportSelecterEntities = true;
            Accuracy = 4;
            SeparateObjChunkSize = 10;
            // Default level of detail; FusionSetting.getMeshQuality groups levels 1 to 15 into
            // five mesh classes and sends any other value, 0 included, to the same class as this
            // default.
            lod = 8;
            // Opaque white: the three-argument FromArgb sets alpha to 255.
            PdfBgColor = Color.FromArgb(255, 255, 255);
            Include2dViews = true;
            PdfLightType = "Flat";
            PdfRenderType = "Raster";
            // Assigned through the field instead of Pdf2DViewQuality; the result is the same
            // because that setter only stores the value.
            pdfViewQuality = "LOD-HIGH";
            ObjScaleFactor = 1;
            PropertyToPDF = true;
            Unit = "mm";
        }

        #region Settings
        public bool IsGuidAsGroupName
        {
            get
            {
                return guidAsGroupName;
            }
            set { guidAsGroupName = value; }
        }

        public double ObjScaleFactor
        {
            get { return objScaleFactor; }
            set { objScaleFactor = value; }
        }

        public double SeparateObjChunkSize
        {
            get { return separateObjChunkSize; }
            set { separateObjChunkSize = value; }
        }

        public bool SeparateOBJs
        {
            get { return separateObjFiles; }
            set { separateObjFiles = value; }
        }

        public bool PropertyToPDF
        {
            get { return _propertyToPDF; }
            set { _propertyToPDF = value; }
        }

        public string Pdf2DViewQuality
        {
            get { return pdfViewQuality; }
            set { pdfViewQuality = value; }
        }

        public Color PdfBgColor
        {
            get { return pdfBackgroundColor; }
            set { pdfBackgroundColor = value; }
        }

        public bool Include2dViews
        {
            get { return use2dViewsInPdfExport; }
            set { use2dViewsInPdfExport = value; }
        }

        public string PdfLightType
        {
            get { return pdfLightType; }
            set { pdfLightType = value; }
        }

        public int lod
        {
            get { return level_of_layers; }
            set { level_of_layers = value; }
        }

        public bool PropCSVExport
        {
            get { return propCSVExport; }
            set { propCSVExport = value; }
        }

        public int PolygonReduction
        {
            get { return polygonReduction; }
            set { polygonReduction = value; }
        }

        public bool StadyConversionFlow
        {
            get { return _stadyConversionFlow; }
            set { _stadyConversionFlow = value; }
        }
        
        public int Detailing
        {
            get { return detailing; }
            set { detailing = value; }
        }

        public bool SectionBox
        {
            get { return useSectionBox; }
            set { useSectionBox = value; }
        }

        /// <summary>
        /// Unit name with no validation here; FusionSetting.getUnit matches a hash of the exact
        /// string, so only the spellings it knows get a specific factor, and null or an unmatched
        /// name gives 1.
        /// </summary>
        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        public bool ExportSelecterEntities
        {
            get { return exportSelectedEntities; }
            set { exportSelectedEntities = value; }
        }

        public bool SkipHiddenEntities
        {
            get { return skipHiddenEntities; }
            set { skipHiddenEntities = value; }
        }

        /// <summary>
        /// Defaults to true in the constructor, unlike most flags here, which start false.
        /// </summary>
        public bool Y_Z_Flip
        {
            get { return flipYZvalue; }
            set { flipYZvalue = value; }
        }

        public bool ShowMessageBox
        {
            get { return showMsgBox; }
            set { showMsgBox = value; }
        }

        /// <summary>
        /// No range is enforced; FusionSetting.getAccuracyLevel hands this value on unchanged.
        /// </summary>
        public int Accuracy
        {
            get { return accuracy; }
            set { accuracy = value; }
        }

        public bool Normals
        {
            get { return normals; }
            set { normals = value; }
        }

        /// <summary>
        /// Read by FusionSetting.getCheckBoxDontShowAtConcertValue; starts false.
        /// </summary>
        public bool CheckBoxDontShowAtConvert
        {
            get { return checkBoxDontShowAtConvert; }
            set { checkBoxDontShowAtConvert = value; }
        }

        public string PdfRenderType
        {
            get { return pdfRenderType; }
            set { pdfRenderType = value; }
        }

        public bool Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        /// <summary>
        /// Lazy creation on first read: the null check is the only path to the constructor, and
        /// nothing here resets or replaces the instance, so restoring defaults means setting each
        /// property again.
        /// </summary>
        public static CommonSettings getSettings
        {
            get
            {
                if (settings == null)
                {
                    settings = new CommonSettings();
                }
                return settings;
            }
        }

        public bool CheckBoxDontShowAtInstruction
        {
            get
            {
                return checkBoxDontShowAtInstruction;
            }
            set
            {
                checkBoxDontShowAtInstruction = value;
            }
        }


        #endregion

        #endregion

    }


}
