/*
 * Gathers the 3D geometry that the Revit API streams through the IExportContext callbacks into a
 * tree of parts grouped by category name, together with a shared material list and an overall
 * bounding box. Start seeds a document stack and a transform stack and records any UI selection.
 * OnElementBegin decides whether each element is exported and opens a part for it. Instance and
 * link callbacks push and pop combined transforms and linked documents, and OnMaterial sets the
 * material that OnPolymesh gives each face it builds. OnElementEnd files the finished part under
 * its category, and GetRevTree and Materials hand out the results after the export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AssetScanner; using MaterialModel; namespace RevitModelExport
{
    internal partial class RevitExportContext : IExportContext
    {
#region Variables
        /// <summary>
        /// Held as object and cast back to Document at each use; the UI document, geometry options
        /// and several fields below are handled the same way.
        /// </summary>
        object _document;
        object _uiDocument;
        object _geometryOptions = null;
        /// <summary>
        /// Set by Start when the UI selection is non-empty; from then on OnElementBegin exports
        /// only the selected ids.
        /// </summary>
        bool _hasSelection = false;
        List<ElementId> _selectedIds = null;
        List<View3D> _views;
        object _label = string.Empty;
        object _currentElementId = null;
        /// <summary>
        /// The top is the transform from the host model to the instance or link being visited;
        /// Start puts the identity at the bottom, so Peek has a value in every later callback.
        /// </summary>
        Stack<Transform> _transformStack = null;
        /// <summary>
        /// The top is the document whose element ids are being visited; links push their own
        /// document, so ids are resolved against the right model.
        /// </summary>
        Stack<Document> _documentStack = null;
        object _materialName = null;
        object _pathCollector = null;
        /// <summary>
        /// Keyed by document and material id together, so the same id in a linked document and in
        /// the host gets separate entries.
        /// </summary>
        Dictionary<Tuple<Document, ElementId>, RenderMaterial> _assetCache = null;
        /// <summary>
        /// Gates every callback. It starts true and is reset to true after each element, so with no
        /// selection every element is exported.
        /// </summary>
        bool _isExporting = false;

        /// <summary>
        /// Grows as OnPolymesh adds faces to the current part.
        /// </summary>
        object _boundingBox = new VMModelContainer.BoundingBox();
        object _spare1 = null;
        object _spare2 = null;
        /// <summary>
        /// The part for the element between OnElementBegin and OnElementEnd; a new one is made for
        /// each exported element.
        /// </summary>
        object _currentPart = null;
        List<string> _names = null;
        object _revTree = new VMModelContainer.RevTree();
        /// <summary>
        /// The last material set by OnMaterial; every polymesh that follows takes it until the next
        /// OnMaterial.
        /// </summary>
        object _currentMaterial = null;
        /// <summary>
        /// Distinct materials in order of first use; each face's materialIndex is a position in
        /// this list.
        /// </summary>
        List<VMModelContainer.VMMaterial> _materials = null;

        public List<VMModelContainer.VMMaterial> Materials
        {
            get { return this._materials; }
        }

        /// <summary>
        /// Hands out the category tree and, through the ref argument, the bounding box; both are
        /// filled only once the export has run.
        /// </summary>
        public VMModelContainer.RevTree GetRevTree(ref VMModelContainer.BoundingBox pBoundingBox)
        {
            pBoundingBox = this._boundingBox as VMModelContainer.BoundingBox;
            return this._revTree as VMModelContainer.RevTree;
        }

#endregion

        #region Constructor
        /// <summary>
        /// If reading the active document or any step inside the try throws, the fields after it in
        /// the try stay null. The stacks, name list and asset cache below are still created.
        /// </summary>
        public RevitExportContext(ExternalCommandData commandData)
        {
            try
            {
                _document = commandData.Application.ActiveUIDocument.Document;
                _uiDocument = commandData.Application.ActiveUIDocument;
                _geometryOptions = commandData.Application.Application.Create.NewGeometryOptions() as object;
                _pathCollector = new RegistryPathCollector();
                _selectedIds = new List<ElementId>();
                _materials = new List<VMModelContainer.VMMaterial>();
                Revit_Common.openVolumeProperty.CalculateVolumeArea2(_document as Document, true);
            }
            catch { }
            _names = new List<string>();
            _transformStack = new Stack<Transform>();
            _documentStack = new Stack<Document>();
            _label = string.Empty;
            _assetCache = new Dictionary<Tuple<Document, ElementId>, RenderMaterial>();
            // True from the start, so elements are exported unless a selection later excludes
            // them.
            _isExporting = true;

        }
        #endregion
        #region Start
        /// <summary>
        /// Clears both stacks, so a context that is started again begins from the host document
        /// with no leftover transforms.
        /// </summary>
        public bool Start()
        {
            try
            {
                _documentStack.Clear();
                _transformStack.Clear();

                if ((_uiDocument as UIDocument).Selection.GetElementIds().Count > 0)
                {
                    _hasSelection = true;
                    // Ids are appended to the list, and the list is not cleared here.
                    _selectedIds.AddRange((_uiDocument as UIDocument).Selection.GetElementIds());
                }
                // The identity and the host document must be at the bottom before any element
                // arrives, because later callbacks Peek both stacks.
                _transformStack.Push(Transform.Identity);
                _documentStack.Push(_document as Document);

                (_pathCollector as RegistryPathCollector).ScanDocument(_document as Document);
            }
            catch { }
            // Returns true even when setup threw, so the export goes on regardless.
            return true;
        }
        #endregion
        #region Finish
        /// <summary>
        /// Clears only the selection flag; the tree, bounding box and materials stay for GetRevTree
        /// and Materials.
        /// </summary>
        public void Finish()
        {
            try
            {
                _hasSelection = false;
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// The export is never cancelled from this context.
        /// </summary>
        public bool IsCanceled()
        {
            return false;
        }
        #region OnViewBegin
        /// <summary>
        /// A level of detail from the settings is used only when it is between 0 and 15. Any other
        /// value gives 8; for example, 20 gives 8, -1 gives 8 and 0 gives 0.
        /// </summary>
        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            if (ProductSettings.CommonSettings.getSettings.lod > -1 && ProductSettings.CommonSettings.getSettings.lod < 16)
            {
                node.LevelOfDetail = ProductSettings.CommonSettings.getSettings.lod;
            }
            else
            {
                node.LevelOfDetail = 8;
            }
            return RenderNodeAction.Proceed;
        }
        #endregion

        #region OnElementBegin
        /// <summary>
        /// With a selection, the flag is set for each element: a selected id turns export on and
        /// any other id turns it off. Proceed is returned in every case, so the children of skipped
        /// elements are still visited, and each callback checks the flag itself.
        /// </summary>
        public RenderNodeAction OnElementBegin(ElementId node)
        {
            try
            {
                if (_hasSelection)
                {
                    if (_selectedIds.Contains(node))
                    {
                        _isExporting = true;
                    }
                    else
                    {
                        _isExporting = false;
                    }
                }
                if (_isExporting)
                {
                    _currentElementId = node;
                    var element = (_documentStack.Peek() as Document).GetElement(_currentElementId as ElementId);
                    _currentPart = new VMModelContainer.VMPart(element.Name);
                    // Elements whose category name equals this resource string also have their
                    // geometry read directly through ExportElementGeometry, on top of the
                    // polymeshes that arrive later.
                    if (element.Category != null && element.Category.Name == ResourceManager.StringResources.sLeW63PtFK(1850))
                    {
                        this.ExportElementGeometry(_documentStack.Peek(), _uiDocument as UIDocument, _currentElementId as ElementId);
                    }

                    // With the PDF property setting on, the element's property list is stored on
                    // the part.
                    if (ProductSettings.CommonSettings.getSettings.PropertyToPDF)
                    {
                        Revit_Common.RvtProperty rvt = new Revit_Common.RvtProperty();
                        ((VMModelContainer.VMPart)_currentPart).PropertyList = rvt.GetProperties(element, null);
                    }
                }

            }
            catch { }
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Collapses all faces of a part into one. Each face's indices are shifted by the number of
        /// vertices already merged: if the first face has 4 vertices, a second face's indices 0,1,2
        /// become 4,5,6. The method reads faceList[0], so the part must have at least one face.
        /// </summary>
        private void MergeFaces(ref VMModelContainer.VMPart part)
        {
            int vertexOffset = 0;
            int faceIndex = 0;
            VMModelContainer.VMFace merged = new VMModelContainer.VMFace();

            foreach (VMModelContainer.VMFace face in part.faceList)
            {
                // When the faces differ in material, each face's material is kept, and each of its
                // triangles records the face's position. For example, a face with 6 indices adds
                // two entries.
                if (!part.IsSameMaterial)
                {
                    part.faceMaterialList.Add(face.faceMaterial);
                    for (int i = 0; i < face.indices.Count; i += 3)
                    {
                        part.materialIndicesForPDF.Add(faceIndex);
                    }
                    faceIndex++;
                }
                // Overwritten for every face, so the merged face ends with the last face's
                // material index.
                merged.materialIndex = face.materialIndex;
                merged.vertices.AddRange(face.vertices);
                merged.normals.AddRange(face.normals);

                for (int i = 0; i < face.indices.Count; i++)
                {
                    merged.indices.Add(face.indices[i] + vertexOffset);
                }
                // When the part has a texture, a face without UVs gets one (0,0) per vertex, so
                // the UV list stays the same length as the vertex list.
                if (part.HaveTexture)
                {
                    if (face.uvList.Count > 0)
                    {
                        for (int uvIndex = 0; uvIndex < face.uvList.Count; uvIndex++)
                        {
                            merged.uvList.Add(new VMModelContainer.VMUVPoint(face.uvList[uvIndex].U, face.uvList[uvIndex].V));
                        }
                    }
                    else
                    {
                        for (int vertexIndex = 0; vertexIndex < face.vertices.Count; vertexIndex++)
                        {
                            merged.uvList.Add(new VMModelContainer.VMUVPoint(0.0f, 0.0f));
                        }
                    }
                }
                vertexOffset += face.vertices.Count;
            }
            // The merged face's colour and texture come from the first face only.
            merged.faceMaterial.DiffuseColor = part.faceList[0].faceMaterial.DiffuseColor;
            merged.faceMaterial.TexturePath = part.faceList[0].faceMaterial.TexturePath;
            if (part.faceList[0].faceMaterial.TextureImageArr != null)
            {
                merged.faceMaterial.TextureImageArr = part.faceList[0].faceMaterial.TextureImageArr;
            }
            merged.faceMaterial.TextureImageType = part.faceList[0].faceMaterial.TextureImageType;
            part.faceList.Clear();
            part.faceList.Add(merged);
            part.IsMerged = true;
        }
        #endregion

        #region OnElementEnd
        /// <summary>
        /// A part is stored only if it collected at least one face.
        /// </summary>
        public void OnElementEnd(ElementId node)
        {
            if (_isExporting)
            {
                if (((VMModelContainer.VMPart)_currentPart).faceList.Count > 0)
                {
                    var element = (_documentStack.Peek() as Document).GetElement(node);
                    // When the element has no category or an empty category name, it is filed
                    // under this resource string.
                    string categoryName = ResourceManager.StringResources.sLeW63PtFK(1878);
                    if (element.Category != null && !string.IsNullOrEmpty(element.Category.Name))
                    {
                        categoryName = element.Category.Name;
                    }
                    List<VMModelContainer.VMPart> parts;
                    // Parts sharing a category name go into one list, in the order their elements
                    // ended.
                    if (((VMModelContainer.RevTree)_revTree).rTree.TryGetValue(categoryName, out parts))
                    {
                        parts.Add(_currentPart as VMModelContainer.VMPart);
                    }
                    else
                    {
                        parts = new List<VMModelContainer.VMPart>();
                        parts.Add(_currentPart as VMModelContainer.VMPart);
                        ((VMModelContainer.RevTree)_revTree).rTree.Add(categoryName, parts);
                    }
                }
            }
            // Reset after every element, so the next element starts as exported unless
            // OnElementBegin turns it off.
            _isExporting = true;
        }
        #endregion

        #region OnInstanceBegin
        /// <summary>
        /// Pushes the product of the current top and the instance transform. An identity transform
        /// pushes nothing, and OnInstanceEnd pops under the same test, so pushes and pops stay
        /// paired.
        /// </summary>
        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            try
            {
                if (_isExporting)
                {
                    if (!node.GetTransform().IsIdentity)
                    {
                        // For example, a nested instance inside an instance gets both transforms
                        // combined, outer first.
                        _transformStack.Push(_transformStack.Peek().Multiply(node.GetTransform()));
                    }
                }
            }
            catch { }
            return RenderNodeAction.Proceed;
        }
        #endregion
        #region OnInstanceEnd
        /// <summary>
        /// Pops only when OnInstanceBegin pushed, by repeating the identity check on the same node.
        /// </summary>
        public void OnInstanceEnd(InstanceNode node)
        {
            try
            {
                if (_isExporting)
                {
                    if (!node.GetTransform().IsIdentity)
                    {
                        _transformStack.Pop();
                    }
                }
            }
            catch { }
        }
        #endregion
        #region OnMaterial
        /// <summary>
        /// Builds a material for every material node, using the material id in the document now on
        /// top of the stack.
        /// </summary>
        public void OnMaterial(MaterialNode node)
        {
            try
            {
                if (_isExporting)
                {
                    _currentMaterial = CreateFaceMaterial(new Tuple<Document, ElementId>(_documentStack.Peek(), node.MaterialId));
                }
            }
            catch { }
        }

        /// <summary>
        /// The face material of a material id in a document, its render material cached by both.
        /// </summary>
        VMModelContainer.VMMaterial CreateFaceMaterial(Tuple<Document, ElementId> key)
        {
            RenderMaterial asset;
            VMModelContainer.VMMaterial material;
            // A cache hit rebuilds the material from the stored render material without loading
            // the texture file again.
            if (_assetCache.ContainsKey(key))
            {
                _assetCache.TryGetValue(key, out asset);
                // The material name is the asset title with one resource string replaced by
                // another.
                _materialName = asset.Title.Replace(ResourceManager.StringResources.sLeW63PtFK(1928), ResourceManager.StringResources.sLeW63PtFK(1934));
                material = new VMModelContainer.VMMaterial();
                material.Name = _materialName as string;
                material.TexturePath = asset.Category;
                // The alpha is taken from the glossiness. Glossiness 0 gives 1.0, while glossiness
                // 51 gives 1 - 0.2 = 0.8, which the positive-glossiness branch cuts to 0.2.
                double transparency = 1.0 - asset.Glossiness / 255.0;
                if (asset.Glossiness > 0.0)
                {
                    transparency /= 4.0;
                }
                // Colour channels on 0-255 are scaled to 0-1; for example, red 255 becomes 1.0 and
                // 128 becomes about 0.502.
                VMModelContainer.VMColor color = new VMModelContainer.VMColor(asset.DisplayColor.Red / 255.0f,
                    asset.DisplayColor.Green / 255.0f,
                    asset.DisplayColor.Blue / 255.0f,
                    (float)transparency);
                material.DiffuseColor = color;
                if (ProductSettings.CommonSettings.getSettings.Texture && !string.IsNullOrEmpty(asset.Category))
                {
                    material.TexturePath = asset.Category;
                    material.TextureImageArr = asset.ImageData;
                    material.TextureImageType = asset.ImagePath;
                }
            }
            else
            {
                // A cache miss gets the render material from MyHaX9o7u and, when textures are on
                // and a texture path exists, loads the image bytes before caching.
                asset = MyHaX9o7u(key.Item1, key.Item2);
                if (ProductSettings.CommonSettings.getSettings.Texture && !string.IsNullOrEmpty(asset.Category))
                {
                    // The image is saved in its own raw format, so the bytes keep the
                    // file's original encoding. A texture file that is no readable image
                    // leaves the asset without bytes; the material is still made and cached.
                    try
                    {
                        using (System.Drawing.Image imgTexture = System.Drawing.Image.FromFile(asset.Category))
                        {
                            asset.ImageData = ImageToBytes(imgTexture);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // The texture's extension, lower-cased, picks which of two resource strings
                    // becomes the image type.
                    if (System.IO.Path.GetExtension(asset.Category).ToLower() == ResourceManager.StringResources.sLeW63PtFK(1894))
                    {
                        asset.ImagePath = ResourceManager.StringResources.sLeW63PtFK(1906);
                    }
                    else
                    {
                        asset.ImagePath = ResourceManager.StringResources.sLeW63PtFK(1916);
                    }
                }
                // Cached only after the texture bytes and image type are set, so later hits reuse
                // them.
                _assetCache.Add(key, asset);
                _materialName = asset.Title.Replace(ResourceManager.StringResources.sLeW63PtFK(1928), ResourceManager.StringResources.sLeW63PtFK(1934));
                material = new VMModelContainer.VMMaterial();
                material.Name = _materialName as string;
                double transparency = 1.0 - asset.Glossiness / 255.0;
                if (asset.Glossiness > 0.0)
                {
                    transparency /= 4.0;
                }
                VMModelContainer.VMColor color = new VMModelContainer.VMColor(asset.DisplayColor.Red / 255.0f,
                    asset.DisplayColor.Green / 255.0f,
                    asset.DisplayColor.Blue / 255.0f,
                    (float)transparency);
                material.DiffuseColor = color;
                if (ProductSettings.CommonSettings.getSettings.Texture && !string.IsNullOrEmpty(asset.Category))
                {
                    material.TexturePath = asset.Category;
                    material.TextureImageArr = asset.ImageData;
                    material.TextureImageType = asset.ImagePath;
                }
            }
            return material;
        }
        #endregion

        #region OnPolymesh
        /// <summary>
        /// Turns one polymesh into one face of the current part, with points mapped through the top
        /// transform and rounded.
        /// </summary>
        public void OnPolymesh(PolymeshTopology node)
        {
            try
            {
                if (_isExporting)
                {
                    var element = (_documentStack.Peek() as Document).GetElement(_currentElementId as ElementId);
                    if (node.NumberOfFacets > 0)
                    {
                        // UVs are taken only when textures are on and the current material has a
                        // texture path.
                        bool blnMaterial = false;
                        if (ProductSettings.CommonSettings.getSettings.Texture)
                        {
                            if (!string.IsNullOrEmpty((_currentMaterial as VMModelContainer.VMMaterial)
                                .TexturePath))
                            {
                                blnMaterial = true;
                            }
                            
                        }

                        var xf = new VMModelContainer.VMFace();
                        // Coordinates are rounded to this many decimal places and then cast to
                        // float; with 3, an x of 1.23456 becomes 1.235.
                        var accuracy = ProductSettings.CommonSettings.getSettings.Accuracy;
                        foreach (var pt in node.GetPoints())
                        {
                            // With an identity transform on top, the point is used as given and
                            // OfPoint is skipped.
                            if (_transformStack.Peek().IsIdentity)
                            {
                                xf.vertices.Add(new System.Windows.Media.Media3D
                                    .Point3D(
                                    (float)Math.Round(pt.X * 1.0, accuracy),
                                (float)Math.Round(pt.Y * 1.0, accuracy),
                                (float)Math.Round(pt.Z * 1.0, accuracy)));
                                continue;
                            }
                            var xyz = _transformStack.Peek().OfPoint(pt);
                            xf.vertices.Add(new System.Windows.Media.Media3D
                                    .Point3D((float)Math.Round(xyz.X * 1.0, accuracy), (float)Math.Round(xyz.Y * 1.0, accuracy), (float)Math.Round(xyz.Z * 1.0, accuracy)));
                        }
                        if (blnMaterial)
                        {
                            // A scale of 1.0 keeps the UVs as given, apart from rounding.
                            double uvScale = 1.0;
                            foreach (var pt in node.GetUVs())
                            {
                                xf.uvList.Add(new VMModelContainer.VMUVPoint
                                    ((float)Math.Round(pt.U * uvScale, accuracy),
                                    (float)Math.Round(pt.V * uvScale, accuracy)));
                            }
                        }
                        else if (ProductSettings.CommonSettings.getSettings.Normals)
                        {
                            if (node.DistributionOfNormals == Autodesk.Revit.DB.DistributionOfNormals.AtEachPoint)
                            {
                                AddPerVertexNormals(node, ref xf, accuracy);
                            }
                            else if (node.DistributionOfNormals ==
                                Autodesk.Revit.DB.DistributionOfNormals.OnEachFacet)
                            {
                                AddPerFaceNormals(node, ref xf, accuracy);
                            }
                            else if (node.DistributionOfNormals == Autodesk.Revit.DB.DistributionOfNormals.OnePerFace)
                            {
                                AddSingleNormal(node, ref xf, accuracy);
                            }
                        }
                        // Each facet adds its three vertex indices in order, so the index list
                        // holds three entries per triangle.
                        foreach (var fct in node.GetFacets())
                        {
                            xf.indices.Add(fct.V1);
                            xf.indices.Add(fct.V2);
                            xf.indices.Add(fct.V3);
                        }
                        if (xf.vertices.Count > 0)
                        {
                            // The material is added on first use, and its list position becomes
                            // the face's material index.
                            if (!_materials.Contains(_currentMaterial as VMModelContainer.VMMaterial))
                            {
                                _materials.Add(_currentMaterial as VMModelContainer.VMMaterial);
                            }
                            xf.materialIndex = _materials.IndexOf(_currentMaterial as VMModelContainer.VMMaterial);
                            xf.faceMaterial = (_currentMaterial as VMModelContainer.VMMaterial);
                            // Per-facet normals come three to a facet in facet order, so their
                            // indices count up; other normals share the vertex index list (the
                            // same list object, not a copy).
                            xf.normalIndices = node.DistributionOfNormals == Autodesk.Revit.DB.DistributionOfNormals.OnEachFacet ? Enumerable.Range(0, xf.indices.Count).ToList() : xf.indices;
                            (_currentPart as VMModelContainer.VMPart).AddFace(xf, false);
                            (_boundingBox as VMModelContainer.BoundingBox).UpdateBoundingBox(_currentPart as VMModelContainer.VMPart);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// One normal per point, in point order, so vertex indices address normals directly.
        /// </summary>
        public void AddPerVertexNormals(PolymeshTopology node, ref VMModelContainer.VMFace face, int accuracy)
        {
            foreach (var pt in node.GetNormals())
            {
                face.normals.Add(new System.Windows.Media.Media3D.Point3D(Math.Round(pt.X * 1.0, accuracy),
                        Math.Round(pt.Y * 1.0, accuracy), Math.Round(pt.Z * 1.0, accuracy)));
            }
        }
        /// <summary>
        /// Each facet normal is written three times, one for each corner. Facet 0 fills normals 0-2
        /// and facet 1 fills 3-5, which matches the counting normal indices set in OnPolymesh.
        /// </summary>
        public void AddPerFaceNormals(PolymeshTopology node, ref VMModelContainer.VMFace face, int accuracy)
        {
            foreach (var pt in node.GetNormals())
            {
                face.normals.Add(new System.Windows.Media.Media3D.Point3D(Math.Round(pt.X * 1.0, accuracy),
                        Math.Round(pt.Y * 1.0, accuracy), Math.Round(pt.Z * 1.0, accuracy)));
                face.normals.Add(new System.Windows.Media.Media3D.Point3D(Math.Round(pt.X * 1.0, accuracy),
                        Math.Round(pt.Y * 1.0, accuracy), Math.Round(pt.Z * 1.0, accuracy)));
                face.normals.Add(new System.Windows.Media.Media3D.Point3D(Math.Round(pt.X * 1.0, accuracy),
                        Math.Round(pt.Y * 1.0, accuracy), Math.Round(pt.Z * 1.0, accuracy)));

            }
        }
        /// <summary>
        /// Repeats normal 0 once per point, so every vertex index finds the same normal.
        /// </summary>
        public void AddSingleNormal(PolymeshTopology node, ref VMModelContainer.VMFace face, int accuracy)
        {
            Autodesk.Revit.DB.XYZ xyz = null;
            var countVertex = node.NumberOfPoints;
            for (var ptI = 0; ptI < countVertex; ptI++)
            {
                xyz = node.GetNormal(0);
                face.normals.Add(new System.Windows.Media.Media3D.Point3D(Math.Round(xyz.X * 1.0, accuracy),
                               Math.Round(xyz.Y * 1.0, accuracy), Math.Round(xyz.Z * 1.0, accuracy)));
            }
        }

#endregion
        #region OnFaceBegin
        /// <summary>
        /// Proceeds so that the face's polymeshes still reach OnPolymesh; face nodes add nothing
        /// themselves.
        /// </summary>
        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            return RenderNodeAction.Proceed;
        }
        #endregion
        #region OnFaceEnd
        public void OnFaceEnd(FaceNode node)
        {

        }
        #endregion

        #region OnViewEnd
        /// <summary>
        /// Nothing is done at the end of a view; the results stay in the fields.
        /// </summary>
        public void OnViewEnd(ElementId node)
        {

        }
        #endregion
        #region OnLight
        /// <summary>
        /// Lights are not exported.
        /// </summary>
        public void OnLight(LightNode node)
        {

        }
        #endregion
        #region OnLinkBegin
        /// <summary>
        /// Pushes the linked document and the combined transform together, even when the link
        /// transform is the identity. OnLinkEnd pops both, so ids inside the link resolve against
        /// the linked model.
        /// </summary>
        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            try
            {
                if (_isExporting)
                {
                    _documentStack.Push(node.GetDocument());
                    _transformStack.Push(_transformStack.Peek().Multiply(node.GetTransform()));
                }
            }
            catch { }
            return RenderNodeAction.Proceed;
        }
        #endregion
        #region OnLinkEnd
        public void OnLinkEnd(LinkNode node)
        {
            try
            {
                if (_isExporting)
                {
                    _documentStack.Pop();
                    _transformStack.Pop();
                }
            }
            catch { }
        }
        #endregion
        #region OnRPC
        /// <summary>
        /// RPC content is exported by reading the current element's geometry, which needs an
        /// element to have begun first.
        /// </summary>
        public void OnRPC(RPCNode node)
        {
            try
            {
                if (_isExporting)
                {
                    if (_currentElementId != null)
                    {
                        ExportElementGeometry(_documentStack.Peek(), _uiDocument as UIDocument, _currentElementId as ElementId);
                    }
                }
            }
            catch { }
        }
        #endregion

        #region ImageToBytes Function
        /// <summary>
        /// The stream is disposed once ToArray has copied its bytes.
        /// </summary>
        public byte[] ImageToBytes(System.Drawing.Image imageIn)
        {
            using (var ms = new MemoryStream())
            {
                imageIn.Save(ms, imageIn.RawFormat);
                return ms.ToArray();
            }
        }
        #endregion
        #region ExportElementGeometry
        /// <summary>
        /// Reads the element's geometry with the options made in the constructor and passes any
        /// non-null result to JkDwby3Ut; any exception is swallowed.
        /// </summary>
        public void ExportElementGeometry(Document document, UIDocument uiDocument, ElementId elementId)
        {
            try
            {
                Autodesk.Revit.DB.GeometryElement geom = (document.GetElement(elementId).get_Geometry(_geometryOptions as Options) as Autodesk.Revit.DB.GeometryElement);

                if (geom != null)
                {
                    JkDwby3Ut(geom);
                }
               
            }
            catch { }
        }
        #endregion
        #region ApplyDefaultMaterial
        /// <summary>
        /// Sets a mid grey with the fourth channel at 1.0.
        /// </summary>
        public void ApplyDefaultMaterial(ref VMModelContainer.VMFace face)
        {
            face.faceMaterial.DiffuseColor = new VMModelContainer.VMColor(0.5f, 0.5f, 0.5f, 1.0f);
        }
        #endregion

        #region OnDaylightPortal
        /// <summary>
        /// Daylight portals are not exported.
        /// </summary>
        public void OnDaylightPortal(DaylightPortalNode node)
        {
        }
        #endregion
    }
}
