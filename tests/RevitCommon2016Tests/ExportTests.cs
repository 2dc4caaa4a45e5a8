/*
 * Runs the export path on a test model: a CustomExporter drives RevitExportContext over the active
 * 3D view, and ModelFileExporter writes the tree and materials the context gathered through the
 * OBJ writer. The other tests check single helpers: parameter reading, the volume switch, the
 * tab-separated row writer and the unit converter. Open, Model and folder come from the
 * RevitTests.RevitModelTests base.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DelimitedExport;
using ModelExport;
using ProductSettings;
using Revit_Common;
using RevitModelExport;
using UnitConversion;
using VMModelContainer;
using WriterFactory;
using Xunit;

namespace RevitCommon2016Tests
{
    public class ExportTests : RevitTests.RevitModelTests
    {
        // As Export3DViewCommand joins them, without its dialogs.
        protected override string[] Export(string model, out List<VMMaterial> materials)
        {
            ExternalCommandData commandData = Open(model);
            Document document = commandData.Application.ActiveUIDocument.Document;
            RevitExportContext exportContext = new RevitExportContext(commandData);
            using (CustomExporter exporter = new CustomExporter(document, exportContext))
            {
                exporter.IncludeGeometricObjects = true;
                exporter.Export((View3D)document.ActiveView);
            }
            VMModelContainer.BoundingBox box = new VMModelContainer.BoundingBox();
            // The tree and materials are read from the context only after the export over the view
            // has run.
            RevTree tree = exportContext.GetRevTree(ref box);
            WriterFactoryInterface writer = new CommonOBJWriterFactory { FilePath = Path.Combine(folder, "house.obj"), OutputType = CommonFiles.ProductInfocs.ProductName.OBJ_Converter };
            materials = exportContext.Materials;
            new ModelFileExporter().WriteModel(tree, materials, writer, null, writer.FilePath, document.PathName);
            return File.ReadAllLines(writer.FilePath);
        }

        [Fact]
        public void ReadsPropertiesOfEachStorageType()
        {
            Document document = Open(Model).Application.ActiveUIDocument.Document;
            Dictionary<string, string> properties = new RvtProperty().GetProperties(document.GetElement(new ElementId(100)));
            // One parameter of each storage type: a length formatted with its unit, a reference
            // shown by the name it points to, true and false in lower case, an integer, a string,
            // and a parameter the API doesn't expose, which reads as a fixed text.
            Assert.Equal(new Dictionary<string, string> { { "Length", "3.50 m" }, { "Level", "Level 1" }, { "Phase", "-1" }, { "Structural", "true" }, { "Bound", "false" }, { "Count", "4" }, { "Mark", "W1" }, { "Hidden", "Unexposed parameter." } }, properties);
        }

        [Fact]
        public void SwitchesVolumeComputation()
        {
            Document document = Open(Model).Application.ActiveUIDocument.Document;
            // CalculateVolumeArea2 returns true after switching and stores the choice where
            // APIAppEventsExternalCache.Get finds it for the document.
            Assert.True(document.CalculateVolumeArea2(true));
            Assert.True(APIAppEventsExternalCache.Get(document).CalculateVolumeArea);
            document.CalculateVolumeArea2(false);
            Assert.False(APIAppEventsExternalCache.Get(document).CalculateVolumeArea);
        }

        [Fact]
        public void WritesOneRowPerRecord()
        {
            using (StreamWriter writer = new StreamWriter(new MemoryStream()))
            {
                List<Dictionary<string, string>> rows = new List<Dictionary<string, string>> { new Dictionary<string, string> { { "Id", "1" }, { "Mark", "W1" } }, new Dictionary<string, string> { { "Mark", "W2" } } };
                new DelimitedRowWriter().WriteRequest(writer, rows, new List<string> { "Id", "Mark" });
                writer.Flush();
                writer.BaseStream.Position = 0;
                // Column names form the first row, and a record without a key leaves that cell
                // empty, so W2's row starts with a tab. Carriage returns are stripped, so the line
                // ending makes no difference.
                Assert.Equal("Id\tMark\n1\tW1\n\tW2\n", new StreamReader(writer.BaseStream).ReadToEnd().Replace("\r", ""));
            }
        }

        [Fact]
        public void ScalesLengthsAlikeOnEachCallAndLeavesUnknownUnits()
        {
            string unit = CommonSettings.getSettings.Unit;
            UnitConverter converter = new UnitConverter();
            try
            {
                CommonSettings.getSettings.Unit = "#1348|*";
                Assert.Equal(30.48, converter.ConvertLength(), 6);
                // A second call gives the same 30.48, so nothing carries over between calls; an
                // unknown unit leaves lengths at 1.
                Assert.Equal(30.48, converter.ConvertLength(), 6);
                CommonSettings.getSettings.Unit = "Furlongs";
                Assert.Equal(1, converter.ConvertLength());
            }
            finally { CommonSettings.getSettings.Unit = unit; }
        }
    }
}
