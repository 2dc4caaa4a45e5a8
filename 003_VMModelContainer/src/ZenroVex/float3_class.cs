/*
 * Defines a mutable three-float point and an equality comparer for it, so points whose coordinates
 * match exactly can share a key in hashed collections.
 */
using System.Collections.Generic;

namespace ZenroVex {
    public class float3 {

        public float x;
        public float y;
        public float z;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public float3(float x, float y, float z) {
            this.x = x; this.y = y; this.z = z;
        }
    }

    public class FloatComparer : IEqualityComparer<float3>
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Equals(float3 first, float3 second) {
            return AreEqual(first, second);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int GetHashCode(float3 obj) {
            // The hash is the truncated sum of the components: (0.4, 0.3, 0.2) sums to 0.9 and
            // hashes to 0. Points that compare equal always share a hash. Changing x, y or z on a
            // stored key changes its hash.
            return ((int)(obj.x + obj.y + obj.z));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool AreEqual(object first, object second) {
            // This is an exact float comparison with no tolerance, so values that differ only in
            // their last bit are distinct.
            if (((float3)first).x != ((float3)second).x) return false;
            if (((float3)first).y != ((float3)second).y) return false;
            if (((float3)first).z != ((float3)second).z) return false;
            return true;
        }
 }//float comparer class
}
