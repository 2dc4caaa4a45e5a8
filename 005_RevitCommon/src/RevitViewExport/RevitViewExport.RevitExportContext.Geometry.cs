/*
 * Turns Revit geometry into faces of currentPart through small helper calls. CollectGeometry walks
 * a geometry element, recursing into symbol geometry and triangulating each solid face. AddMesh
 * places each mesh's vertices with the transform on top of transformStack, rounds them to the
 * accuracy setting, picks a material for the document on top of documentStack, and updates
 * boundingBox. The materials list is shared across calls, and materialIndex is a position in it.
 * CreateRenderMaterial builds a RenderMaterial from a Material element.
 */
using System;
using System.Collections;
using System.Windows.Media.Media3D;
using Autodesk.Revit.DB;
using MaterialModel;
using VMModelContainer;

namespace RevitViewExport
{
    internal partial class RevitExportContext
    {
        /// <summary>
        /// Ignores its argument and only runs Bootstrap.Initializer.WarmUp.
        /// </summary>
        internal static void RegisterContext(object a)
        {
            Bootstrap.Initializer.WarmUp();
        }

        /// <summary>
        /// The render material of a material id: name, colour, shininess, transparency and the
        /// texture of its appearance asset. An id that names no material gives the default.
        /// </summary>
        private RenderMaterial CreateRenderMaterial(Document a, ElementId o)
        {
            RenderMaterial s = new RenderMaterial();
            Material v = GetElement2(a, o) as Material;
            // A null element, a non-material or an element that fails IsValidElement returns the
            // untouched new RenderMaterial.
            if (v == null || !IsValidElement(v))
            {
                return s;
            }
            SetFileName(s, GetElementName(v));
            if (IsValidColor(GetMaterialColor(v)))
            {
                SetColor(s, GetMaterialColor(v));
            }
            SetTransparency(s, GetShininess(v));
            SetGlossiness(s, GetMaterialTransparency(v));
            // The asset is added through pathScanner only when the appearance asset id differs
            // from the invalid id and names an AppearanceAssetElement.
            if (AreElementIdsDifferent(GetAppearanceAssetId(v), GetInvalidElementId()) && GetElement2(a, GetAppearanceAssetId(v)) is AppearanceAssetElement x)
            {
                AddAppearanceAsset(pathScanner, s, GetRenderingAsset2(x));
            }
            return s;
        }

        /// <summary>
        /// Adds the meshes of a geometry element to the current part, one face each with the
        /// material OnMaterial gives, as OnPolymesh does: instances through their symbol geometry,
        /// solids through their triangulated faces.
        /// </summary>
        private void CollectGeometry(GeometryElement a)
        {
            foreach (GeometryObject o in a)
            {
                if (o is GeometryInstance)
                {
                    CollectGeometry((GeometryElement)GetSymbolGeometry(o));
                }
                else if (o is Solid)
                {
                    // A solid's faces are walked by hand through an IEnumerator; each current face
                    // is triangulated at level 0.5 and added as a mesh of its own.
                    IEnumerator s = (IEnumerator)GetFaceEnumerator(GetSolidFaces(o));
                    while (AdvanceEnumerator(s))
                    {
                        AddMesh((Mesh)TriangulateFace(GetCurrent(s), 0.5));
                    }
                }
                else if (o is Mesh)
                {
                    AddMesh((Mesh)o);
                }
            }
        }

        private void AddMesh(Mesh a)
        {
            VMFace o = new VMFace();
            int s = GetAccuracy(GetCommonSettings());
            foreach (XYZ v in a.Vertices)
            {
                XYZ z = (XYZ)TransformPoint(transformStack.Peek(), v);
                o.vertices.Add(new Point3D((float)RoundValue(GetX(z), s), (float)RoundValue(GetY(z), s), (float)RoundValue(GetZ(z), s)));
            }
            for (int x = 0; x < GetTriangleCount(a); x++)
            {
                for (int y = 0; y < 3; y++)
                {
                    o.indices.Add((int)GetTriangleIndex(GetTriangle(a, x), y));
                }
            }
            // A mesh without vertices returns before it touches materials, the part or the bounds.
            if (GetVertexCount(o.vertices) == 0)
            {
                return;
            }

            if (AreElementIdsDifferent(GetMeshMaterialId(a), GetInvalidElementId()))
            {
                o.faceMaterial = CreateFaceMaterial(new Tuple<Document, ElementId>(documentStack.Peek(), (ElementId)GetMeshMaterialId(a)));
            }
            else
            {
                SetDefaultGrayColor(ref o);
            }
            // Each distinct material is listed once; a face whose material is already there, as
            // the second A in A, B, A, takes the earlier index 0.
            if (!materials.Contains(o.faceMaterial))
            {
                materials.Add(o.faceMaterial);
            }
            o.materialIndex = materials.IndexOf(o.faceMaterial);
            // The normals reuse the vertex indices: both fields now name the same object.
            o.normalIndices = o.indices;
            AddFaceToPart(currentPart, o, false);
            UpdateBounds(boundingBox, currentPart);
        }
    }
}
