/*
 * Holds one mesh part as triangles: point positions, UVs, index lists, normals and a material.
 * ShareFaceVerticeMap turns a face whose points come as consecutive triples into an indexed face.
 * Each distinct point, as judged by FloatComparer, gets one slot in order of first appearance.
 * Triangle corners are rewritten to those slots, and triangles whose corners collapse together are
 * dropped. When the Normals setting is on, normals go through the same merging on their own. Their
 * triangles are dropped in step with the vertex triangles, so the two index lists stay aligned.
 */
namespace VMModelContainer
{
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;
    using ZenroVex;
    using ProductSettings;
    using System.Runtime.CompilerServices;
    

    public class VMFace : VMPartBase
    {
        /// <summary>
        /// Point positions. After ShareFaceVerticeMap, each distinct point appears once and is
        /// referred to by its position here.
        /// </summary>
        public List<Point3D> vertices;
        public List<VMUVPoint> uvList;
        /// <summary>
        /// Three entries per triangle, each a position in vertices.
        /// </summary>
        public List<int> indices;
        /// <summary>
        /// Three entries per triangle, each a position in normals. The n-th triple belongs to the
        /// n-th triple of indices. This list is filled only when normals are merged.
        /// </summary>
        public List<int> normalIndices;
        public List<Point3D> normals;
        public int materialIndex;
        public VMMaterial faceMaterial;

        /// <summary>
        /// Starts with empty lists, materialIndex 0 and a new material, so every list can be added
        /// to at once.
        /// </summary>
        public VMFace()
        {
            vertices = new List<Point3D>();
            uvList = new List<VMUVPoint>();
            indices = new List<int>();
            normalIndices = new List<int>();
            normals = new List<Point3D>();
            faceMaterial = new VMMaterial();
        }

        /// <summary>
        /// A copy with lists of its own; the material is shared.
        /// </summary>
        public VMFace(VMFace face)
        {
            vertices = new List<Point3D>(face.vertices);
            uvList = new List<VMUVPoint>(face.uvList);
            indices = new List<int>(face.indices);
            normalIndices = new List<int>(face.normalIndices);
            normals = new List<Point3D>(face.normals);
            materialIndex = face.materialIndex;
            faceMaterial = face.faceMaterial;
            Transformation = face.Transformation;
        }

        /// <summary>
        /// Reads the input's vertices and normals as plain triples and does not read its indices or
        /// normalIndices. Both counts must be multiples of three; otherwise reading idx + 1 or idx
        /// + 2 runs past the end of the list and throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static VMFace ShareFaceVerticeMap(VMFace iFace)
        {
            VMFace oFace = new VMFace();

            // One entry per input triangle, holding the flat positions of its three corners. These
            // are later rewritten in place to merged slots.
            List<tridata> unrefVerticesInFaces = new List<tridata>();
            List<float3> uniqueVertices = new List<float3>();
            Dictionary<float3, int> uniuc3DVertices = new Dictionary<float3, int>(new FloatComparer());
            // Maps a flat position to its merged slot, but only where the two numbers differ.
            // Positions not in this map keep their own number.
            Dictionary<int, int> redundantVertices = new Dictionary<int, int>();
            int lastVertex = 0;

            for (int idx = 0; idx < iFace.vertices.Count; idx += 3)
            {
                uniqueVertices.Add(new float3((float)iFace.vertices[idx + 0].X, (float)iFace.vertices[idx + 0].Y, (float)iFace.vertices[idx + 0].Z));
                uniqueVertices.Add(new float3((float)iFace.vertices[idx + 1].X, (float)iFace.vertices[idx + 1].Y, (float)iFace.vertices[idx + 1].Z));
                uniqueVertices.Add(new float3((float)iFace.vertices[idx + 2].X, (float)iFace.vertices[idx + 2].Y, (float)iFace.vertices[idx + 2].Z));

                tridata unref3DVertex = new tridata();
                unref3DVertex.VertexIndices[0] = idx;
                unref3DVertex.VertexIndices[1] = idx + 1;
                unref3DVertex.VertexIndices[2] = idx + 2;
                unrefVerticesInFaces.Add(unref3DVertex);
            }

            // Example: points A B C B C D give slots A0, B1 and C2. Positions 3 and 4 map to 1 and
            // 2, and position 5 maps to slot 3 for D, so the triangles become (0,1,2) and (1,2,3).
            for (int idx = 0; idx < uniqueVertices.Count; idx++)
            {
                if (uniuc3DVertices.ContainsKey(uniqueVertices[idx]) == false)
                {
                    uniuc3DVertices.Add(uniqueVertices[idx], lastVertex);
                    // A merged point keeps the UV of its first occurrence, so the output's UVs
                    // stay one per point.
                    if (idx < iFace.uvList.Count)
                    {
                        oFace.uvList.Add(iFace.uvList[idx]);
                    }
                    // Once a repeat has been seen, each later new point lands on a lower slot than
                    // its flat position, so it needs a map entry too.
                    if (idx != lastVertex)
                    {
                        redundantVertices.Add(idx, lastVertex);
                    }
                    lastVertex++;
                }
                else
                {
                    int sharedVertex;
                    uniuc3DVertices.TryGetValue(uniqueVertices[idx], out sharedVertex);
                    redundantVertices.Add(idx, sharedVertex);
                }
            }

            foreach (tridata chunk in unrefVerticesInFaces)
            {
                if (redundantVertices.ContainsKey(chunk.VertexIndices[0])) { chunk.VertexIndices[0] = redundantVertices[chunk.VertexIndices[0]]; }
                if (redundantVertices.ContainsKey(chunk.VertexIndices[1])) { chunk.VertexIndices[1] = redundantVertices[chunk.VertexIndices[1]]; }
                if (redundantVertices.ContainsKey(chunk.VertexIndices[2])) { chunk.VertexIndices[2] = redundantVertices[chunk.VertexIndices[2]]; }
            }

            // Slots were handed out in insertion order, so lining up points with indices relies on
            // the dictionary listing its keys in that same order.
            foreach (var item in uniuc3DVertices)
            {
                oFace.vertices.Add(new Point3D(item.Key.x, item.Key.y, item.Key.z));
            }

            foreach (tridata chunk in unrefVerticesInFaces)
            {
                // A triangle with two corners on the same slot, such as (0,0,1) from A A B, has no
                // area and is left out.
                if ((chunk.VertexIndices[0] != chunk.VertexIndices[1]) && (chunk.VertexIndices[1] != chunk.VertexIndices[2]) && (chunk.VertexIndices[2] != chunk.VertexIndices[0]))
                {
                    oFace.indices.Add(chunk.VertexIndices[0]);
                    oFace.indices.Add(chunk.VertexIndices[1]);
                    oFace.indices.Add(chunk.VertexIndices[2]);
                }
            }

            // With this setting off, the output's normals and normalIndices stay empty.
            if (CommonSettings.getSettings.Normals)
            {
                List<tridata> unrefNormalsInFaces = new List<tridata>();
                List<float3> uniqueNormals = new List<float3>();
                Dictionary<float3, int> uniuc3DNormals = new Dictionary<float3, int>(new FloatComparer());
                Dictionary<int, int> redundantNormals = new Dictionary<int, int>();
                int lastNormal = 0;

                // Normals are merged independently of the vertices, so a corner's normal slot need
                // not match its vertex slot.
                for (int idx = 0; idx < iFace.normals.Count; idx += 3)
                {
                    uniqueNormals.Add(new float3((float)iFace.normals[idx + 0].X, (float)iFace.normals[idx + 0].Y, (float)iFace.normals[idx + 0].Z));
                    uniqueNormals.Add(new float3((float)iFace.normals[idx + 1].X, (float)iFace.normals[idx + 1].Y, (float)iFace.normals[idx + 1].Z));
                    uniqueNormals.Add(new float3((float)iFace.normals[idx + 2].X, (float)iFace.normals[idx + 2].Y, (float)iFace.normals[idx + 2].Z));

                    tridata unrefNormal = new tridata();
                    unrefNormal.VertexIndices[0] = idx;
                    unrefNormal.VertexIndices[1] = idx + 1;
                    unrefNormal.VertexIndices[2] = idx + 2;
                    unrefNormalsInFaces.Add(unrefNormal);
                }

                for (int idx = 0; idx < uniqueNormals.Count; idx++)
                {
                    if (uniuc3DNormals.ContainsKey(uniqueNormals[idx]) == false)
                    {
                        uniuc3DNormals.Add(uniqueNormals[idx], lastNormal);
                        if (idx != lastNormal)
                        {
                            redundantNormals.Add(idx, lastNormal);
                        }
                        lastNormal++;
                    }
                    else
                    {
                        int sharedNormal;
                        uniuc3DNormals.TryGetValue(uniqueNormals[idx], out sharedNormal);
                        redundantNormals.Add(idx, sharedNormal);
                    }
                }

                foreach (tridata chunk in unrefNormalsInFaces)
                {
                    if (redundantNormals.ContainsKey(chunk.VertexIndices[0])) { chunk.VertexIndices[0] = redundantNormals[chunk.VertexIndices[0]]; }
                    if (redundantNormals.ContainsKey(chunk.VertexIndices[1])) { chunk.VertexIndices[1] = redundantNormals[chunk.VertexIndices[1]]; }
                    if (redundantNormals.ContainsKey(chunk.VertexIndices[2])) { chunk.VertexIndices[2] = redundantNormals[chunk.VertexIndices[2]]; }
                }

                foreach (var item in uniuc3DNormals)
                {
                    oFace.normals.Add(new Point3D(item.Key.x, item.Key.y, item.Key.z));
                }


                // A triangle left out of the index list for its collapsed corners is left out
                // here too, so each normal triangle stays with its vertex triangle.
                int triangle = 0;
                foreach (tridata chunk in unrefNormalsInFaces)
                {
                    // Normal triangle n is paired with vertex triangle n. This needs at least as
                    // many vertex triangles as normal triangles, or the lookup throws.
                    tridata corners = unrefVerticesInFaces[triangle++];
                    if ((corners.VertexIndices[0] == corners.VertexIndices[1]) || (corners.VertexIndices[1] == corners.VertexIndices[2]) || (corners.VertexIndices[2] == corners.VertexIndices[0]))
                    {
                        continue;
                    }
                    oFace.normalIndices.Add(chunk.VertexIndices[0]);
                    oFace.normalIndices.Add(chunk.VertexIndices[1]);
                    oFace.normalIndices.Add(chunk.VertexIndices[2]);
                }
            }

            // Material index, material and transformation are carried over from the input
            // unchanged.
            oFace.materialIndex = iFace.materialIndex;
            oFace.faceMaterial = iFace.faceMaterial;
            oFace.Transformation = iFace.Transformation;

            return oFace;
        }

    }
}
