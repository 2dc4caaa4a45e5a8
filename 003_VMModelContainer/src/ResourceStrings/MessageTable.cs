/*
 * Maps a message index to a text from the shared encoded string store, with one stored entry
 * serving as the fallback. GetMessage picks the store key with a switch, and LoadString passes
 * that key unchanged to the store.
 */
using ResourceStrings;

namespace ResourceStrings
{
    internal class MessageTable

    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetMessage(int index)
        {
            // This is the preloaded default: any index outside 1 to 9, such as 0, -1 or 11,
            // returns this same entry, and case 10 selects it explicitly.
            string truss_type = (string)LoadString(118);
            switch (index) {
                case 1:
                case 2:
                case 3: truss_type = (string)LoadString(146); break;
                case 4: truss_type = (string)LoadString(160); break;
                case 5: truss_type = (string)LoadString(176); break;
                case 6: truss_type = (string)LoadString(194); break;
                case 7: truss_type = (string)LoadString(214); break;
                case 8: truss_type = (string)LoadString(236); break;
                case 9: truss_type = (string)LoadString(260); break;
                case 10: truss_type = (string)LoadString(118); break;
            }
            return truss_type;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object LoadString(int index)
        {
            return EncodedStrings.StringStore.GetString(index);
        }
    }
}
