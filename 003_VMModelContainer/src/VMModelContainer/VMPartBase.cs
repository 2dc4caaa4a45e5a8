using System.Windows.Media.Media3D;

namespace VMModelContainer
{
    /// <summary>
    /// What every part of a model has: its placement. The default is the identity.
    /// </summary>
    public class VMPartBase
    {
        public Matrix3D Transformation;
    }

    public class VMUVPoint
    {
        public float U;
        public float V;

        public VMUVPoint(float u, float v)
        {
            U = u;
            V = v;
        }
    }

    public class VMMaterialOffSet
    {
    }

    public class BaseCamera
    {
    }
}
