/*
 * Tests for two add-ins that export a host model to OBJ and MTL files. An abstract base sets up
 * what they share. It writes a small text model plus the linked model and texture it names, opens
 * it through the host's application and UI classes, and checks the OBJ groups, vertices, normals,
 * faces and materials. Each subclass supplies only Export. Settings are shared globally and reset
 * in Dispose, and the static constructor changes process environment variables, so tests must run
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using ProductSettings;
using VMModelContainer;
using VWChecker;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RevitTests
{
    /// <summary>
    /// What the tests of both add-ins share: a model written for them, opened as the host opens
    /// it, on a user of their own behind the licence check.
    /// </summary>
    public abstract class RevitModelTests : IDisposable
    {
        /// <summary>
        /// The three numbers after a material name give Kd, for example 128/255 = 0.5019608, and
        /// the fourth gives d as (1 − 30/255) / 4. Axes are swapped on export as (x, y, z) → (x, z,
        /// −y). The Table's first point (0,0,1) plus its instance offset (5,5,0) becomes "v 5 1
        /// -5".
        /// </summary>
        protected const string Model = @"
material 10 ""Concrete"" 128 128 128 30 20
material 11 ""Glass"" 100 150 200 50 64 ""glass.png""
view 1 ""{3D}"" active
view 2 ""Template"" template
element 7 ""Level 1"" ""Levels""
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
  normal 1 0 0
  normal 0 1 0
  normal 0 0 1
element 200 ""Table"" ""Furniture""
  instance 5 5 0
  mesh 11 OnePerFace
  point 0 0 1
  point 1 0 1
  point 1 1 1
  point 0 1 1
  facet 0 1 2
  facet 0 2 3
  normal 0 0 1
element 300 ""Tree"" ""Planting""
  rpc
  instance 1 0 0
  mesh 10 OnEachFacet
  point 2 2 0
  point 3 2 0
  point 2 2 4
  facet 0 1 2
  normal 0 -1 0
element 400 ""Annex"" ""RVT Links""
  link ""annex.model"" 20 0 0
";
        /// <summary>
        /// The annex's material 10 is counted apart from the house's material 10, giving the third
        /// newmtl. Its points are shifted by the link offset, so (0,0,3) becomes "v 20 3 0".
        /// </summary>
        const string Annex = @"
material 10 ""Roof tiles"" 90 30 30 0 10
element 100 ""Roof"" ""Roofs""
  mesh 10 OnEachFacet
  point 0 0 3
  point 4 0 3
  point 4 4 3
  point 0 4 3
  facet 0 1 2
  facet 0 2 3
  normal 0 0 1
  normal 0 0 -1
";

        /// <summary>
        /// xUnit builds a new instance for every test, so each test writes into its own empty
        /// temporary folder.
        /// </summary>
        protected readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "revit-" + Guid.NewGuid().ToString("N"))).FullName;

        static RevitModelTests()
        {
            // A fresh config folder keeps the licence check from reading any existing user
            // configuration.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "revit-user-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("VWCHECKER_PING_HOST", "127.0.0.1");
            VWLicense license = VWLicense.License(CommonFiles.ProductInfocs.AppliactionName.Revit.ToString(), CommonFiles.ProductInfocs.ProductName.OBJ_Converter.ToString());
            Assert.True(license.IsLicense());
            Assert.True(license.checkProductLicense() && license.clo());
        }

        /// <summary>
        /// Resets the global flags that single tests switch on, so later tests start with textures
        /// and normals off.
        /// </summary>
        public void Dispose()
        {
            CommonSettings.getSettings.Texture = CommonSettings.getSettings.Normals = false;
        }

        protected ExternalCommandData Open(string model)
        {
            // The link and texture paths in the model are resolved next to the model file, so both
            // are written beside house.model.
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

        /// <summary>
        /// Exports a model as the add-in's command joins the export, without its dialogs, and
        /// gives the lines of the OBJ file and the materials the context collected.
        /// </summary>
        protected abstract string[] Export(string model, out List<VMMaterial> materials);

        [Fact]
        public void ExportsElementsAsGroupsWithTheirMaterials()
        {
            List<VMMaterial> materials;
            string[] obj = Export(Model, out materials);
            // Groups follow element order, with the selection-free export taking every element
            // that has geometry or a link.
            Assert.Equal(new[] { "g Wall A", "g Table", "g Tree", "g Annex" }, obj.Where(l => l.StartsWith("g ")));
            Assert.Equal(new[] { "v 0 0 0", "v 1 0 0", "v 0 0 -1" }, Group(obj, "Wall A"));
            Assert.Equal(new[] { "v 5 1 -5", "v 6 1 -5", "v 6 1 -6", "v 5 1 -6" }, Group(obj, "Table"));
            Assert.Equal(new[] { "v 3 0 -2", "v 4 0 -2", "v 3 4 -2" }, Group(obj, "Tree"));
            // The Tree uses material 10 like the Wall, so both groups point at the same MTL entry.
            Assert.Equal(Group(obj, "Wall A", "usemtl"), Group(obj, "Tree", "usemtl"));
            Assert.Equal(new[] { "v 20 3 0", "v 24 3 0", "v 24 3 -4", "v 20 3 -4" }, Group(obj, "Annex"));

            string[] mtl = File.ReadAllLines(Path.Combine(folder, "house.mtl"));
            Assert.Equal(3, mtl.Count(l => l.StartsWith("newmtl")));
            // The expected values are computed in float so their string form matches the
            // exporter's output exactly.
            float concrete = (float)((1 - 30 / 255d) / 4), glass = (float)((1 - 50 / 255d) / 4);
            Assert.Equal(new[] { "Kd 0.5019608 0.5019608 0.5019608", "Kd 0.3921569 0.5882353 0.7843137", "Kd 0.3529412 0.1176471 0.1176471" }, mtl.Where(l => l.StartsWith("Kd")));
            Assert.Equal(new[] { "d " + concrete.ToString(CultureInfo.InvariantCulture), "d " + glass.ToString(CultureInfo.InvariantCulture), "d 1" }, mtl.Where(l => l.StartsWith("d ")));
        }

        [Fact]
        public void ExportsOnlyTheSelection()
        {
            List<VMMaterial> materials;
            string[] obj = Export(Model + "select 200 400\n", out materials);
            Assert.Equal(new[] { "g Table", "g Annex" }, obj.Where(l => l.StartsWith("g ")));
        }

        [Fact]
        public void FindsAndLoadsTheTexture()
        {
            CommonSettings.getSettings.Texture = true;
            List<VMMaterial> materials;
            Export(Model, out materials);
            // Index 0 is Concrete and index 1 is Glass, in the order the materials appear in the
            // model.
            VMMaterial glass = materials[1];
            Assert.Equal(Path.Combine(folder, "glass.png"), glass.TexturePath);
            Assert.NotEmpty(glass.TextureImageArr);
            Assert.Equal("", materials[0].TexturePath);

            // A texture file that is no image: the table still gets its own material.
            string[] obj = Export(Model.Replace("glass.png\"", "annex.model\""), out materials);
            Assert.Equal(3, materials.Count);
            Assert.Null(materials[1].TextureImageArr);
            Assert.Equal(new[] { "usemtl 1" }, Group(obj, "Table", "usemtl"));
        }

        [Fact]
        public void ExportsNormalsOfEachDistribution()
        {
            CommonSettings.getSettings.Normals = true;
            List<VMMaterial> materials;
            string[] obj = Export(Model, out materials);
            // AtEachPoint gives one normal per point, transformed like the vertices: (0,1,0)
            // becomes "vn 0 0 -1".
            Assert.Equal(new[] { "vn 1 0 0", "vn 0 0 -1", "vn 0 1 0" }, Group(obj, "Wall A", "vn"));
            Assert.Equal(Enumerable.Repeat("vn 0 1 0", 4), Group(obj, "Table", "vn"));
            // OnEachFacet repeats each facet's normal for its three corners.
            Assert.Equal(new[] { "vn 0 1 0", "vn 0 1 0", "vn 0 1 0", "vn 0 -1 0", "vn 0 -1 0", "vn 0 -1 0" }, Group(obj, "Annex", "vn"));
            // The Annex's vertices start at 11 after 3 + 4 + 3 earlier ones, and its normals start
            // at 8 because the Tree adds none.
            Assert.Equal(new[] { "f 11//8 12//9 13//10", "f 11//11 13//12 14//13" }, Group(obj, "Annex", "f"));
            // The RPC Tree's faces carry no normal index.
            Assert.Equal(new[] { "f 8 9 10" }, Group(obj, "Tree", "f"));
        }

        /// <summary>
        /// The lines of one group of an OBJ file that start with the given word.
        /// </summary>
        protected static string[] Group(string[] obj, string name, string word = "v")
        {
            // The match is on the exact group line, and the trailing space in word + " " keeps "v"
            // from matching "vn" lines. A missing group gives an empty array.
            return obj.SkipWhile(l => l != "g " + name).Skip(1).TakeWhile(l => !l.StartsWith("g ")).Where(l => l.StartsWith(word + " ")).ToArray();
        }
    }
}
