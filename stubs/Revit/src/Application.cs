// Stand-in for the Revit API (RevitAPI.dll, RevitAPIUI.dll): the application, the user interface
// objects a command is handed, and the command attributes.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Automatic,
        Manual,
        ReadOnly
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is dropped here, unlike Revit's attribute, which keeps it in its Mode property.
        /// </summary>
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public Options NewGeometryOptions()
        {
            return new Options();
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        public Document OpenDocumentFile(string modelPath)
        {
            return ModelFile.Read(modelPath);
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private readonly Document document;

        internal Selection(Document document)
        {
            this.document = document;
        }

        public ICollection<ElementId> GetElementIds()
        {
            return new List<ElementId>(document.Selection);
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document);
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }
    }

    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application;
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        /// <summary>
        /// Settable in this stub; in Revit, ActiveUIDocument is read-only.
        /// </summary>
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }
}
