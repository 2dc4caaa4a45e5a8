namespace VMModelContainer
{
    using System.Windows.Media.Media3D;
    using System.Collections.Generic;
using System;
    public class RevTree
    {       
        private string curMaterial;
        /// <summary>
        /// This maps a material key to the parts drawn with that material.
        /// </summary>
        public Dictionary<string, List<VMPart>> rTree;
        public RevTree()
        {
            rTree = new Dictionary<string, List<VMPart>>();
            curMaterial = "";

        }
    }

    /// <summary>
    /// This is an axis-aligned box grown from part vertices and from other boxes. Min and Max start
    /// at the origin, so the box always contains (0,0,0).
    /// </summary>
    public class BoundingBox
    {
        private Point3D maxPoint;
        private Point3D minPoint;

        public Point3D Max
        {
            get { return this.maxPoint; }
            set { this.maxPoint = value; }
        }

        public Point3D Min
        {
            get { return this.minPoint; }
            set { this.minPoint = value; }
        }

        ///<summary>
        ///Updates Minimum and Maximum Bounds of model using part data
        ///</summary>
        public void UpdateBoundingBox(VMPart part)
        {
            // Each axis is widened independently. A part with no faces or vertices leaves the box
            // unchanged.
            foreach (VMFace faces in part.faceList)
            {
                foreach (Point3D point in faces.vertices)
                {
                    this.maxPoint.X = point.X > Max.X ? point.X : Max.X;
                    this.maxPoint.Y = point.Y > Max.Y ? point.Y : Max.Y;
                    this.maxPoint.Z = point.Z > Max.Z ? point.Z : Max.Z;
                    this.minPoint.X = point.X < Min.X ? point.X : Min.X;
                    this.minPoint.Y = point.Y < Min.Y ? point.Y : Min.Y;
                    this.minPoint.Z = point.Z < Min.Z ? point.Z : Min.Z;
                }
            }
        }
       
        ///<summary>
        ///Calculates the diagonal length of bounding box
        ///</summary>

        public double DiagonalLength()
        {
            double dx = Max.X - Min.X;
            double dy = Max.Y - Min.Y;
            double dz = Max.Z - Min.Z;
            // The length goes through float before rounding to 5 decimals, so precision beyond
            // float is lost. For example, dx=3, dy=4, dz=12 gives 13.
            return Math.Round((float)Math.Sqrt(dx * dx + dy * dy + dz * dz), 5);
        }

        ///<summary>
        ///Calculates the Center of bounding box
        ///</summary>

        public Point3D Center()
        {
            // This gives the midpoint of Min and Max on each axis. For example, Min (0,0,0) and
            // Max (2,4,6) give (1,2,3), the same result as GetCenter.
            return new Point3D((Min.X + Max.X) * 0.5, (Min.Y + Max.Y) * 0.5, (Min.Z + Max.Z) * 0.5);
        }

        ///<summary>
        ///Changes the limits of current model using another boundingBox
        ///</summary>
        public void SetBoundingBox(BoundingBox box)
        {
            // The result is the union of both boxes. Max takes the larger value and Min the
            // smaller value on each axis.
            this.maxPoint = new Point3D((box.Max.X > Max.X) ? box.Max.X : Max.X, (box.Max.Y > Max.Y) ? box.Max.Y : Max.Y, (box.Max.Z > Max.Z) ? box.Max.Z : Max.Z);
            this.minPoint = new Point3D((box.Min.X < Min.X) ? box.Min.X : Min.X, (box.Min.Y < Min.Y) ? box.Min.Y : Min.Y, (box.Min.Z < Min.Z) ? box.Min.Z : Min.Z);
        }

        /// <summary>
        /// Calculates the center of the bounding box using the minimum and maximum coordinates 
        /// </summary>
        /// <returns>Returns the point3d of the center of the box</returns>
        public Point3D GetCenter()
        {
            Point3D p = new Point3D();
            p.X = (this.Min.X + this.Max.X) / 2;
            p.Y = (this.Min.Y + this.Max.Y) / 2;
            p.Z = (this.Min.Z + this.Max.Z) / 2;

            return p;
        }

        public BoundingBox()
        {
            this.maxPoint = new Point3D();
            this.minPoint = new Point3D();
        }
    }
}
