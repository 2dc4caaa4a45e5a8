/*
 * Turns Revit geometry into faces of _currentPart: JkDwby3Ut walks a geometry element and hands
 * each mesh to AddMesh. AddMesh places the vertices with the transform on top of _transformStack,
 * rounds them to the Accuracy setting, and picks a material through the document on top of
 * _documentStack. It then widens _boundingBox. _materials is shared across calls, and
 * materialIndex is a position in it. MyHaX9o7u builds a RenderMaterial from a Material element.
 */
using Autodesk.Revit.DB;
using AssetScanner;
using MaterialModel;

namespace RevitModelExport
{
    internal partial class RevitExportContext
    {
        /// <summary>
        /// The render material of a material id: name, colour, shininess, transparency and the
        /// texture of its appearance asset. An id that names no material gives the default.
        /// </summary>
        RenderMaterial MyHaX9o7u(Document document, ElementId materialId)
        {
            RenderMaterial asset = new RenderMaterial();
            Material material = document.GetElement(materialId) as Material;
            // No element, a non-material or a deleted element all return the untouched new
            // RenderMaterial.
            if (material == null || !material.IsValidObject)
            {
                return asset;
            }
            asset.Title = material.Name;
            if (material.Color.IsValid)
            {
                asset.DisplayColor = material.Color;
            }
            asset.Reflectance = material.Shininess;
            asset.Glossiness = material.Transparency;
            // InvalidElementId marks a material without an appearance asset; the pattern match
            // also skips an id that names another kind of element.
            if (material.AppearanceAssetId != ElementId.InvalidElementId && document.GetElement(material.AppearanceAssetId) is AppearanceAssetElement appearance)
            {
                (_pathCollector as RegistryPathCollector).FillTexture(asset, appearance.GetRenderingAsset());
            }
            return asset;
        }

        /// <summary>
        /// Adds the meshes of a geometry element to the current part, one face each with the
        /// material OnMaterial gives, as OnPolymesh does: instances through their symbol geometry,
        /// solids through their triangulated faces.
        /// </summary>
        void JkDwby3Ut(GeometryElement geometry)
        {
            foreach (GeometryObject geometryObject in geometry)
            {
                if (geometryObject is GeometryInstance instance)
                {
                    // The symbol geometry is walked in the symbol's own coordinates; no transform
                    // is pushed here.
                    JkDwby3Ut(instance.SymbolGeometry);
                }
                else if (geometryObject is Solid solid)
                {
                    foreach (Face face in solid.Faces)
                    {
                        // 0.5 is the middle of Triangulate's 0 to 1 level of detail; each face
                        // becomes its own mesh and so its own VMFace.
                        AddMesh(face.Triangulate(0.5));
                    }
                }
                else if (geometryObject is Mesh mesh)
                {
                    AddMesh(mesh);
                }
            }
        }

        void AddMesh(Mesh mesh)
        {
            var face = new VMModelContainer.VMFace();
            var accuracy = ProductSettings.CommonSettings.getSettings.Accuracy;
            foreach (XYZ vertex in mesh.Vertices)
            {
                var xyz = _transformStack.Peek().OfPoint(vertex);
                // Rounded in double, then narrowed to float: with Accuracy 3, 1.23456 becomes
                // 1.235.
                face.vertices.Add(new System.Windows.Media.Media3D.Point3D((float)System.Math.Round(xyz.X, accuracy), (float)System.Math.Round(xyz.Y, accuracy), (float)System.Math.Round(xyz.Z, accuracy)));
            }
            for (int triangle = 0; triangle < mesh.NumTriangles; triangle++)
            {
                for (int corner = 0; corner < 3; corner++)
                {
                    face.indices.Add((int)mesh.get_Triangle(triangle).get_Index(corner));
                }
            }
            // A mesh with no vertices leaves nothing behind: no material entry and no face.
            if (face.vertices.Count == 0)
            {
                return;
            }

            if (mesh.MaterialElementId != ElementId.InvalidElementId)
            {
                face.faceMaterial = CreateFaceMaterial(new System.Tuple<Document, ElementId>(_documentStack.Peek(), mesh.MaterialElementId));
            }
            else
            {
                ApplyDefaultMaterial(ref face);
            }
            // Contains and IndexOf compare with the material's Equals, so faces with materials A,
            // B, A get indices 0, 1, 0 and _materials holds A and B once.
            if (!_materials.Contains(face.faceMaterial))
            {
                _materials.Add(face.faceMaterial);
            }
            face.materialIndex = _materials.IndexOf(face.faceMaterial);
            face.normalIndices = face.indices;
            (_currentPart as VMModelContainer.VMPart).AddFace(face, false);
            (_boundingBox as VMModelContainer.BoundingBox).UpdateBoundingBox(_currentPart as VMModelContainer.VMPart);
        }
    }
}
