/*
 * Holds one triangle as three vertex indices, which start at zero, and can form the cross product
 * of two float3 vectors.
 */
namespace ZenroVex {
    public class tridata {

        public int[] VertexIndices;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public tridata() {
            VertexIndices = new int[3];
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private float3 CrossProduct(float3 first, float3 second) {
            // This is the standard cross product formula: (1,0,0) x (0,1,0) gives (0,0,1).
            return new float3(first.y * second.z - first.z * second.y, first.z * second.x - first.x * second.z, first.x * second.y - first.y * second.x);
        }
    }
}
