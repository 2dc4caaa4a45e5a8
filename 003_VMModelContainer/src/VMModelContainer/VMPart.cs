/*
 * Holds one part's faces, lines, materials and property map, and builds its face list through
 * AddFace. In plain mode AddFace appends each face, clearing IsSameMaterial once a face's material
 * differs from the first face's and setting HaveTexture for any textured face. In merge mode it
 * folds a face into the first face with an equal material by re-basing its indices.
 * SharePartVerticesMap swaps every face for the result of VMFace.ShareFaceVerticeMap. MergeFaces
 * builds a new part whose single face holds all faces' transformed vertices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace VMModelContainer
{
    public partial class VMPart : VMPartBase
    {
        public string partName;
        private Dictionary<string, string> _PropertyList = default(Dictionary<string, string>);

        public List<VMFace> faceList = default(List<VMFace>);

        public List<VMLine> lineList = default(List<VMLine>);

        public VMMaterial partMaterial = default(VMMaterial);

        public List<VMMaterialOffSet> vmMaterialOffSet = default(List<VMMaterialOffSet>);

        public IList<VMMaterial> faceMaterialList = default(IList<VMMaterial>);

        public IList<int> materialIndicesForPDF = default(IList<int>);

        /// <summary>
        /// Nothing in this class sets this flag to true, and AddFace only ever clears it.
        /// </summary>
        private bool _IsSameMaterial = default(bool);

        private bool _IsMerged;
        private bool _HaveTexture = default(bool);

        public Dictionary<string, string> PropertyList
        {
            
            get
            {
                return _PropertyList;
            }
            
            set
            {
                _PropertyList = value;
            }
        }

        public bool HaveTexture
        {
            get
            {
                return _HaveTexture;
            }

            set
            {
                _HaveTexture = value;
            }
        }

        public bool IsSameMaterial
        {
            get
            {
                return _IsSameMaterial;
            }

            set
            {
                _IsSameMaterial = value;
            }
        }

        public bool IsMerged
        {
            
            get
            {
                return _IsMerged;
            }
            
            set
            {
                _IsMerged = value;
            }
        }

        
        /// <summary>
        /// With mergeFaces false every face is kept separately. With it true, faces of equal
        /// material share one VMFace, so faceList ends up with at most one face per distinct
        /// material.
        /// </summary>
        public void AddFace(VMFace face, bool mergeFaces = false)
        {
            if (!mergeFaces)
            {
                // The material flag is updated only while the part still counts as
                // single-material and already has a face; any textured face sets HaveTexture.
                if (IsSameMaterial && faceList.Count > 0)
                {
                    if (!faceList[0].faceMaterial.Equals(face.faceMaterial))
                    {
                        IsSameMaterial = false;
                    }
                }
                if (face.faceMaterial.TexturePath != "")
                {
                    HaveTexture = true;
                }
                faceList.Add(face);
                return;
            }

            if (faceList.Count <= 0)
            {
                faceList.Add(face);
                return;
            }

            bool flag = false;
            for (int i = 0; i < faceList.Count; i++)
            {
                if (!faceList[i].faceMaterial.Equals(face.faceMaterial))
                {
                    continue;
                }

                // Vertex indices are shifted by the target's vertex count taken before appending.
                // For example, a target with 4 vertices turns incoming indices 0, 1, 2 into 4, 5,
                // 6.
                if (face.vertices != null)
                {
                    int vertexIndex = faceList[i].vertices.Count;
                    for (int index = 0; index < face.indices.Count; index++)
                    {
                        faceList[i].indices.Add(face.indices[index] + vertexIndex);
                    }
                    faceList[i].vertices.AddRange(face.vertices);
                }

                // Normals are merged only when the Normals setting is on, using the same offset
                // scheme against the target's normal count.
                if (ProductSettings.CommonSettings.getSettings.Normals && face.normals != null)
                {
                    int normalIndex = faceList[i].normals.Count;
                    for (int index = 0; index < face.normalIndices.Count; index++)
                    {
                        faceList[i].normalIndices.Add(face.normalIndices[index] + normalIndex);
                    }
                    faceList[i].normals.AddRange(face.normals);
                }

                // UVs are appended with no index re-basing, so they line up only by position in
                // the list.
                if (ProductSettings.CommonSettings.getSettings.Texture && face.uvList != null)
                {
                    faceList[i].uvList.AddRange(face.uvList);
                }

                flag = true;
                break;
            }

            if (face.faceMaterial.TexturePath != "")
            {
                HaveTexture = true;
            }

            // No face with an equal material was found, so this face starts a new material group.
            if (!flag)
            {
                faceList.Add(face);
            }

            // Merged faces each carry a different material, so a second face means the part is no
            // longer single-material.
            if (faceList.Count > 1)
            {
                IsSameMaterial = false;
            }
        }


        /// <summary>
        /// Each face is replaced in place through the ref parameter. The list keeps its count and
        /// order.
        /// </summary>
        public static void SharePartVerticesMap(ref VMPart ioPart)
        {
            for (int num = 0; num < ioPart.faceList.Count; num++)
            {
                VMFace face = VMFace.ShareFaceVerticeMap(ioPart.faceList[num]);
                ioPart.faceList[num] = face;
            }
        }

        /// <summary>
        /// Returns a new part with one face that concatenates every face's vertices and indices.
        /// The input part is not modified.
        /// </summary>
        public static VMPart MergeFaces(VMPart iPart)
        {
            int a = 0;
            VMPart vmPart = new VMPart(iPart.partName);
            VMFace face = new VMFace();

            foreach (VMFace current in iPart.faceList)
            {
                foreach (Point3D vertex in current.vertices)
                {
                    // Each face's Transformation is baked into its vertices, and the coordinates
                    // are rounded to float precision.
                    Matrix3D transformation = current.Transformation;
                    Point3D point = transformation.Transform(vertex);
                    point.X = (float)point.X;
                    point.Y = (float)point.Y;
                    point.Z = (float)point.Z;
                    face.vertices.Add(point);
                }
                for (int num4 = 0; num4 < current.indices.Count; num4++)
                {
                    face.indices.Add(current.indices[num4] + a);
                }
                // Running vertex offset: faces with 3 and then 5 vertices give offsets 0, 3 and
                // then 8.
                a += current.vertices.Count;
            }

            // The merged face takes its material and index from the first face only. An empty
            // faceList makes this indexing throw ArgumentOutOfRangeException.
            face.faceMaterial = iPart.faceList[0].faceMaterial;
            face.materialIndex = iPart.faceList[0].materialIndex;
            vmPart.faceList.Add(face);
            // The same dictionary instance is shared with the input part. No lines or material
            // fields are copied here.
            vmPart.PropertyList = iPart.PropertyList;
            return vmPart;
        }
    }
}
