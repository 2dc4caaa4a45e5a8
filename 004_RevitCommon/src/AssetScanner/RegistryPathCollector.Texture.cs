using Autodesk.Revit.Utility;
using MaterialModel;

namespace AssetScanner
{
    partial class RegistryPathCollector
    {
        /// <summary>
        /// An asset is the bitmap asset when it holds the host's bitmap property.
        /// </summary>
        bool YVpCOc1Tgd(Asset asset)
        {
            return asset != null && FindProperty(asset, UnifiedBitmap.UnifiedbitmapBitmap) != null;
        }

        /// <summary>
        /// Stores the texture file of the first bitmap asset under the rendering asset as the
        /// material's texture path, resolved against the search folders.
        /// </summary>
        public void FillTexture(RenderMaterial material, Asset renderingAsset)
        {
            for (int index = 0; index < GetPropertyCount(renderingAsset); index++)
            {
                Asset bitmap = FindAsset((AssetProperty)GetPropertyAt(renderingAsset, index));
                if (bitmap != null)
                {
                    AppendEntry(material, ResolvePath((string)GetStringValue(GetPropertyByName(bitmap, UnifiedBitmap.UnifiedbitmapBitmap))));
                    return;
                }
            }
        }
    }
}
