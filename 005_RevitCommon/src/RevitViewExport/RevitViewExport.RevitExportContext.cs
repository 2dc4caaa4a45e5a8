/*
 * Collects the meshes of a Revit 3D view into parts grouped by category, a list of distinct
 * materials and one bounding box, as the IExportContext that Revit calls back while it walks the
 * view. Start seeds a transform stack and a document stack. Link and instance callbacks push onto
 * these stacks and their end callbacks pop, so the tops give the document and world transform that
 * later callbacks use. OnElementBegin opens a VMPart and OnMaterial sets the current material.
 * OnPolymesh appends transformed, rounded faces to the part, and OnElementEnd files the part under
 * its category name. GetTreeAndBounds and GetMaterials hand the results out after the walk, and
 * most callbacks swallow exceptions so one bad node does not stop the export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MaterialModel;
using ProductSettings;
using Revit_Common;
using RevitRegistryScan;
using VMModelContainer;
using Image = System.Drawing.Image;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace RevitViewExport
{
    internal partial class RevitExportContext : IExportContext
    {
        /// <summary>
        /// The host document taken from the active UI document at construction; Start makes it the
        /// bottom entry of the document stack.
        /// </summary>
        private object document;
        private object uiDocument;
        private object geometryOptions;
        /// <summary>
        /// Set by Start when the user has something selected; from then on OnElementBegin makes
        /// only the ids stored in selectedElementIds active.
        /// </summary>
        private bool selectionOnly;

        private List<ElementId> selectedElementIds;

        private List<View3D> views;
        private object currentName;
        /// <summary>
        /// Id of the active element; OnPolymesh and OnRPC resolve it against the top of the
        /// document stack.
        /// </summary>
        private object currentElementId;

        /// <summary>
        /// Its top is the world transform for incoming points: the identity from Start multiplied
        /// by every entered link transform and every non-identity instance transform.
        /// </summary>
        private Stack<Transform> transformStack;
        /// <summary>
        /// Its top is the document that element and material ids refer to; OnLinkBegin pushes the
        /// linked document and OnLinkEnd pops it.
        /// </summary>
        private Stack<Document> documentStack;
        private object materialName;
        /// <summary>
        /// InstalledPathScanner made in the constructor and handed the host document in Start.
        /// </summary>
        private object pathScanner;
        private Dictionary<Tuple<Document, ElementId>, RenderMaterial> materialCache;

        /// <summary>
        /// Whether the element being walked is exported. It starts true, OnElementBegin sets it
        /// from selection membership when selectionOnly is on, and OnElementEnd sets it back to
        /// true. The instance, link, material, mesh and RPC callbacks do nothing while it is false.
        /// </summary>
        private bool isElementActive;

        /// <summary>
        /// Grown by UpdateBounds after each face is added, and copied out by GetTreeAndBounds.
        /// </summary>
        private object boundingBox;

        private object reservedState;

        private object reservedData;

        /// <summary>
        /// The VMPart of the active element: created in OnElementBegin, filled by OnPolymesh and
        /// filed into revTree by OnElementEnd.
        /// </summary>
        private object currentPart;

        private List<string> names;

        /// <summary>
        /// RevTree whose rTree maps a category name to the parts exported under it.
        /// </summary>
        private object revTree;

        /// <summary>
        /// The VMMaterial built by the last OnMaterial call; OnPolymesh tags each new face with it.
        /// </summary>
        private object currentMaterial;

        /// <summary>
        /// Distinct materials in order of first use; each face stores its position in this list as
        /// materialIndex.
        /// </summary>
        private List<VMMaterial> materials;

        public bool IsCanceled()
        {
            // Returning false means this context never asks Revit to stop the walk.
            return false;
        }

        public List<VMMaterial> GetMaterials()
        {
            return materials;
        }

        /// <summary>
        /// Writes the accumulated bounds into the caller's variable and returns the category tree.
        /// Both are filled during the walk, so call this after the export has finished.
        /// </summary>
        public RevTree GetTreeAndBounds(ref BoundingBox a)
        {
            a = (BoundingBox)boundingBox;
            return (RevTree)revTree;
        }

        /// <summary>
        /// The collections are created before the try block, so the object is usable even if
        /// reading the active document throws. Inside the try the document, UI document, geometry
        /// options, path scanner, selection list and material list are set. A failure there is
        /// swallowed and leaves every field not yet assigned null.
        /// </summary>
        public RevitExportContext(ExternalCommandData a)
        {
            currentName = string.Empty;
            transformStack = new Stack<Transform>();
            documentStack = new Stack<Document>();
            materialCache = new Dictionary<Tuple<Document, ElementId>, RenderMaterial>();
            isElementActive = true;
            boundingBox = new BoundingBox();
            names = new List<string>();
            revTree = new RevTree();
            RegisterContext(this);

            try
            {
                document = GetDocument2(GetActiveUIDocument(GetApplicationFromCommand(a)));
                uiDocument = GetActiveUIDocument(GetApplicationFromCommand(a));
                // Geometry options are created once here and reused for every get_Geometry call in
                // ProcessElementGeometry.
                geometryOptions = CreateGeometryOptions(GetCreationApplication(GetRevitApplication(GetApplicationFromCommand(a))));
                pathScanner = new InstalledPathScanner();
                selectedElementIds = new List<ElementId>();
                materials = new List<VMMaterial>();
                CalculateVolumeArea(document, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true so the export goes ahead even when the setup inside the try throws.
        /// </summary>
        public bool Start()
        {
            try
            {
                // A non-empty selection switches the export to the selected elements; with nothing
                // selected, every element is taken.
                if (GetCount(((Autodesk.Revit.UI.Selection.Selection)GetSelection(uiDocument)).GetElementIds()) > 0)
                {
                    selectionOnly = true;
                    selectedElementIds.AddRange(((Autodesk.Revit.UI.Selection.Selection)GetSelection(uiDocument)).GetElementIds());
                }

                // Both stacks are cleared and reseeded, so a repeated Start does not inherit
                // frames from an earlier walk. The identity transform and the host document are
                // the base frames, and balanced begin and end callbacks leave them in place.
                ClearTransforms(transformStack);
                transformStack.Push((Transform)GetIdentityTransform());
                ClearDocuments(documentStack);
                documentStack.Push((Document)document);
                BeginDocument(pathScanner, document);
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Clears only the selection flag; the tree, bounds and materials stay available to
        /// GetTreeAndBounds and GetMaterials.
        /// </summary>
        public void Finish()
        {
            try
            {
                selectionOnly = false;
            }
            catch
            {
            }
        }

        public RenderNodeAction OnViewBegin(ViewNode a)
        {
            // Settings outside 0 to 15 fall back to 8. A setting of -1 or 16 gives 8, while a
            // setting of 5 is passed through unchanged.
            int levelOfDetail = GetLevelOfDetail(GetCommonSettings());
            if (levelOfDetail <= -1 || levelOfDetail >= 16)
            {
                SetLevelOfDetail(a, 8);
            }
            else
            {
                SetLevelOfDetail(a, levelOfDetail);
            }

            return RenderNodeAction.Proceed;
        }

        public RenderNodeAction OnElementBegin(ElementId a)
        {
            Element o;
            RvtProperty s;

            try
            {
                // With a selection, the flag follows membership; without one it keeps the true
                // value that the previous OnElementEnd left.
                if (selectionOnly)
                {
                    isElementActive = selectedElementIds.Contains(a);
                }

                if (isElementActive)
                {
                    currentElementId = a;
                    o = (Element)GetElement2(documentStack.Peek(), currentElementId);
                    // Each active element gets a fresh part named after the element, so faces of
                    // different elements never share a part.
                    currentPart = new VMPart((string)GetElementName(o));

                    // When the category name matches a localized string from the string table (a
                    // case-sensitive comparison), the element's geometry is also read directly
                    // through ProcessElementGeometry. The null check keeps category-less elements
                    // out of this branch.
                    if (GetCategory(o) != null && AreStringsEqual(GetCategoryName(GetCategory(o)), GetLocalizedString(1850)))
                    {
                        ProcessElementGeometry(documentStack.Peek(), (UIDocument)uiDocument, (ElementId)currentElementId);
                    }

                    // Element properties are attached to the part only when the settings ask for
                    // properties in the output.
                    if (ShouldExportProperties(GetCommonSettings()))
                    {
                        s = new RvtProperty();
                        ((VMPart)currentPart).PropertyList = s.GetProperties(o, null);
                    }
                }
            }
            catch
            {
            }

            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Collapses all faces of a part into one face. Its vertex, normal, index and UV lists join
        /// the originals, and each face's indices are shifted by the number of vertices that came
        /// before it. Example: for faces of 4 and 3 vertices, index 0 of the second face becomes 4.
        /// The face list must not be empty, because the merged colour and texture are read from
        /// face 0.
        /// </summary>
        private void MergeFaces(ref VMPart a)
        {
            // o is the running vertex offset added to each face's indices; s counts the faces
            // recorded for per-triangle material lookup.
            int o = 0;
            int s = 0;
            VMFace v = new VMFace();
            int z;
            int al;
            int am;
            int an;

            foreach (VMFace y in a.faceList)
            {
                // When the part's faces do not share one material, each face's material is listed
                // and each of its triangles records the face's position. A second face with 6
                // indices adds two entries of 1.
                if (!HasSameMaterial(a))
                {
                    a.faceMaterialList.Add(y.faceMaterial);
                    for (z = 0; z < GetIndexCount(y.indices); z += 3)
                    {
                        a.materialIndicesForPDF.Add(s);
                    }
                    s++;
                }

                // Assigned on every pass, so the merged face ends with the material index of the
                // last face.
                v.materialIndex = y.materialIndex;
                v.vertices.AddRange(y.vertices);
                v.normals.AddRange(y.normals);

                for (al = 0; al < GetIndexCount(y.indices); al++)
                {
                    v.indices.Add(y.indices[al] + o);
                }

                // For textured parts, a face without UVs gets one (0,0) per vertex in place of
                // real coordinates.
                if (HasTexture(a))
                {
                    if (GetUvCount(y.uvList) > 0)
                    {
                        for (am = 0; am < GetUvCount(y.uvList); am++)
                        {
                            v.uvList.Add(new VMUVPoint(GetUVPointU(y.uvList[am]), GetUVPointV(y.uvList[am])));
                        }
                    }
                    else
                    {
                        for (an = 0; an < GetVertexCount(y.vertices); an++)
                        {
                            v.uvList.Add(new VMUVPoint(0f, 0f));
                        }
                    }
                }

                // The offset grows by this face's vertex count before the next face is appended.
                o += GetVertexCount(y.vertices);
            }

            // Colour, texture path and image type come from the first face only; its image bytes
            // are copied only when they are present.
            SetDiffuseColor(v.faceMaterial, GetDiffuseColor(a.faceList[0].faceMaterial));
            SetTexturePath(v.faceMaterial, GetTexturePath(a.faceList[0].faceMaterial));
            if (GetTextureImageData(a.faceList[0].faceMaterial) != null)
            {
                SetTextureImageData(v.faceMaterial, GetTextureImageData(a.faceList[0].faceMaterial));
            }
            SetTextureImageType(v.faceMaterial, GetTextureImageType(a.faceList[0].faceMaterial));
            // The part ends with exactly one face and is flagged as merged.
            ClearFaces(a.faceList);
            a.faceList.Add(v);
            SetIsMerged(a, true);
        }

        /// <summary>
        /// Files the active part under its category name, or under a localized default name when
        /// the element has no category or an empty category name. Parts without faces are not
        /// filed. Two elements of the same category append to the same list.
        /// </summary>
        public void OnElementEnd(ElementId a)
        {
            Element o;
            string s;
            List<VMPart> v, x;

            if (isElementActive && GetFaceCount(((VMPart)currentPart).faceList) > 0)
            {
                o = (Element)GetElement2(documentStack.Peek(), a);
                s = (string)GetLocalizedString(1878);

                if (GetCategory(o) != null && !IsNullOrEmptyString(GetCategoryName(GetCategory(o))))
                {
                    s = (string)GetCategoryName(GetCategory(o));
                }

                if (((RevTree)revTree).rTree.ContainsKey(s))
                {
                    ((RevTree)revTree).rTree.TryGetValue(s, out v);
                    v.Add((VMPart)currentPart);
                }
                else
                {
                    x = new List<VMPart>();
                    x.Add((VMPart)currentPart);
                    ((RevTree)revTree).rTree.Add(s, x);
                }
            }

            // Resetting here makes the next element active by default; with a selection,
            // OnElementBegin then overrides it.
            isElementActive = true;
        }

        /// <summary>
        /// Pushes a composed transform only when the instance transform is not the identity.
        /// OnInstanceEnd repeats the same test before popping, which keeps the stack depth matched
        /// as long as the transform and the activity flag are the same at begin and end.
        /// </summary>
        public RenderNodeAction OnInstanceBegin(InstanceNode a)
        {
            try
            {
                if (isElementActive)
                {
                    if (!IsIdentityTransform(GetGroupTransform(a)))
                    {
                        // The parent is on the left of Multiply, so a point is first mapped by the
                        // instance transform and then by the parent's transform, and nested
                        // instances accumulate.
                        transformStack.Push((Transform)MultiplyTransforms(transformStack.Peek(), GetGroupTransform(a)));
                    }
                }
            }
            catch
            {
            }

            return RenderNodeAction.Proceed;
        }

        public void OnInstanceEnd(InstanceNode a)
        {
            try
            {
                if (isElementActive)
                {
                    if (!IsIdentityTransform(GetGroupTransform(a)))
                    {
                        transformStack.Pop();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the current material for the meshes that follow.
        /// </summary>
        public void OnMaterial(MaterialNode a)
        {
            try
            {
                if (isElementActive)
                {
                    currentMaterial = CreateFaceMaterial(new Tuple<Document, ElementId>(documentStack.Peek(), (ElementId)GetMaterialId(a)));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The face material of a material id in a document. Render materials are cached per
        /// document and material id, because the same id can mean different materials in a host and
        /// in a link. Texture bytes are read from disk only the first time a material is seen.
        /// </summary>
        private VMMaterial CreateFaceMaterial(Tuple<Document, ElementId> item)
        {
            Document materialDocument;
            ElementId materialId;
            RenderMaterial renderMaterial = null;
            bool isCached;
            double alpha;
            Image image;
            VMMaterial material;

            isCached = materialCache.ContainsKey(item);

            if (isCached)
            {
                materialCache.TryGetValue(item, out renderMaterial);
            }
            else
            {
                materialDocument = item.Item1;
                materialId = item.Item2;
                // On a first encounter the RenderMaterial is built from the top document and the
                // material id, and when textures are exported its texture file is loaded.
                renderMaterial = CreateRenderMaterial(materialDocument, materialId);

                if (ShouldExportTextures(GetCommonSettings()) && !IsNullOrEmptyString(GetMaterialTexturePath(renderMaterial)))
                {
                    // A texture file that is no readable image leaves the material without image
                    // bytes; the material is still made and cached.
                    try
                    {
                        using (image = (Image)LoadImageFromFile(GetMaterialTexturePath(renderMaterial)))
                        {
                            SetImageBytes(renderMaterial, ImageToBytes(image));
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // The texture's extension is lowercased, so .PNG and .png compare alike. It is
                    // compared with a localized string, and one of two localized strings is stored
                    // in ImagePath, which GetImageType later reads back as the image type.
                    if (AreStringsEqual(ToLowerCase(GetFileExtension(GetMaterialTexturePath(renderMaterial))), GetLocalizedString(1894)))
                    {
                        SetTextureName(renderMaterial, GetLocalizedString(1906));
                    }
                    else
                    {
                        SetTextureName(renderMaterial, GetLocalizedString(1916));
                    }
                }

                // Caching after the texture step means later hits reuse the bytes already read and
                // never touch the disk again.
                materialCache.Add(item, renderMaterial);
            }

            // The exported name is the RenderMaterial's Title with one localized substring
            // replaced by another.
            materialName = ReplaceText(GetTextureName(renderMaterial), GetLocalizedString(1928), GetLocalizedString(1934));
            material = new VMMaterial();
            SetMaterialName(material, materialName);

            // On a cache hit the texture path is copied even when texture export is off; on a
            // first build it is set only by the texture branch below.
            if (isCached)
            {
                SetTexturePath(material, GetMaterialTexturePath(renderMaterial));
            }

            // The value from GetTransparency is read as 0 to 255 transparency. A value of 0 keeps
            // alpha 1. A value of 51 gives 1 - 0.2 = 0.8, and because any non-zero value is then
            // quartered, the final alpha is 0.2.
            alpha = 1d - GetTransparency(renderMaterial) / 255d;
            if (GetTransparency(renderMaterial) > 0d)
            {
                alpha /= 4d;
            }

            // Display colour bytes are scaled to 0 to 1 floats; a red of 255 becomes 1.0 and a red
            // of 128 about 0.502.
            SetDiffuseColor(material, new VMColor(GetRed(GetColor(renderMaterial)) / 255f, GetGreen(GetColor(renderMaterial)) / 255f, GetBlue(GetColor(renderMaterial)) / 255f, (float)alpha));

            if (ShouldExportTextures(GetCommonSettings()) && !IsNullOrEmptyString(GetMaterialTexturePath(renderMaterial)))
            {
                SetTexturePath(material, GetMaterialTexturePath(renderMaterial));
                SetTextureImageData(material, GetImageData(renderMaterial));
                SetTextureImageType(material, GetImageType(renderMaterial));
            }
            return material;
        }

        /// <summary>
        /// Turns one mesh into a VMFace of the current part. Points are moved into world space by
        /// the top transform and rounded; then UVs or normals are added according to the settings
        /// and the mesh's normal distribution. Facet corners become the index list, and the face is
        /// tagged with the current material before the part and bounds are updated. A mesh with no
        /// facets, or whose vertex list ends up empty, adds nothing.
        /// </summary>
        public void OnPolymesh(PolymeshTopology a)
        {
            XYZ z = null;

            try
            {
                if (isElementActive)
                {
                    GetElement2(documentStack.Peek(), currentElementId);

                    if (GetNumberOfFacets(a) > 0)
                    {
                        bool o = false;
                        if (ShouldExportTextures(GetCommonSettings()) && !IsNullOrEmptyString(GetTexturePath(currentMaterial)))
                        {
                            o = true;
                        }

                        VMFace s = new VMFace();
                        // Accuracy is the number of decimal places kept; with 3, an X of 1.23456
                        // is stored as 1.235.
                        int v = GetAccuracy(GetCommonSettings());

                        using (IEnumerator<XYZ> x = a.GetPoints().GetEnumerator())
                        {
                            while (AdvanceEnumerator(x))
                            {
                                XYZ y = x.Current;
                                // Identity frames skip OfPoint and keep Revit's point as is.
                                if (IsIdentityTransform(transformStack.Peek()))
                                {
                                    z = y;
                                }
                                else
                                {
                                    z = (XYZ)TransformPoint(transformStack.Peek(), y);
                                }

                                if ((object)z == null)
                                {
                                    continue;
                                }

                                s.vertices.Add(new Point3D((float)RoundValue(GetX(z), v),
                                    (float)RoundValue(GetY(z), v),
                                    (float)RoundValue(GetZ(z), v)));
                            }
                        }

                        // UVs take precedence: a face whose material carries a texture path gets
                        // UVs and no normals, even when normal export is on.
                        if (o)
                        {
                            double uvScale = 1.0;
                            using (IEnumerator<UV> enumerator = a.GetUVs().GetEnumerator())
                            {
                                while (AdvanceEnumerator(enumerator))
                                {
                                    UV current = enumerator.Current;
                                    s.uvList.Add(new VMUVPoint((float)RoundValue(GetUvU(current) * uvScale, v), (float)RoundValue(GetUvV(current) * uvScale, v)));
                                }
                            }
                        }
                        else if (ShouldExportNormals(GetCommonSettings()))
                        {
                            // Each normal distribution has its own filler, so the normal list
                            // holds one normal per point, three per facet, or one per point copied
                            // from the single face normal.
                            if (GetDistributionOfNormals(a) == DistributionOfNormals.AtEachPoint)
                            {
                                AddPerVertexNormals(a, ref s, v);
                            }
                            else if (GetDistributionOfNormals(a) == DistributionOfNormals.OnEachFacet)
                            {
                                AddPerFaceNormals(a, ref s, v);
                            }
                            else if (GetDistributionOfNormals(a) == DistributionOfNormals.OnePerFace)
                            {
                                AddPerIndexNormals(a, ref s, v);
                            }
                        }

                        using (IEnumerator<PolymeshFacet> enumerator = a.GetFacets().GetEnumerator())
                        {
                            while (AdvanceEnumerator(enumerator))
                            {
                                PolymeshFacet current = enumerator.Current;
                                s.indices.Add(GetFacetV1(current));
                                s.indices.Add(GetFacetV2(current));
                                s.indices.Add(GetFacetV3(current));
                            }
                        }

                        if (GetVertexCount(s.vertices) > 0)
                        {
                            // A material is appended on first use, and the face records its
                            // position in the list as materialIndex.
                            if (!materials.Contains((VMMaterial)currentMaterial))
                            {
                                materials.Add((VMMaterial)currentMaterial);
                            }

                            s.materialIndex = materials.IndexOf((VMMaterial)currentMaterial);
                            s.faceMaterial = (VMMaterial)currentMaterial;
                            // Normals share the vertex index list, which matches per-point normals
                            // where there is one normal per point; per-facet normals come three to
                            // a facet in facet order, so their indices count up.
                            s.normalIndices = GetDistributionOfNormals(a) == DistributionOfNormals.OnEachFacet ? new List<int>(System.Linq.Enumerable.Range(0, s.indices.Count)) : s.indices;
                            AddFaceToPart(currentPart, s, false);
                            // Bounds grow after each face, so GetTreeAndBounds covers every face
                            // added to a part.
                            UpdateBounds(boundingBox, currentPart);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies Revit's normals in point order, rounded to the given decimal places, so normal i
        /// belongs to vertex i and can share the vertex index list.
        /// </summary>
        public void AddPerVertexNormals(PolymeshTopology a, ref VMFace o, int s)
        {
            using (IEnumerator<XYZ> enumerator = a.GetNormals().GetEnumerator())
            {
                while (AdvanceEnumerator(enumerator))
                {
                    XYZ current = enumerator.Current;

                    o.normals.Add(new Point3D(RoundValue(GetX(current), s), RoundValue(GetY(current), s), RoundValue(GetZ(current), s)));
                }
            }
        }

        /// <summary>
        /// Writes each facet normal three times, once per corner, to match the running index list
        /// that OnPolymesh builds for this case; a mesh of 2 facets yields 6 normals.
        /// </summary>
        public void AddPerFaceNormals(PolymeshTopology a, ref VMFace o, int s)
        {
            using (IEnumerator<XYZ> enumerator = a.GetNormals().GetEnumerator())
            {
                while (AdvanceEnumerator(enumerator))
                {
                    XYZ current = enumerator.Current;
                    o.normals.Add(new Point3D(RoundValue(GetX(current), s), RoundValue(GetY(current), s), RoundValue(GetZ(current), s)));
                    o.normals.Add(new Point3D(RoundValue(GetX(current), s), RoundValue(GetY(current), s), RoundValue(GetZ(current), s)));
                    o.normals.Add(new Point3D(RoundValue(GetX(current), s), RoundValue(GetY(current), s), RoundValue(GetZ(current), s)));
                }
            }
        }

        /// <summary>
        /// Gives every point the normal at index 0, the one normal of a one-per-face mesh, so the
        /// normals index like the vertices; 10 points give 10 identical normals.
        /// </summary>
        public void AddPerIndexNormals(PolymeshTopology a, ref VMFace o, int s)
        {
            var pointCount = GetNumberOfPoints(a);
            for (int i = 0; i < pointCount; i++)
            {
                XYZ normal = (XYZ)GetNormalAt(a, 0);

                o.normals.Add(new Point3D(RoundValue(GetX(normal), s), RoundValue(GetY(normal), s), RoundValue(GetZ(normal), s)));
            }
        }

        /// <summary>
        /// Proceed lets Revit continue into the face's meshes; no per-face state is kept, and the
        /// view-end and light callbacks below need no handling.
        /// </summary>
        public RenderNodeAction OnFaceBegin(FaceNode a)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnFaceEnd(FaceNode a)
        {
        }

        public void OnViewEnd(ElementId a)
        {
        }

        public void OnLight(LightNode a)
        {
        }

        /// <summary>
        /// Enters a linked model: its document becomes the target for id lookups, and its transform
        /// is composed onto the current one even when it is the identity. OnLinkEnd pops both
        /// stacks, so they stay at the same depth.
        /// </summary>
        public RenderNodeAction OnLinkBegin(LinkNode a)
        {
            try
            {
                if (isElementActive)
                {
                    documentStack.Push((Document)GetLinkedDocument(a));
                    transformStack.Push((Transform)MultiplyTransforms(transformStack.Peek(), GetGroupTransform(a)));
                }
            }
            catch
            {
            }

            return RenderNodeAction.Proceed;
        }

        public void OnLinkEnd(LinkNode a)
        {
            try
            {
                if (isElementActive)
                {
                    documentStack.Pop();
                    transformStack.Pop();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// When an RPC node sits inside an active element with a non-null current id, that
        /// element's geometry is read directly with the top document.
        /// </summary>
        public void OnRPC(RPCNode a)
        {
            try
            {
                if (isElementActive)
                {
                    if (AreElementIdsDifferent(currentElementId, null))
                    {
                        ProcessElementGeometry(documentStack.Peek(), (UIDocument)uiDocument, (ElementId)currentElementId);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-encodes the image in its own raw format, so an image loaded from a PNG file yields
        /// PNG bytes; the stream is disposed when the bytes have been copied out.
        /// </summary>
        public byte[] ImageToBytes(Image a)
        {
            using (MemoryStream o = new MemoryStream())
            {
                SaveImage(a, o, GetImageFormat(a));
                return (byte[])ToByteArray(o);
            }
        }

        /// <summary>
        /// Reads the element's geometry with the shared options and passes a non-null result to
        /// CollectGeometry. A missing element makes the call throw, and the exception is swallowed.
        /// </summary>
        public void ProcessElementGeometry(Document a, UIDocument o, ElementId s)
        {
            try
            {
                GeometryElement v = (GeometryElement)GetGeometry(GetElement2(a, s), geometryOptions);
                if (AreGeometryObjectsDifferent(v, null))
                {
                    CollectGeometry(v);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mid grey at full opacity.
        /// </summary>
        public void SetDefaultGrayColor(ref VMFace a)
        {
            SetDiffuseColor(a.faceMaterial, new VMColor(0.5f, 0.5f, 0.5f, 1f));
        }

        /// <summary>
        /// The accessors below take and return object and cast to the Revit, drawing or model type
        /// they wrap, so an argument of the wrong type throws InvalidCastException at the call.
        /// </summary>
        internal static object GetApplicationFromCommand(object a)
        {
            return ((ExternalCommandData)a).Application;
        }

        internal static object GetActiveUIDocument(object a)
        {
            return ((UIApplication)a).ActiveUIDocument;
        }

        internal static object GetDocument2(object a)
        {
            return ((UIDocument)a).Document;
        }

        internal static object GetRevitApplication(object a)
        {
            return ((UIApplication)a).Application;
        }

        internal static object GetCreationApplication(object a)
        {
            return ((Autodesk.Revit.ApplicationServices.Application)a).Create;
        }

        internal static object CreateGeometryOptions(object a)
        {
            return ((Autodesk.Revit.Creation.Application)a).NewGeometryOptions();
        }

        internal static bool CalculateVolumeArea(object a, bool value)
        {
            return openVolumeProperty.CalculateVolumeArea2((Document)a, value);
        }

        internal static object GetFolderPath(Environment.SpecialFolder a)
        {
            return Environment.GetFolderPath(a);
        }

        internal static object GetParentDirectory(object a)
        {
            return ((DirectoryInfo)a).Parent;
        }

        internal static object GetFullName(object a)
        {
            return ((FileSystemInfo)a).FullName;
        }

        internal static object GetSelection(object a)
        {
            return ((UIDocument)a).Selection;
        }

        internal static int GetCount(object a)
        {
            return ((ICollection<ElementId>)a).Count;
        }

        internal static void ClearTransforms(object a)
        {
            ((Stack<Transform>)a).Clear();
        }

        internal static object GetIdentityTransform()
        {
            return Transform.Identity;
        }

        internal static void ClearDocuments(object a)
        {
            ((Stack<Document>)a).Clear();
        }

        internal static void BeginDocument(object a, object o)
        {
            ((InstalledPathScanner)a).ScanDocument((Document)o);
        }

        internal static object GetCommonSettings()
        {
            return CommonSettings.getSettings;
        }

        internal static int GetLevelOfDetail(object a)
        {
            return ((CommonSettings)a).lod;
        }

        internal static void SetLevelOfDetail(object a, int o)
        {
            ((ViewNode)a).LevelOfDetail = o;
        }

        internal static object GetElement2(object a, object o)
        {
            return ((Document)a).GetElement((ElementId)o);
        }

        internal static object GetElementName(object a)
        {
            return ((Element)a).Name;
        }

        internal static object GetCategory(object a)
        {
            return ((Element)a).Category;
        }

        internal static object GetCategoryName(object a)
        {
            return ((Category)a).Name;
        }

        /// <summary>
        /// Looks up an entry of the resource string table by number; callers compare against these
        /// strings or store them.
        /// </summary>
        internal static object GetLocalizedString(int a)
        {
            return Resources.StringTable.Lflo7wUq6q(a);
        }

        /// <summary>
        /// Uses string ==, which is ordinal and case-sensitive and treats two nulls as equal.
        /// </summary>
        internal static bool AreStringsEqual(object a, object o)
        {
            return (string)a == (string)o;
        }

        internal static bool ShouldExportProperties(object a)
        {
            return ((CommonSettings)a).PropertyToPDF;
        }

        internal static bool HasSameMaterial(object a)
        {
            return ((VMPart)a).IsSameMaterial;
        }

        internal static int GetIndexCount(object a)
        {
            return ((List<int>)a).Count;
        }

        internal static bool HasTexture(object a)
        {
            return ((VMPart)a).HaveTexture;
        }

        internal static int GetUvCount(object a)
        {
            return ((List<VMUVPoint>)a).Count;
        }

        internal static float GetUVPointU(object a)
        {
            return ((VMUVPoint)a).U;
        }

        internal static float GetUVPointV(object a)
        {
            return ((VMUVPoint)a).V;
        }

        internal static int GetVertexCount(object a)
        {
            return ((List<Point3D>)a).Count;
        }

        internal static object GetDiffuseColor(object a)
        {
            return ((VMMaterial)a).DiffuseColor;
        }

        internal static void SetDiffuseColor(object a, object o)
        {
            ((VMMaterial)a).DiffuseColor = (VMColor)o;
        }

        internal static object GetTexturePath(object a)
        {
            return ((VMMaterial)a).TexturePath;
        }

        internal static void SetTexturePath(object a, object o)
        {
            ((VMMaterial)a).TexturePath = (string)o;
        }

        internal static object GetTextureImageData(object a)
        {
            return ((VMMaterial)a).TextureImageArr;
        }

        internal static void SetTextureImageData(object a, object o)
        {
            ((VMMaterial)a).TextureImageArr = (byte[])o;
        }

        internal static object GetTextureImageType(object a)
        {
            return ((VMMaterial)a).TextureImageType;
        }

        internal static void SetTextureImageType(object a, object o)
        {
            ((VMMaterial)a).TextureImageType = (string)o;
        }

        internal static void ClearFaces(object a)
        {
            ((List<VMFace>)a).Clear();
        }

        internal static void SetIsMerged(object a, bool o)
        {
            ((VMPart)a).IsMerged = o;
        }

        internal static int GetFaceCount(object a)
        {
            return ((List<VMFace>)a).Count;
        }

        internal static bool IsNullOrEmptyString(object a)
        {
            return string.IsNullOrEmpty((string)a);
        }

        internal static object GetGroupTransform(object a)
        {
            return ((GroupNode)a).GetTransform();
        }

        internal static bool IsIdentityTransform(object a)
        {
            return ((Transform)a).IsIdentity;
        }

        internal static object MultiplyTransforms(object a, object o)
        {
            return ((Transform)a).Multiply((Transform)o);
        }

        internal static object GetMaterialId(object a)
        {
            return ((MaterialNode)a).MaterialId;
        }

        internal static bool ShouldExportTextures(object a)
        {
            return ((CommonSettings)a).Texture;
        }

        /// <summary>
        /// The texture path is read from the RenderMaterial's Category field.
        /// </summary>
        internal static object GetMaterialTexturePath(object a)
        {
            return ((RenderMaterial)a).Category;
        }

        internal static object LoadImageFromFile(object a)
        {
            return Image.FromFile((string)a);
        }

        internal static void SetImageBytes(object a, object o)
        {
            ((RenderMaterial)a).ImageData = (byte[])o;
        }

        internal static object GetFileExtension(object a)
        {
            return System.IO.Path.GetExtension((string)a);
        }

        internal static object ToLowerCase(object a)
        {
            return ((string)a).ToLower();
        }

        /// <summary>
        /// Writes ImagePath, the same field GetImageType reads back as the texture image type.
        /// </summary>
        internal static void SetTextureName(object a, object o)
        {
            ((RenderMaterial)a).ImagePath = (string)o;
        }

        /// <summary>
        /// Reads Title, the source of the exported material name.
        /// </summary>
        internal static object GetTextureName(object a)
        {
            return ((RenderMaterial)a).Title;
        }

        internal static object ReplaceText(object a, object o, object s)
        {
            return ((string)a).Replace((string)o, (string)s);
        }

        internal static void SetMaterialName(object a, object o)
        {
            ((VMMaterial)a).Name = (string)o;
        }

        /// <summary>
        /// Reads Glossiness; CreateFaceMaterial treats it as a 0 to 255 transparency.
        /// </summary>
        internal static double GetTransparency(object a)
        {
            return ((RenderMaterial)a).Glossiness;
        }

        internal static object GetColor(object a)
        {
            return ((RenderMaterial)a).DisplayColor;
        }

        internal static byte GetRed(object a)
        {
            return ((Autodesk.Revit.DB.Color)a).Red;
        }

        internal static byte GetGreen(object a)
        {
            return ((Autodesk.Revit.DB.Color)a).Green;
        }

        internal static byte GetBlue(object a)
        {
            return ((Autodesk.Revit.DB.Color)a).Blue;
        }

        internal static object GetImageData(object a)
        {
            return ((RenderMaterial)a).ImageData;
        }

        internal static object GetImageType(object a)
        {
            return ((RenderMaterial)a).ImagePath;
        }

        internal static bool IsValidElement(object a)
        {
            return ((Element)a).IsValidObject;
        }

        /// <summary>
        /// Writes Title, the field that GetTextureName reads.
        /// </summary>
        internal static void SetFileName(object a, object o)
        {
            ((RenderMaterial)a).Title = (string)o;
        }

        internal static object GetMaterialColor(object a)
        {
            return ((Autodesk.Revit.DB.Material)a).Color;
        }

        internal static bool IsValidColor(object a)
        {
            return ((Autodesk.Revit.DB.Color)a).IsValid;
        }

        internal static void SetColor(object a, object o)
        {
            ((RenderMaterial)a).DisplayColor = (Autodesk.Revit.DB.Color)o;
        }

        internal static int GetShininess(object a)
        {
            return ((Autodesk.Revit.DB.Material)a).Shininess;
        }

        /// <summary>
        /// Writes the Reflectance field.
        /// </summary>
        internal static void SetTransparency(object a, double o)
        {
            ((RenderMaterial)a).Reflectance = o;
        }

        internal static int GetMaterialTransparency(object a)
        {
            return ((Autodesk.Revit.DB.Material)a).Transparency;
        }

        internal static void SetGlossiness(object a, double o)
        {
            ((RenderMaterial)a).Glossiness = o;
        }

        internal static object GetAppearanceAssetId(object a)
        {
            return ((Autodesk.Revit.DB.Material)a).AppearanceAssetId;
        }

        internal static object GetInvalidElementId()
        {
            return ElementId.InvalidElementId;
        }

        internal static bool AreElementIdsDifferent(object a, object o)
        {
            // Uses ElementId's != operator; OnRPC uses it to compare the current id with null.
            return (ElementId)a != (ElementId)o;
        }

        internal static object GetRenderingAsset2(object a)
        {
            return ((AppearanceAssetElement)a).GetRenderingAsset();
        }

        internal static void AddAppearanceAsset(object a, object o, object s)
        {
            ((InstalledPathScanner)a).gLh4gjUuue((RenderMaterial)o, (Autodesk.Revit.DB.Visual.Asset)s);
        }

        internal static int GetNumberOfFacets(object a)
        {
            return ((PolymeshTopology)a).NumberOfFacets;
        }

        internal static int GetAccuracy(object a)
        {
            return ((CommonSettings)a).Accuracy;
        }

        internal static object TransformPoint(object a, object o)
        {
            return ((Transform)a).OfPoint((XYZ)o);
        }

        internal static double GetX(object a)
        {
            return ((XYZ)a).X;
        }

        /// <summary>
        /// Math.Round with its default midpoint rule rounds halves to even: 2.5 at 0 places gives
        /// 2, while 3.5 gives 4.
        /// </summary>
        internal static double RoundValue(double a, int o)
        {
            return Math.Round(a, o);
        }

        internal static double GetY(object a)
        {
            return ((XYZ)a).Y;
        }

        internal static double GetZ(object a)
        {
            return ((XYZ)a).Z;
        }

        /// <summary>
        /// Calls MoveNext through the non-generic interface; the callers' using blocks dispose the
        /// enumerators.
        /// </summary>
        internal static bool AdvanceEnumerator(object a)
        {
            return ((System.Collections.IEnumerator)a).MoveNext();
        }

        internal static void DisposeEnumerator(object a)
        {
            ((IDisposable)a).Dispose();
        }

        internal static double GetUvU(object a)
        {
            return ((UV)a).U;
        }

        internal static double GetUvV(object a)
        {
            return ((UV)a).V;
        }

        internal static bool ShouldExportNormals(object a)
        {
            return ((CommonSettings)a).Normals;
        }

        internal static DistributionOfNormals GetDistributionOfNormals(object a)
        {
            return ((PolymeshTopology)a).DistributionOfNormals;
        }

        internal static int GetFacetV1(object a)
        {
            return ((PolymeshFacet)a).V1;
        }

        internal static int GetFacetV2(object a)
        {
            return ((PolymeshFacet)a).V2;
        }

        internal static int GetFacetV3(object a)
        {
            return ((PolymeshFacet)a).V3;
        }

        internal static void AddFaceToPart(object a, object o, bool s)
        {
            ((VMPart)a).AddFace((VMFace)o, s);
        }

        internal static void UpdateBounds(object a, object o)
        {
            ((BoundingBox)a).UpdateBoundingBox((VMPart)o);
        }

        internal static int GetNumberOfPoints(object a)
        {
            return ((PolymeshTopology)a).NumberOfPoints;
        }

        internal static object GetNormalAt(object a, int o)
        {
            // The argument is the position in the mesh's normal list.
            return ((PolymeshTopology)a).GetNormal(o);
        }

        internal static object GetLinkedDocument(object a)
        {
            return ((LinkNode)a).GetDocument();
        }

        internal static object GetImageFormat(object a)
        {
            return ((Image)a).RawFormat;
        }

        internal static void SaveImage(object a, object o, object s)
        {
            ((Image)a).Save((Stream)o, (ImageFormat)s);
        }

        internal static object ToByteArray(object a)
        {
            return ((MemoryStream)a).ToArray();
        }

        internal static object GetGeometry(object a, object o)
        {
            return ((Element)a).get_Geometry((Options)o);
        }

        internal static bool AreGeometryObjectsDifferent(object a, object o)
        {
            // Uses GeometryObject's != operator, so a null geometry result skips CollectGeometry.
            return (GeometryObject)a != (GeometryObject)o;
        }

        internal static object GetMeshMaterialId(object a)
        {
            return ((Mesh)a).MaterialElementId;
        }

        internal static object GetTriangle(object a, int o)
        {
            return ((Mesh)a).get_Triangle(o);
        }

        internal static uint GetTriangleIndex(object a, int o)
        {
            // The corner argument runs from 0 to 2, and the vertex index comes back as uint.
            return ((MeshTriangle)a).get_Index(o);
        }

        internal static int GetTriangleCount(object a)
        {
            return ((Mesh)a).NumTriangles;
        }

        internal static object GetSolidFaces(object a)
        {
            return ((Solid)a).Faces;
        }

        internal static object GetFaceEnumerator(object a)
        {
            return ((FaceArray)a).GetEnumerator();
        }

        internal static object GetCurrent(object a)
        {
            return ((System.Collections.IEnumerator)a).Current;
        }

        /// <summary>
        /// The double is the triangulation level of detail, which Revit takes in the range 0 to 1.
        /// </summary>
        internal static object TriangulateFace(object a, double o)
        {
            return ((Face)a).Triangulate(o);
        }

        internal static object GetSymbolGeometry(object a)
        {
            return ((GeometryInstance)a).SymbolGeometry;
        }
    }
}
