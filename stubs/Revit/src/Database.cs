// Stand-in for the Revit API (RevitAPI.dll), Autodesk.Revit.DB: the database types and members
// that the two add-ins call, holding a document read from a model file (see ModelFile.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public int IntegerValue { get; }

        public bool Equals(ElementId other)
        {
            return !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ElementId);
        }

        public override int GetHashCode()
        {
            return IntegerValue;
        }

        public static bool operator ==(ElementId first, ElementId second)
        {
            return ReferenceEquals(first, null) ? ReferenceEquals(second, null) : first.Equals(second);
        }

        public static bool operator !=(ElementId first, ElementId second)
        {
            return !(first == second);
        }
    }

    public class Element
    {
        internal readonly List<MeshData> Meshes = new List<MeshData>();
        internal Transform InstanceTransform;
        internal Document LinkDocument;
        internal Transform LinkTransform;
        internal bool IsRpc;

        public ElementId Id { get; internal set; }
        public string Name { get; internal set; }
        public Document Document { get; internal set; }
        public Category Category { get; internal set; }
        public bool IsValidObject
        {
            get { return true; }
        }
        public IList<Parameter> Parameters { get; } = new List<Parameter>();

        /// <summary>
        /// The element's meshes; those of an instance lie in a GeometryInstance.
        /// </summary>
        public GeometryElement get_Geometry(Options options)
        {
            GeometryElement geometry = new GeometryElement(Meshes.Select(mesh => (GeometryObject)mesh.ToMesh()));
            if (InstanceTransform == null)
            {
                return geometry;
            }
            return new GeometryElement(new GeometryObject[] { new GeometryInstance(geometry) });
        }
    }

    public class Category
    {
        public string Name { get; internal set; }
    }

    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId
    }

    public enum ParameterType
    {
        Invalid,
        Text,
        Integer,
        Number,
        Length,
        YesNo
    }

    public class Definition
    {
        public string Name { get; internal set; }
        public ParameterType ParameterType { get; internal set; }
    }

    public class Parameter
    {
        internal object Value;
        internal string DisplayValue;

        public Definition Definition { get; internal set; }
        public StorageType StorageType { get; internal set; }

        public string AsValueString()
        {
            return DisplayValue;
        }

        public int AsInteger()
        {
            return Value is int number ? number : 0;
        }

        public string AsString()
        {
            return Value as string;
        }

        public ElementId AsElementId()
        {
            return Value as ElementId ?? ElementId.InvalidElementId;
        }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsValid
        {
            get { return true; }
        }
    }

    public class Material : Element
    {
        public Color Color { get; internal set; }
        public int Transparency { get; internal set; }
        public int Shininess { get; internal set; }
        public ElementId AppearanceAssetId { get; internal set; } = ElementId.InvalidElementId;
    }

    public class AppearanceAssetElement : Element
    {
        internal string TexturePath;

#if REVIT2016
        public Autodesk.Revit.Utility.Asset GetRenderingAsset()
        {
            return Autodesk.Revit.Utility.Asset.GenericWithBitmap(Name, TexturePath);
        }
#else
        public Autodesk.Revit.DB.Visual.Asset GetRenderingAsset()
        {
            return Autodesk.Revit.DB.Visual.Asset.GenericWithBitmap(Name, TexturePath);
        }
#endif
    }

    public class RenderingSettings
    {
    }

    public class View : Element
    {
        public bool IsTemplate { get; internal set; }
        public bool CanBePrinted { get; internal set; }
    }

    public class View3D : View
    {
        private RenderingSettings renderingSettings = new RenderingSettings();

        public RenderingSettings GetRenderingSettings()
        {
            return renderingSettings;
        }

        /// <summary>
        /// A change to the model: as in Revit, it needs an open transaction.
        /// </summary>
        public void SetRenderingSettings(RenderingSettings settings)
        {
            if (!Document.InTransaction)
            {
                throw new InvalidOperationException("Attempt to modify the model outside of a transaction.");
            }
            renderingSettings = settings;
        }
    }

    public class Options
    {
    }

    public class ElementSet : List<Element>
    {
    }

    public class Settings
    {
    }

    public class Document
    {
        internal readonly Dictionary<ElementId, Element> Elements = new Dictionary<ElementId, Element>();
        internal readonly List<Element> ModelElements = new List<Element>();
        internal readonly List<ElementId> Selection = new List<ElementId>();
        internal bool ComputeVolumes;
        internal bool InTransaction;

        public string PathName { get; internal set; } = "";
        public View ActiveView { get; internal set; }
        public Settings Settings { get; } = new Settings();

        public Element GetElement(ElementId id)
        {
            Element element;
            return id != null && Elements.TryGetValue(id, out element) ? element : null;
        }
    }

    /// <summary>
    /// Opens the document for changes between Start and Commit; disposed uncommitted, it closes it.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Document document;

        public Transaction(Document document, string name)
        {
            this.document = document;
        }

        public void Start()
        {
            document.InTransaction = true;
        }

        public void Commit()
        {
            document.InTransaction = false;
        }

        public void Dispose()
        {
            document.InTransaction = false;
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document)
        {
            elements = document.Elements.Values;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            elements = elements.Where(type.IsInstanceOfType).ToList();
            return this;
        }

        public IEnumerator<Element> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Where the 2018 and later add-in switches the volume computation of a document.
    /// </summary>
    public class AreasAndVolumesSettings
    {
        private readonly Document document;

        private AreasAndVolumesSettings(Document document)
        {
            this.document = document;
        }

        public static AreasAndVolumesSettings GetSettings(Document document)
        {
            return new AreasAndVolumesSettings(document);
        }

        public bool ComputeVolumes
        {
            get { return document.ComputeVolumes; }
            set { document.ComputeVolumes = value; }
        }
    }

    /// <summary>
    /// Where the 2016/2017 add-in switches the volume computation of a document.
    /// </summary>
    public class APIAppEventsExternalCache
    {
        private readonly Document document;

        private APIAppEventsExternalCache(Document document)
        {
            this.document = document;
        }

        public static APIAppEventsExternalCache Get(Document document)
        {
            return new APIAppEventsExternalCache(document);
        }

        public bool CalculateVolumeArea
        {
            get { return document.ComputeVolumes; }
            set { document.ComputeVolumes = value; }
        }
    }
}
