/*
 * Shows an OK/Cancel message box and writes the user's choice back into the caller's integer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace VWChecker
{
    public static class ManagedClass
    {
        /// <summary>
        /// NoInlining keeps this call as its own frame. The value becomes 1 for OK and 2 for any
        /// other result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowValue(ref Int32 value)
        {
            if (MessageBox.Show("1111", "1111", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                value = 1;
            }
            else
            {
                value = 2;
            }
        }
    }
}
