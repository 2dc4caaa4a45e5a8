// Stand-in for the Revit API (RevitAPI.dll): the custom export of a 3D view. CustomExporter walks
// the document read from the model file and calls the context in Revit's order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum RenderNodeAction
    {
        Proceed,
        Skip
    }

    public enum DistributionOfNormals
    {
        AtEachPoint,
        OnEachFacet,
        OnePerFace
    }

    public abstract class RenderNode
    {
    }

    public class ViewNode : RenderNode
    {
        public int LevelOfDetail { get; set; }
    }

    public abstract class GroupNode : RenderNode
    {
        private readonly Transform transform;

        internal GroupNode(Transform transform)
        {
            this.transform = transform;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }

    public class InstanceNode : GroupNode
    {
        internal InstanceNode(Transform transform) : base(transform)
        {
        }
    }

    public class LinkNode : GroupNode
    {
        private readonly Document document;

        internal LinkNode(Document document, Transform transform) : base(transform)
        {
            this.document = document;
        }

        public Document GetDocument()
        {
            return document;
        }
    }

    public class MaterialNode : RenderNode
    {
        internal MaterialNode(ElementId materialId)
        {
            MaterialId = materialId;
        }

        public ElementId MaterialId { get; }
    }

    public class FaceNode : RenderNode
    {
    }

    public class LightNode : RenderNode
    {
    }

    public class RPCNode : RenderNode
    {
    }

#if REVIT2016
    public class DaylightPortalNode : RenderNode
    {
    }
#endif

    public class PolymeshFacet
    {
        internal PolymeshFacet(int v1, int v2, int v3)
        {
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    public class PolymeshTopology
    {
        private readonly MeshData mesh;

        internal PolymeshTopology(MeshData mesh)
        {
            this.mesh = mesh;
        }

        public int NumberOfPoints
        {
            get { return mesh.Points.Count; }
        }

        public int NumberOfFacets
        {
            get { return mesh.Facets.Count; }
        }

        public DistributionOfNormals DistributionOfNormals
        {
            get { return mesh.Distribution; }
        }

        public IList<XYZ> GetPoints()
        {
            return mesh.Points;
        }

        public IList<PolymeshFacet> GetFacets()
        {
            return mesh.Facets;
        }

        public IList<XYZ> GetNormals()
        {
            return mesh.Normals;
        }

        public XYZ GetNormal(int index)
        {
            return mesh.Normals[index];
        }

        public IList<UV> GetUVs()
        {
            return mesh.UVs;
        }
    }

    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
        void OnLight(LightNode node);
        void OnRPC(RPCNode node);
#if REVIT2016
        void OnDaylightPortal(DaylightPortalNode node);
#endif
    }

    public class CustomExporter : IDisposable
    {
        private readonly Document document;
        private readonly IExportContext context;

        public CustomExporter(Document document, IExportContext context)
        {
            this.document = document;
            this.context = context;
        }

        public bool IncludeGeometricObjects { get; set; }

        /// <summary>
        /// Start, the view, each element of the document (its link, instance, and in it the
        /// materials and meshes or the RPC node), the end of the view, Finish.
        /// </summary>
        public void Export(View3D view)
        {
            if (!context.Start())
            {
                return;
            }
            if (context.OnViewBegin(new ViewNode()) == RenderNodeAction.Proceed)
            {
                foreach (Element element in document.ModelElements.TakeWhile(element => !context.IsCanceled()))
                {
                    if (context.OnElementBegin(element.Id) == RenderNodeAction.Proceed)
                    {
                        ExportContent(element);
                    }
                    context.OnElementEnd(element.Id);
                }
            }
            context.OnViewEnd(view.Id);
            context.Finish();
        }

        private void ExportContent(Element element)
        {
            if (element.LinkDocument != null)
            {
                LinkNode link = new LinkNode(element.LinkDocument, element.LinkTransform);
                if (context.OnLinkBegin(link) == RenderNodeAction.Proceed)
                {
                    element.LinkDocument.ModelElements.ForEach(ExportContent);
                }
                context.OnLinkEnd(link);
            }
            InstanceNode instance = element.InstanceTransform == null ? null : new InstanceNode(element.InstanceTransform);
            if (instance != null && context.OnInstanceBegin(instance) != RenderNodeAction.Proceed)
            {
                context.OnInstanceEnd(instance);
                return;
            }
            if (element.IsRpc)
            {
                context.OnRPC(new RPCNode());
            }
            else
            {
                foreach (MeshData mesh in element.Meshes)
                {
                    context.OnMaterial(new MaterialNode(mesh.MaterialId));
                    context.OnPolymesh(new PolymeshTopology(mesh));
                }
            }
            if (instance != null)
            {
                context.OnInstanceEnd(instance);
            }
        }

        public void Dispose()
        {
        }
    }
}
