/*
 * Checks the model container's geometry rules: how a face's points are merged and indexed, how
 * parts gather or merge faces by material, bounding boxes, and material and colour equality. It
 * also checks a segment–box crossing and the settings dialog's effect on the shared
 * CommonSettings. Triangles builds unindexed faces from flat coordinate lists, and the writer
 * tests reuse it. Tests that flip CommonSettings flags put them back in finally, because
 * ShareFaceVerticeMap's output depends on them and every test sees the same settings object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using ProductSettings;
using UserInterface;
using VMModelContainer;
using Xunit;
using ZenroVex;

namespace CoreTests
{
    public class ModelContainerTests
    {
        /// <summary>
        /// Every three numbers make one vertex, each with the normal (0,0,1), and no indices are
        /// set. The length must be a multiple of three, or the indexing runs past the end and
        /// throws.
        /// </summary>
        internal static VMFace Triangles(VMMaterial material, params double[] xyz)
        {
            VMFace face = new VMFace { faceMaterial = material };
            for (int i = 0; i < xyz.Length; i += 3)
            {
                face.vertices.Add(new Point3D(xyz[i], xyz[i + 1], xyz[i + 2]));
                face.normals.Add(new Point3D(0, 0, 1));
            }
            return face;
        }

        [Fact]
        public void ShareFaceVerticeMapMergesPointsAndDropsCollapsedTriangles()
        {
            CommonSettings.getSettings.Normals = false;
            // Two triangles sharing an edge, then one whose corners collapse onto one point.
            VMFace face = Triangles(new VMMaterial(), 0, 0, 0, 1, 0, 0, 0, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 2, 2, 2, 2, 2, 2, 3, 3, 3);
            face.uvList.AddRange(Enumerable.Range(0, 9).Select(u => new VMUVPoint(u, 0)));
            VMFace shared = VMFace.ShareFaceVerticeMap(face);
            // The nine points hold six distinct ones: (0,0,0), (1,0,0), (0,1,0), (1,1,0), (2,2,2)
            // and (3,3,3). The collapsed third triangle keeps its two points in the list but loses
            // its indices, which leaves two triangles.
            Assert.Equal(6, shared.vertices.Count);
            Assert.Equal(new[] { 0, 1, 2, 1, 3, 2 }, shared.indices);
            // Each merged point keeps the UV of its first occurrence: (1,1,0) first appears as
            // point 4, (2,2,2) as point 6 and (3,3,3) as point 8.
            Assert.Equal(new float[] { 0, 1, 2, 4, 6, 8 }, shared.uvList.Select(uv => uv.U));
            Assert.Empty(shared.normals);

            CommonSettings.getSettings.Normals = true;
            try
            {
                shared = VMFace.ShareFaceVerticeMap(face);
                // All normals are the same (0,0,1), so one remains, and each of the six indices
                // points at it.
                Assert.Single(shared.normals);
                Assert.Equal(6, shared.normalIndices.Count);
                Assert.All(shared.normalIndices, index => Assert.Equal(0, index));
            }
            finally { CommonSettings.getSettings.Normals = false; }
        }

        [Fact]
        public void AddFaceKeepsOrMergesFacesAndTracksMaterials()
        {
            VMMaterial red = new VMMaterial { DiffuseColor = new VMColor(1, 0, 0, 1) };
            VMMaterial textured = new VMMaterial { DiffuseColor = new VMColor(0, 1, 0, 1), TexturePath = "wood.png" };

            VMPart pane = new VMPart("pane");
            pane.AddFace(Triangles(textured, 0, 0, 0, 1, 0, 0, 0, 1, 0));
            Assert.True(pane.HaveTexture);

            VMPart part = new VMPart("wall");
            part.AddFace(Triangles(red, 0, 0, 0, 1, 0, 0, 0, 1, 0));
            Assert.True(part.IsSameMaterial);
            part.AddFace(Triangles(textured, 0, 0, 1, 1, 0, 1, 0, 1, 1));
            Assert.Equal(2, part.faceList.Count);
            // One textured face is enough for HaveTexture, while IsSameMaterial turns false once
            // the faces' materials differ.
            Assert.False(part.IsSameMaterial);
            Assert.True(part.HaveTexture);

            VMPart merged = new VMPart("door");
            VMFace first = VMFace.ShareFaceVerticeMap(Triangles(red, 0, 0, 0, 1, 0, 0, 0, 1, 0));
            merged.AddFace(first, true);
            // This material is a new object with the same diffuse colour, so it compares equal to
            // red and the face is merged into first: its three points are appended and its
            // triangle is reindexed 3, 4, 5.
            merged.AddFace(VMFace.ShareFaceVerticeMap(Triangles(new VMMaterial { DiffuseColor = new VMColor(1, 0, 0, 1) }, 5, 5, 5, 6, 5, 5, 5, 6, 5)), true);
            Assert.Single(merged.faceList);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, first.indices);
            Assert.Equal(6, first.vertices.Count);
            Assert.True(merged.IsSameMaterial);
            // A different material stops the merge, so the textured face stays a face of its own.
            merged.AddFace(Triangles(textured, 0, 0, 1, 1, 0, 1, 0, 1, 1), true);
            Assert.Equal(2, merged.faceList.Count);
            Assert.False(merged.IsSameMaterial);
        }

        [Fact]
        public void MergeFacesAndSharePartVerticesMap()
        {
            VMMaterial grey = new VMMaterial();
            VMPart part = new VMPart("roof");
            VMFace moved = Triangles(grey, 0, 0, 0, 1, 0, 0, 0, 1, 0);
            Matrix3D shift = Matrix3D.Identity;
            shift.OffsetX = 10;
            moved.Transformation = shift;
            // Two identical triangles in one face: sharing reduces them to three points but keeps
            // both triangles, since neither collapses.
            part.AddFace(Triangles(grey, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 1, 0));
            part.AddFace(moved);

            VMPart.SharePartVerticesMap(ref part);
            Assert.Equal(3, part.faceList[0].vertices.Count);
            Assert.Equal(new[] { 0, 1, 2, 0, 1, 2 }, part.faceList[0].indices);

            VMPart merged = VMPart.MergeFaces(part);
            VMFace face = Assert.Single(merged.faceList);
            // The moved face's points follow the first face's three, so its triangle becomes 3, 4,
            // 5. Its Transformation is applied on the way, so (1,0,0) shifted by OffsetX 10 lands
            // at (11,0,0) as point 4.
            Assert.Equal(new[] { 0, 1, 2, 0, 1, 2, 3, 4, 5 }, face.indices);
            Assert.Equal(new Point3D(11, 0, 0), face.vertices[4]);
            Assert.Equal("roof", merged.partName);
        }

        [Fact]
        public void BoundingBoxGrowsUnitesAndMeasures()
        {
            VMPart part = new VMPart("column");
            part.AddFace(Triangles(new VMMaterial(), 1, 2, 3, 3, 4, 12, -1, 0, 0));
            BoundingBox box = new BoundingBox();
            box.UpdateBoundingBox(part);
            // The box takes the per-axis extremes of the three corners.
            Assert.Equal(new Point3D(3, 4, 12), box.Max);
            Assert.Equal(new Point3D(-1, 0, 0), box.Min);

            BoundingBox other = new BoundingBox { Min = new Point3D(-3, -4, -12), Max = new Point3D(0, 0, 0) };
            // Uniting with other lowers Min to (-3,-4,-12) and keeps Max at (3,4,12). The diagonal
            // then spans (6,8,24), whose length is sqrt(36+64+576) = 26, and the centre is the
            // origin.
            box.SetBoundingBox(other);
            Assert.Equal(new Point3D(-3, -4, -12), box.Min);
            Assert.Equal(26, box.DiagonalLength());
            Assert.Equal(new Point3D(0, 0, 0), box.Center());
            Assert.Equal(box.Center(), box.GetCenter());
        }

        [Fact]
        public void MaterialsAndColoursCompareByValue()
        {
            Assert.True(new VMColor(1, 0.5f, 0, 1).Equals(new VMColor(1, 0.5f, 0, 1)));
            Assert.False(new VMColor(1, 0.5f, 0, 1).Equals(new VMColor(1, 0.5f, 0, 0.5f)));

            VMMaterial first = new VMMaterial { DiffuseColor = new VMColor(1, 0, 0, 1), Name = "a", SpecularColor = new VMColor(1, 1, 1, 1) };
            VMMaterial second = new VMMaterial { DiffuseColor = new VMColor(1, 0, 0, 1), Name = "b" };
            // Name and SpecularColor take no part in equality; the diffuse colour and the texture
            // path do.
            Assert.True(first.Equals(second));
            second.TexturePath = "brick.png";
            Assert.False(first.Equals(second));
            Assert.False(first.Equals(new VMMaterial { DiffuseColor = new VMColor(0, 0, 1, 1) }));
            Assert.False(first.Equals(null));
            // Compared from a material built from four nulls, first counts as equal.
            Assert.True(new VMMaterial(null, null, null, null).Equals(first));
        }

        [Fact]
        public void LineIntersectBoxFindsTheCrossing()
        {
            Point3D low = new Point3D(0, 0, 0), high = new Point3D(4, 4, 4), hit = new Point3D();
            Assert.True(ZenroVexFunctions.LineIntersectBox(low, high, new Point3D(-2, 1, 1), new Point3D(6, 1, 1), ref hit));
            // The segment enters through the x = 0 side at (0,1,1).
            Assert.Equal(new Point3D(0, 1, 1), hit);
            Assert.True(ZenroVexFunctions.LineIntersectBox(low, high, new Point3D(1, 1, 1), new Point3D(9, 9, 9), ref hit));
            // A start inside the box is itself the crossing.
            Assert.Equal(new Point3D(1, 1, 1), hit);
            // This segment keeps x at 5 or more, and the next keeps y at 5 or more, so both stay
            // outside the 0..4 box.
            Assert.False(ZenroVexFunctions.LineIntersectBox(low, high, new Point3D(5, 0, 0), new Point3D(6, 9, 9), ref hit));
            Assert.False(ZenroVexFunctions.LineIntersectBox(low, high, new Point3D(-1, 5, 1), new Point3D(1, 9, 1), ref hit));
        }

        static DialogResult ChangeSettingsAndPress(string button)
        {
            using (ProductSettingsDialog dialog = new ProductSettingsDialog())
            {
                // Controls.Find also searches nested controls by name; each lookup takes the first
                // match and throws if there is none. DialogResult after the click tells which
                // button closed the dialog.
                dialog.Show();
                ((ComboBox)dialog.Controls.Find("Unit", true)[0]).Text = "Meters";
                ((NumericUpDown)dialog.Controls.Find("Accuracy", true)[0]).Value = 2;
                ((CheckBox)dialog.Controls.Find("Normals", true)[0]).Checked = true;
                ((Button)dialog.Controls.Find(button, true)[0]).PerformClick();
                return dialog.DialogResult;
            }
        }

        [Fact]
        public void SettingsDialogWritesOnOkAndLeavesOnCancel()
        {
            CommonSettings settings = CommonSettings.getSettings;
            string unit = settings.Unit;
            int accuracy = settings.Accuracy;
            try
            {
                Assert.Equal(DialogResult.Cancel, ChangeSettingsAndPress("Cancel"));
                Assert.Equal(unit, settings.Unit);
                // Normals is expected to start off, and Cancel must leave it so.
                Assert.False(settings.Normals);

                Assert.Equal(DialogResult.OK, ChangeSettingsAndPress("OK"));
                Assert.Equal("Meters", settings.Unit);
                Assert.Equal(2, settings.Accuracy);
                Assert.True(settings.Normals);
            }
            finally
            {
                settings.Unit = unit;
                settings.Accuracy = accuracy;
                settings.Normals = false;
            }
        }

        [Fact]
        public void ConvertGoesAheadWithoutTheDialogWhenTheUserChoseSo()
        {
            CommonSettings.getSettings.CheckBoxDontShowAtConvert = true;
            // With the don't-show box ticked, showSettingDialogAtConvert returns true without
            // showing the dialog, so a convert goes ahead.
            try { Assert.True(ZenroVexFunctions.showSettingDialogAtConvert()); }
            finally { CommonSettings.getSettings.CheckBoxDontShowAtConvert = false; }
        }
    }
}
