/*
 * Holds an RGBA color as four float components behind read-write properties. Two colors are
 * compared component by component. The no-argument constructor leaves all four components at 0.
 */
using System;
using System.Runtime.CompilerServices;

namespace VMModelContainer
{
    public class VMColor : IEquatable<VMColor>
    {
        float r;
        float g;
        float b;
        float a;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VMColor()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VMColor(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public float Red { [MethodImpl(MethodImplOptions.NoInlining)] get { return r; } [MethodImpl(MethodImplOptions.NoInlining)] set { r = value; } }
        public float Green { [MethodImpl(MethodImplOptions.NoInlining)] get { return g; } [MethodImpl(MethodImplOptions.NoInlining)] set { g = value; } }
        public float Blue { [MethodImpl(MethodImplOptions.NoInlining)] get { return b; } [MethodImpl(MethodImplOptions.NoInlining)] set { b = value; } }
        public float Alpha { [MethodImpl(MethodImplOptions.NoInlining)] get { return a; } [MethodImpl(MethodImplOptions.NoInlining)] set { a = value; } }

        /// <summary>
        /// Checks red, green, blue and then alpha, and returns false at the first component that
        /// differs. The comparison is exact float equality, so 0.5 and 0.50001 count as different.
        /// A NaN component never matches, not even against itself, so a color holding NaN is never
        /// equal to any color.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(VMColor color)
        {
            if (color.r != r)
            {
                return false;
            }
            if (color.g != g)
            {
                return false;
            }
            if (color.b != b)
            {
                return false;
            }
            return color.a == a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return 0;
        }

    }
}
