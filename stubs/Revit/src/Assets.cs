// Stand-in for the Revit API (RevitAPI.dll): rendering assets. Revit 2018 and later hold them in
// Autodesk.Revit.DB.Visual, Revit 2016/2017 in Autodesk.Revit.Utility with APT_ type names.
using System.Collections.Generic;
using System.Linq;

#if REVIT2016
namespace Autodesk.Revit.Utility
#else
namespace Autodesk.Revit.DB.Visual
#endif
{
    public enum AssetPropertyType
    {
#if REVIT2016
        APT_DoubleArray4d,
        APT_String,
        APT_Reference
#else
        Double4,
        String,
        Reference
#endif
    }

    public static class UnifiedBitmap
    {
        public static string UnifiedbitmapBitmap
        {
            get { return "unifiedbitmap_Bitmap"; }
        }
    }

    public class AssetProperty
    {
        private readonly List<AssetProperty> connected = new List<AssetProperty>();

        internal AssetProperty(string name, AssetPropertyType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public AssetPropertyType Type { get; }
        public int NumberOfConnectedProperties
        {
            get { return connected.Count; }
        }

        public AssetProperty GetConnectedProperty(int index)
        {
            return connected[index];
        }

        internal void Connect(AssetProperty property)
        {
            connected.Add(property);
        }
    }

    public class AssetPropertyString : AssetProperty
    {
        internal AssetPropertyString(string name, string value) : base(name, Asset.Text)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class AssetProperties : AssetProperty
    {
        private readonly List<AssetProperty> properties;

        internal AssetProperties(string name, AssetPropertyType type, params AssetProperty[] properties) : base(name, type)
        {
            this.properties = properties.ToList();
        }

        public int Size
        {
            get { return properties.Count; }
        }

        public AssetProperty this[int index]
        {
            get { return properties[index]; }
        }

        public AssetProperty this[string name]
        {
            get { return properties.FirstOrDefault(property => property.Name == name); }
        }
    }

    public class Asset : AssetProperties
    {
#if REVIT2016
        internal const AssetPropertyType Reference = AssetPropertyType.APT_Reference, Colour = AssetPropertyType.APT_DoubleArray4d, Text = AssetPropertyType.APT_String;
#else
        internal const AssetPropertyType Reference = AssetPropertyType.Reference, Colour = AssetPropertyType.Double4, Text = AssetPropertyType.String;
#endif

        internal Asset(string name, params AssetProperty[] properties) : base(name, Reference, properties)
        {
        }

        /// <summary>
        /// A generic appearance whose diffuse colour is connected to a bitmap asset naming the
        /// texture file, when there is one.
        /// </summary>
        internal static Asset GenericWithBitmap(string name, string texturePath)
        {
            AssetProperty diffuse = new AssetProperty("generic_diffuse", Colour);
            if (!string.IsNullOrEmpty(texturePath))
            {
                diffuse.Connect(new Asset("UnifiedBitmapSchema", new AssetPropertyString(UnifiedBitmap.UnifiedbitmapBitmap, texturePath)));
            }
            return new Asset(name, diffuse);
        }
    }
}
