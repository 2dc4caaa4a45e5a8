/*
 * Holds a line part's points, an integer index list, a material object and a material index as
 * public fields.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Runtime.CompilerServices;

namespace VMModelContainer
{
    public class VMLine : VMPartBase
    {
        public List<Point3D> vertices;
        public List<int> indices;
        public VMMaterial lineMaterial;
        public int materialIndex;
    }
}
