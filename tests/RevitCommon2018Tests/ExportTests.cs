/*
 * Runs the export path on a test model: a CustomExporter drives RevitExportContext over the active
 * 3D view, GetTreeAndBounds and GetMaterials take the result, and ModelFileExporter writes it
 * through the OBJ writer. The other tests check single helpers: parameter reading with a column
 * list, the AreasAndVolumesSettings switch, CsvWriter, LengthUnitScaler and RenderMaterial
 * equality. Open, Model and folder come from the RevitTests.RevitModelTests base.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CsvExport;
using MaterialModel;
using ModelExport;
using ProductSettings;
using Revit_Common;
using RevitViewExport;
using UnitConversion;
using VMModelContainer;
using WriterFactory;
using Xunit;

namespace RevitCommon2018Tests
{
    public class ExportTests : RevitTests.RevitModelTests
    {
        // As ViewExportCommand joins them, without its dialogs.
        protected override string[] Export(string model, out List<VMMaterial> materials)
        {
            ExternalCommandData commandData = Open(model);
            Document document = commandData.Application.ActiveUIDocument.Document;
            RevitExportContext context = new RevitExportContext(commandData);
            using (CustomExporter exporter = new CustomExporter(document, context))
            {
                exporter.IncludeGeometricObjects = true;
                exporter.Export((View3D)document.ActiveView);
            }
            VMModelContainer.BoundingBox box = new VMModelContainer.BoundingBox();
            RevTree tree = context.GetTreeAndBounds(ref box);
            WriterFactoryInterface writer = new CommonOBJWriterFactory { FilePath = Path.Combine(folder, "house.obj"), OutputType = CommonFiles.ProductInfocs.ProductName.OBJ_Converter };
            materials = context.GetMaterials();
            new ModelFileExporter().WriteModel(tree, materials, writer, null, writer.FilePath, document.PathName);
            return File.ReadAllLines(writer.FilePath);
        }

        [Fact]
        public void ReadsPropertiesOfEachStorageType()
        {
            Document document = Open(Model).Application.ActiveUIDocument.Document;
            List<string> columns = new List<string> { "Mark" };
            // GetProperties also appends each property name it hasn't seen to columns in reading
            // order, so Mark stays first and is not added twice.
            Dictionary<string, string> properties = new RvtProperty().GetProperties(document.GetElement(new ElementId(100)), columns);
            Assert.Equal("3.50 m", properties["Length"]);
            Assert.Equal("Level 1", properties["Level"]);
            Assert.Equal("-1", properties["Phase"]);
            // Booleans come out capitalised as True and False, and the unexposed parameter reads
            // as the single word Unexposed.
            Assert.Equal("True", properties["Structural"]);
            Assert.Equal("False", properties["Bound"]);
            Assert.Equal("4", properties["Count"]);
            Assert.Equal("W1", properties["Mark"]);
            Assert.Equal("Unexposed", properties["Hidden"]);
            Assert.Equal(new[] { "Mark", "Length", "Level", "Phase", "Structural", "Bound", "Count", "Hidden" }, columns);
        }

        [Fact]
        public void SwitchesVolumeComputation()
        {
            Document document = Open(Model).Application.ActiveUIDocument.Document;
            Assert.True(document.CalculateVolumeArea2(true));
            // The switch is stored in the document's AreasAndVolumesSettings as ComputeVolumes and
            // is read back after each call.
            Assert.True(AreasAndVolumesSettings.GetSettings(document).ComputeVolumes);
            document.CalculateVolumeArea2(false);
            Assert.False(AreasAndVolumesSettings.GetSettings(document).ComputeVolumes);
        }

        [Fact]
        public void WritesTabSeparatedTable()
        {
            using (StreamWriter writer = new StreamWriter(new MemoryStream()))
            {
                List<Dictionary<string, string>> rows = new List<Dictionary<string, string>> { new Dictionary<string, string> { { "Id", "1" }, { "Mark", "W1" } }, new Dictionary<string, string> { { "Mark", "W2" } } };
                new CsvWriter().WriteCsv(writer, rows, new List<string> { "Id", "Mark" });
                writer.Flush();
                writer.BaseStream.Position = 0;
                // The header row comes first, then one row per record; the missing Id leaves an
                // empty first cell, and carriage returns are stripped before comparing.
                Assert.Equal("Id\tMark\n1\tW1\n\tW2\n", new StreamReader(writer.BaseStream).ReadToEnd().Replace("\r", ""));
            }
        }

        [Fact]
        public void ScalesLengthsAlikeOnEachCallAndLeavesUnknownUnits()
        {
            string unit = CommonSettings.getSettings.Unit;
            LengthUnitScaler scaler = new LengthUnitScaler();
            try
            {
                CommonSettings.getSettings.Unit = "OStU6X8IubhUqAzlCIIV";
                Assert.Equal(30.48, scaler.GetScaledLength(), 6);
                // Repeated calls give the same 30.48 to six decimals, and an unknown unit gives 1.
                Assert.Equal(30.48, scaler.GetScaledLength(), 6);
                CommonSettings.getSettings.Unit = "Furlongs";
                Assert.Equal(1, scaler.GetScaledLength());
            }
            finally { CommonSettings.getSettings.Unit = unit; }
        }

        [Fact]
        public void RenderMaterialsDifferByEachColour()
        {
            RenderMaterial first = new RenderMaterial { DisplayColor = new Color(150, 150, 20) };
            // A change in the display colour makes the materials unequal, and the same colour
            // makes them equal.
            Assert.False(first.Equals(new RenderMaterial { DisplayColor = new Color(200, 200, 20) }));
            Assert.True(first.Equals(new RenderMaterial { DisplayColor = new Color(150, 150, 20) }));
        }
    }
}
