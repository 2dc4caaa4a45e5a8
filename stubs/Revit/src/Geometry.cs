// Stand-in for the Revit API (RevitAPI.dll): points, transforms and the geometry objects that
// Element.get_Geometry gives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Holds points, UV pairs, transforms that map a point to Origin plus its coordinates times the
    /// three basis vectors, and the geometry objects built from each MeshData, whose ToMesh turns
    /// its facets into triangles of unsigned indices over the same point list.
    /// </summary>
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class UV
    {
        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }
    }

    /// <summary>
    /// A point maps to Origin + X BasisX + Y BasisY + Z BasisZ.
    /// </summary>
    public class Transform
    {
        public XYZ Origin { get; internal set; } = new XYZ(0, 0, 0);
        public XYZ BasisX { get; internal set; } = new XYZ(1, 0, 0);
        public XYZ BasisY { get; internal set; } = new XYZ(0, 1, 0);
        public XYZ BasisZ { get; internal set; } = new XYZ(0, 0, 1);

        public static Transform Identity
        {
            get { return new Transform(); }
        }

        public static Transform CreateTranslation(XYZ vector)
        {
            return new Transform { Origin = vector };
        }

        public bool IsIdentity
        {
            get
            {
                Transform identity = Identity;
                return Same(Origin, identity.Origin) && Same(BasisX, identity.BasisX) && Same(BasisY, identity.BasisY) && Same(BasisZ, identity.BasisZ);
            }
        }

        public XYZ OfPoint(XYZ point)
        {
            XYZ vector = OfVector(point);
            return new XYZ(vector.X + Origin.X, vector.Y + Origin.Y, vector.Z + Origin.Z);
        }

        public XYZ OfVector(XYZ vector)
        {
            return new XYZ(vector.X * BasisX.X + vector.Y * BasisY.X + vector.Z * BasisZ.X,
                vector.X * BasisX.Y + vector.Y * BasisY.Y + vector.Z * BasisZ.Y,
                vector.X * BasisX.Z + vector.Y * BasisY.Z + vector.Z * BasisZ.Z);
        }

        /// <summary>
        /// This transform applied after the other one.
        /// </summary>
        public Transform Multiply(Transform other)
        {
            return new Transform { Origin = OfPoint(other.Origin), BasisX = OfVector(other.BasisX), BasisY = OfVector(other.BasisY), BasisZ = OfVector(other.BasisZ) };
        }

        private static bool Same(XYZ first, XYZ second)
        {
            return Math.Abs(first.X - second.X) < 1e-9 && Math.Abs(first.Y - second.Y) < 1e-9 && Math.Abs(first.Z - second.Z) < 1e-9;
        }
    }

    public abstract class GeometryObject
    {
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator<GeometryObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GeometryInstance : GeometryObject
    {
        internal GeometryInstance(GeometryElement symbolGeometry)
        {
            SymbolGeometry = symbolGeometry;
        }

        public GeometryElement SymbolGeometry { get; }
    }

    public class MeshTriangle
    {
        private readonly uint[] indices;

        internal MeshTriangle(uint[] indices)
        {
            this.indices = indices;
        }

        public uint get_Index(int corner)
        {
            return indices[corner];
        }
    }

    public class Mesh : GeometryObject
    {
        private readonly List<MeshTriangle> triangles;

        internal Mesh(IList<XYZ> vertices, List<MeshTriangle> triangles, ElementId materialElementId)
        {
            Vertices = vertices;
            this.triangles = triangles;
            MaterialElementId = materialElementId;
        }

        public IList<XYZ> Vertices { get; }
        public ElementId MaterialElementId { get; }
        public int NumTriangles
        {
            get { return triangles.Count; }
        }

        public MeshTriangle get_Triangle(int index)
        {
            return triangles[index];
        }
    }

    public class Face
    {
        private readonly Mesh mesh;

        internal Face(Mesh mesh)
        {
            this.mesh = mesh;
        }

        /// <summary>
        /// This stub ignores the level of detail and returns the mesh the face was built with.
        /// Revit instead triangulates the face at the requested detail, from coarse at 0 to fine at
        /// 1.
        /// </summary>
        public Mesh Triangulate(double levelOfDetail)
        {
            return mesh;
        }
    }

    public class FaceArray : IEnumerable
    {
        private readonly List<Face> faces;

        internal FaceArray(List<Face> faces)
        {
            this.faces = faces;
        }

        public IEnumerator GetEnumerator()
        {
            return faces.GetEnumerator();
        }
    }

    public class Solid : GeometryObject
    {
        internal Solid(FaceArray faces)
        {
            Faces = faces;
        }

        public FaceArray Faces { get; }
    }

    /// <summary>
    /// One mesh of the model file: what OnPolymesh and get_Geometry both give.
    /// </summary>
    internal class MeshData
    {
        internal ElementId MaterialId = ElementId.InvalidElementId;
        internal DistributionOfNormals Distribution;
        internal readonly List<XYZ> Points = new List<XYZ>();
        internal readonly List<PolymeshFacet> Facets = new List<PolymeshFacet>();
        internal readonly List<XYZ> Normals = new List<XYZ>();
        internal readonly List<UV> UVs = new List<UV>();

        internal Mesh ToMesh()
        {
            return new Mesh(Points, Facets.Select(facet => new MeshTriangle(new[] { (uint)facet.V1, (uint)facet.V2, (uint)facet.V3 })).ToList(), MaterialId);
        }
    }
}
