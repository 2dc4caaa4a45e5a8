using Autodesk.Revit.DB.Visual;
using MaterialModel;

namespace RevitRegistryScan
{
    internal partial class InstalledPathScanner
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ImBYlrUC52CnBeUf1Zj(object a)
        {
            Bootstrap.Initializer.WarmUp();
        }

        /// <summary>
        /// An asset is the bitmap asset when it holds the host's bitmap property.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool WCg4zTZjUi(Asset a)
        {
            return a != null && FindPropertyByName(a, UnifiedBitmap.UnifiedbitmapBitmap) != null;
        }

        /// <summary>
        /// Stores the texture file of the first bitmap asset under the rendering asset as the
        /// material's texture path, resolved against the search folders.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void gLh4gjUuue(RenderMaterial a, Asset o)
        {
            for (int i = 0; i < GetAssetPropertyCount(o); i++)
            {
                Asset bitmap = FindTextureAsset((AssetProperty)GetAssetPropertyAt(o, i));
                if (bitmap != null)
                {
                    ApplyValue(a, ResolveTexturePath((string)GetStringValue(GetAssetPropertyByName(bitmap, UnifiedBitmap.UnifiedbitmapBitmap))));
                    return;
                }
            }
        }
    }
}
