// Stand-in for WPF's System.Windows.Media.Media3D (PresentationCore), which Mono does not have:
// only the members this project calls.
namespace System.Windows.Media.Media3D
{
    public struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3D operator -(Point3D first, Point3D second)
        {
            return new Vector3D(first.X - second.X, first.Y - second.Y, first.Z - second.Z);
        }

        public static Point3D operator +(Point3D point, Vector3D vector)
        {
            return new Point3D(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        }
    }

    public struct Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3D operator *(Vector3D vector, double factor)
        {
            return new Vector3D(vector.X * factor, vector.Y * factor, vector.Z * factor);
        }
    }

    /// <summary>
    /// As in WPF, default(Matrix3D) is the identity: the diagonal is stored less one.
    /// </summary>
    public struct Matrix3D
    {
        private double m11Less1, m22Less1, m33Less1;

        public static Matrix3D Identity
        {
            get { return new Matrix3D(); }
        }

        public double M11 { get { return m11Less1 + 1; } set { m11Less1 = value - 1; } }
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M21 { get; set; }
        public double M22 { get { return m22Less1 + 1; } set { m22Less1 = value - 1; } }
        public double M23 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get { return m33Less1 + 1; } set { m33Less1 = value - 1; } }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double OffsetZ { get; set; }

        /// <summary>
        /// Row vector times matrix, as WPF does: x' = x M11 + y M21 + z M31 + OffsetX.
        /// </summary>
        public Point3D Transform(Point3D point)
        {
            return new Point3D(point.X * M11 + point.Y * M21 + point.Z * M31 + OffsetX,
                point.X * M12 + point.Y * M22 + point.Z * M32 + OffsetY,
                point.X * M13 + point.Y * M23 + point.Z * M33 + OffsetZ);
        }
    }
}
