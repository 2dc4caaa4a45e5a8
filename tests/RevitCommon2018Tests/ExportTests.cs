using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CsvExport;
using ModelExport;
using ProductSettings;
using Revit_Common;
using RevitViewExport;
using UnitConversion;
using VMModelContainer;
using VWChecker;
using WriterFactory;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RevitCommon2018Tests
{
    public class ExportTests : IDisposable
    {
        const string Model = @"
material 10 ""Concrete"" 128 128 128 0 20
material 11 ""Glass"" 100 150 200 50 64 ""glass.png""
view 1 ""{3D}"" active
element 100 ""Wall A"" ""Walls""
  parameter ""Length"" double 3.5 ""3.50 m""
  parameter ""Level"" elementid 7
  parameter ""Phase"" elementid -1
  parameter ""Structural"" yesno 1
  parameter ""Bound"" yesno 0
  parameter ""Count"" integer 4
  parameter ""Mark"" string ""W1""
  parameter ""Hidden"" none
  mesh 10 AtEachPoint
  point 0 0 0
  point 1 0 0
  point 0 1 0
  facet 0 1 2
element 200 ""Table"" ""Furniture""
  instance 5 5 0
  mesh 11 OnePerFace
  point 0 0 1
  point 1 0 1
  point 1 1 1
  facet 0 1 2
element 300 ""Tree"" ""Planting""
  rpc
  mesh 10 OnEachFacet
  point 2 2 0
  point 3 2 0
  point 2 2 4
  facet 0 1 2
element 400 ""Annex"" ""RVT Links""
  link ""annex.model"" 20 0 0
";
        const string Annex = @"
material 10 ""Roof tiles"" 90 30 30 0 10
element 100 ""Roof"" ""Roofs""
  mesh 10 OnEachFacet
  point 0 0 3
  point 4 0 3
  point 4 4 3
  facet 0 1 2
";

        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "revit2018-" + Guid.NewGuid().ToString("N"))).FullName;

        static ExportTests()
        {
            // A user of its own; the export begins behind the licence check, on the trial of a first use.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "revit2018-user-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("VWCHECKER_PING_HOST", "127.0.0.1");
            VWLicense license = VWLicense.License(CommonFiles.ProductInfocs.AppliactionName.Revit.ToString(), CommonFiles.ProductInfocs.ProductName.OBJ_Converter.ToString());
            Assert.True(license.IsLicense());
            Assert.True(license.checkProductLicense() && license.clo());
        }

        public void Dispose()
        {
            CommonSettings.getSettings.Texture = false;
        }

        ExternalCommandData Open(string model)
        {
            File.WriteAllText(Path.Combine(folder, "annex.model"), Annex);
            using (Bitmap bitmap = new Bitmap(2, 2))
            {
                bitmap.Save(Path.Combine(folder, "glass.png"), System.Drawing.Imaging.ImageFormat.Png);
            }
            string path = Path.Combine(folder, "house.model");
            File.WriteAllText(path, model);
            Autodesk.Revit.ApplicationServices.Application application = new Autodesk.Revit.ApplicationServices.Application();
            return new ExternalCommandData(new UIApplication(application) { ActiveUIDocument = new UIDocument(application.OpenDocumentFile(path)) });
        }

        // As ViewExportCommand joins them, without its dialogs.
        string[] Export(ExternalCommandData commandData, out RevitExportContext context)
        {
            Document document = commandData.Application.ActiveUIDocument.Document;
            context = new RevitExportContext(commandData);
            using (CustomExporter exporter = new CustomExporter(document, context))
            {
                exporter.IncludeGeometricObjects = true;
                exporter.Export((View3D)document.ActiveView);
            }
            VMModelContainer.BoundingBox box = new VMModelContainer.BoundingBox();
            RevTree tree = context.GetTreeAndBounds(ref box);
            WriterFactoryInterface writer = new CommonOBJWriterFactory { FilePath = Path.Combine(folder, "house.obj"), OutputType = CommonFiles.ProductInfocs.ProductName.OBJ_Converter };
            new ModelFileExporter().WriteModel(tree, context.GetMaterials(), writer, null, writer.FilePath, document.PathName);
            return File.ReadAllLines(writer.FilePath);
        }

        static string[] Group(string[] obj, string name)
        {
            return obj.SkipWhile(l => l != "g " + name).Skip(1).TakeWhile(l => !l.StartsWith("g ")).Where(l => l.StartsWith("v ")).ToArray();
        }

        [Fact]
        public void ExportsElementsAsGroupsWithTheirMaterials()
        {
            RevitExportContext context;
            string[] obj = Export(Open(Model), out context);
            Assert.Equal(new[] { "g Wall A", "g Table", "g Tree", "g Annex" }, obj.Where(l => l.StartsWith("g ")));
            Assert.Equal(new[] { "v 0 0 0", "v 1 0 0", "v 0 0 -1" }, Group(obj, "Wall A"));
            Assert.Equal(new[] { "v 5 1 -5", "v 6 1 -5", "v 6 1 -6" }, Group(obj, "Table"));
            Assert.Equal(new[] { "v 2 0 -2", "v 3 0 -2", "v 2 4 -2" }, Group(obj, "Tree"));
            Assert.Equal(new[] { "v 20 3 0", "v 24 3 0", "v 24 3 -4" }, Group(obj, "Annex"));

            string[] mtl = File.ReadAllLines(Path.Combine(folder, "house.mtl"));
            Assert.Equal(3, mtl.Count(l => l.StartsWith("newmtl")));
            float glass = (float)((1 - 50 / 255d) / 4);
            Assert.Equal(new[] { "Kd 0.5019608 0.5019608 0.5019608", "Kd 0.3921569 0.5882353 0.7843137", "Kd 0.3529412 0.1176471 0.1176471" }, mtl.Where(l => l.StartsWith("Kd")));
            Assert.Equal(new[] { "d 1", "d " + glass.ToString(CultureInfo.InvariantCulture), "d 1" }, mtl.Where(l => l.StartsWith("d ")));
        }

        [Fact]
        public void ExportsOnlyTheSelection()
        {
            RevitExportContext context;
            string[] obj = Export(Open(Model + "select 200 400\n"), out context);
            Assert.Equal(new[] { "g Table", "g Annex" }, obj.Where(l => l.StartsWith("g ")));
        }

        [Fact]
        public void FindsAndLoadsTheTexture()
        {
            CommonSettings.getSettings.Texture = true;
            RevitExportContext context;
            Export(Open(Model), out context);
            VMMaterial glass = context.GetMaterials()[1];
            Assert.Equal(Path.Combine(folder, "glass.png"), glass.TexturePath);
            Assert.NotEmpty(glass.TextureImageArr);
            Assert.Equal("", context.GetMaterials()[0].TexturePath);
        }

        [Fact]
        public void ReadsPropertiesOfEachStorageType()
        {
            Document document = Open(Model).Application.ActiveUIDocument.Document;
            List<string> columns = new List<string> { "Mark" };
            Dictionary<string, string> properties = new RvtProperty().GetProperties(document.GetElement(new ElementId(100)), columns);
            Assert.Equal("3.50 m", properties["Length"]);
            Assert.Equal("Wall A", properties["Level"]);
            Assert.Equal("-1", properties["Phase"]);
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
                Assert.Equal("Id\tMark\n1\tW1\n\tW2\n", new StreamReader(writer.BaseStream).ReadToEnd().Replace("\r", ""));
            }
        }

        [Fact]
        public void UnknownUnitLeavesLengthsUnscaled()
        {
            string unit = CommonSettings.getSettings.Unit;
            CommonSettings.getSettings.Unit = "Furlongs";
            try { Assert.Equal(1, new LengthUnitScaler().GetScaledLength()); }
            finally { CommonSettings.getSettings.Unit = unit; }
        }
    }
}
