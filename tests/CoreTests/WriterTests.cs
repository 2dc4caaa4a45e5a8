/*
 * Writes small parts through CommonOBJWriterFactory into a fresh temp folder and checks the OBJ,
 * MTL and CSV text that comes out. Export makes the writer calls in a fixed order, from
 * InitFilesAndData to CloseOpenFiles. xUnit builds and disposes a new instance for each test, so
 * Dispose resets the shared settings flags after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProductSettings;
using VMModelContainer;
using WriterFactory;
using Xunit;

namespace CoreTests
{
    public class WriterTests : IDisposable
    {
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "writer-" + Guid.NewGuid().ToString("N"))).FullName;
        readonly VMMaterial red = new VMMaterial { DiffuseColor = new VMColor(1, 0, 0, 0.5f) };
        readonly VMMaterial blue = new VMMaterial { DiffuseColor = new VMColor(0, 0, 1, 1) };

        public void Dispose()
        {
            CommonSettings settings = CommonSettings.getSettings;
            settings.Normals = settings.PropCSVExport = settings.SeparateOBJs = false;
            settings.SeparateObjChunkSize = 10;
        }

        /// <summary>
        /// Each part has a red face with the requested number of triangles, each shifted by t in
        /// its third coordinate, plus a blue triangle whose face gets material index 1.
        /// </summary>
        VMPart Part(string name, int triangles = 1)
        {
            VMPart part = new VMPart(name);
            double[] points = Enumerable.Range(0, triangles).SelectMany(t => new double[] { 1.234567, 2, 3 + t, 4, 5, 6 + t, 7, 8, 9 + t }).ToArray();
            part.AddFace(ModelContainerTests.Triangles(red, points));
            part.AddFace(ModelContainerTests.Triangles(blue, 0, 0, 0, 1, 0, 0, 0, 1, 0));
            part.faceList[1].materialIndex = 1;
            return part;
        }

        // The calls in the order of ModelFileExporter.WriteModel.
        string Export(bool full, params VMPart[] parts)
        {
            WriterFactoryInterface writer = new CommonOBJWriterFactory();
            string path = Path.Combine(folder, "my model.obj");
            // The full argument selects full or demo output, as the property-table test shows.
            writer.InitFilesAndData(path, folder, full, "1.0", 1, 0);
            writer.OpenTreeNode("Walls");
            for (int i = 0; i < parts.Length; i++)
            {
                writer.WritePartToFile(ref parts[i]);
            }
            writer.CloseTreeNode();
            writer.WriteMaterial(new List<VMMaterial> { red, blue });
            writer.WritePropertyCSV("1,2,0,0,0,x,y\n");
            writer.SaveFile(false, false, null);
            writer.CloseOpenFiles();
            return path;
        }

        static void AssertIndicesInFile(string[] lines)
        {
            int vertices = lines.Count(l => l.StartsWith("v "));
            // Face tokens are split on spaces and slashes and empty ones are dropped, so in 4//2
            // both the vertex index and the normal index are checked against the vertex count.
            IEnumerable<int> indices = lines.Where(l => l.StartsWith("f ")).SelectMany(l => l.Substring(2).Split(' ', '/')).Where(t => t != "").Select(int.Parse);
            Assert.NotEmpty(indices);
            Assert.All(indices, index => Assert.InRange(index, 1, vertices));
        }

        [Fact]
        public void WritesObjAndMtl()
        {
            string[] obj = File.ReadAllLines(Export(false, Part("Wall"), Part("Door")));
            AssertIndicesInFile(obj);
            Assert.Equal(new[] { "g Wall", "g Door" }, obj.Where(l => l.StartsWith("g ")));
            Assert.Equal(new[] { "usemtl 0", "usemtl 1", "usemtl 0", "usemtl 1" }, obj.Where(l => l.StartsWith("usemtl")));
            // The space in the model's file name becomes an underscore in the material library's
            // name.
            Assert.Contains("mtllib my_model.mtl", obj);
            // (1.234567, 2, 3) is written rounded to four decimals, with its axes as (x, z, -y).
            Assert.Contains("v 1.2346 3 -2", obj);
            Assert.Equal("f 1 2 3", obj.First(l => l.StartsWith("f ")));
            Assert.DoesNotContain(obj, l => l.StartsWith("vn"));

            string[] mtl = File.ReadAllLines(Path.Combine(folder, "my_model.mtl"));
            Assert.Equal(new[] { "newmtl 0", "newmtl 1" }, mtl.Where(l => l.StartsWith("newmtl")));
            // Red's alpha of 0.5 appears as d 0.5.
            Assert.Equal(new[] { "Ka 0 0 0", "Kd 1 0 0", "Ks 0 0 0", "d 0.5" }, mtl.SkipWhile(l => l != "newmtl 0").Skip(1).Take(4));
        }

        [Fact]
        public void WritesNormalPairs()
        {
            CommonSettings.getSettings.Normals = true;
            string[] obj = File.ReadAllLines(Export(false, Part("Wall"), Part("Door")));
            // Each face's normals are all (0,0,1), written once per face as (0,1,0) after the same
            // axis swap; two parts of two faces give four lines.
            Assert.Equal(Enumerable.Repeat("vn 0 1 0", 4), obj.Where(l => l.StartsWith("vn ")));
            // The blue face of the first part uses points 4 to 6, after the red face's three,
            // together with the second vn line.
            Assert.Contains("f 4//2 5//2 6//2", obj);
            AssertIndicesInFile(obj);
        }

        [Fact]
        public void WritesAMaterialWithoutDiffuseColour()
        {
            WriterFactoryInterface writer = new CommonOBJWriterFactory();
            writer.InitFilesAndData(Path.Combine(folder, "bare.obj"), folder, false, "1.0", 1, 0);
            writer.WriteMaterial(new List<VMMaterial> { new VMMaterial(null, null, null, null), blue });
            writer.CloseOpenFiles();
            string[] mtl = File.ReadAllLines(Path.Combine(folder, "bare.mtl"));
            // The four-null material gets its newmtl line but no Kd or d line.
            Assert.Equal(new[] { "newmtl 0", "newmtl 1", "Kd 0 0 1", "d 1" }, mtl.Where(l => l.StartsWith("newmtl") || l.StartsWith("Kd") || l.StartsWith("d ")));
        }

        [Fact]
        public void WritesPropertyTableOnlyForAFullLicence()
        {
            CommonSettings.getSettings.PropCSVExport = true;
            string csv = Path.ChangeExtension(Export(true, Part("Wall")), ".csv");
            Assert.Equal("Revit ID,Project Id, X, Y, Z,Code,Filename\n1,2,0,0,0,x,y\n", File.ReadAllText(csv));
            Export(false, Part("Wall"));
            // The demo export writes the same .csv again, opening with a notice instead of the
            // table.
            Assert.StartsWith("Property export is not available in the demo version\n", File.ReadAllText(csv));
        }

        [Fact]
        public void SplitsIntoFilesThatCountFromOne()
        {
            CommonSettings.getSettings.SeparateOBJs = true;
            CommonSettings.getSettings.SeparateObjChunkSize = 0;
            // With SeparateOBJs on and a chunk size of 0, Door goes to my model_1.obj, which opens
            // with its own header line and numbers its face indices from 1 again.
            Export(true, Part("Wall", 300), Part("Door"));
            string[] first = File.ReadAllLines(Path.Combine(folder, "my model.obj"));
            string[] second = File.ReadAllLines(Path.Combine(folder, "my model_1.obj"));
            Assert.Equal("g Wall", first.Single(l => l.StartsWith("g ")));
            Assert.Equal("# Examplesoft BIM Export", second[0]);
            Assert.Equal("g Door", second.Single(l => l.StartsWith("g ")));
            Assert.Equal("f 1 2 3", second.First(l => l.StartsWith("f ")));
            AssertIndicesInFile(first);
            AssertIndicesInFile(second);
        }
    }
}
