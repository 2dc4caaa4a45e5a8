/*
 * Exports the model as seen from one 3D view to a file the user picks, through an OBJ writer
 * factory. Execute runs in a fixed order: licence checks, an optional settings dialog, a save
 * dialog, view selection, a CustomExporter pass that fills a RevitExportContext, then
 * ModelFileExporter.WriteModel with the tree, bounds and materials that context gathered. Every
 * failing gate returns before the rendering-settings transaction changes the document.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProductSettings;
using UserInterface;
using VMModelContainer;
using VWChecker;
using WriterFactory;
using UnitConversion;
using ModelExport;
using RevitViewExport;
using Resources;

namespace ViewExport
{
    [TransactionAttribute(TransactionMode.Manual)]
    internal class ViewExportCommand : IExternalCommand
    {
        /// <summary>
        /// Length scale factor; the constructor sets 1.0, and it is replaced only when the
        /// configured unit matches neither of the two strings tested after the save dialog.
        /// </summary>
        private double scale;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Two separate licence checks; failing either one shows the same message and ends with
            // Failed before the document is read.
            if (!VWLicense.License(CommonFiles.ProductInfocs.AppliactionName.Revit.ToString(), CommonFiles.ProductInfocs.ProductName.OBJ_Converter.ToString()).checkProductLicense())
            {
                MessageBox.Show(ResolveString(8), ResolveString(124));
                return Result.Failed;
            }
            if (!VWLicense.License().clo())
            {
                MessageBox.Show(ResolveString(8), ResolveString(124));
                return Result.Failed;
            }

            Document document = commandData.Application.ActiveUIDocument.Document;
            if (document == null)
            {
                MessageBox.Show(ResolveString(154));
                return Result.Failed;
            }

            // The settings dialog is shown unless its don't-show flag is set, and it is disposed
            // before its result is inspected.
            if (!CommonSettings.getSettings.CheckBoxDontShowAtConvert)
            {
                DialogResult productSettingsResult;
                using (ProductSettingsDialog productSettingsDialog = new ProductSettingsDialog())
                {
                    productSettingsResult = productSettingsDialog.ShowDialog();
                }
                // Cancel and Abort both stop the command as Failed; any other result goes on to
                // the save dialog.
                if (productSettingsResult == DialogResult.Cancel)
                {
                    return Result.Failed;
                }
                if (productSettingsResult == DialogResult.Abort)
                {
                    return Result.Failed;
                }
            }

            // The suggested file name is the document's file name without its extension.
            SaveFileDialog saveFileDialog = new SaveFileDialog { Title = ResolveString(226), FileName = Path.GetFileNameWithoutExtension(document.PathName), Filter = ResolveString(262), FilterIndex = 1, RestoreDirectory = true };
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                // Cancelling the save dialog counts as a normal end: Succeeded is returned and
                // nothing is exported.
                return Result.Succeeded;
            }

            if (CommonSettings.getSettings.Unit != ResolveString(310) && CommonSettings.getSettings.Unit != ResolveString(338))
            {
                LengthUnitScaler lengthUnitScaler = new LengthUnitScaler();
                scale = lengthUnitScaler.GetScaledLength();
            }

            // Only non-template views that can be printed are candidates for the named-view lookup
            // below.
            List<View3D> viewList = new List<View3D>((from view in new FilteredElementCollector(document).OfClass(typeof(View3D)).Cast<View3D>()
                                                      where !view.IsTemplate && view.CanBePrinted
                                                      select view));
            View3D viewPerspective = null;
            try
            {
                // First throws when no view has the name; the empty catch leaves viewPerspective
                // null, so the active-view fallback applies.
                viewPerspective = (from s in viewList
                                   where s.Name == ResolveString(2714)
                                   select s).First();
            }
            catch (Exception)
            {
            }
            if (viewPerspective == null)
            {
                // The fallback needs the active view to be a 3D view; otherwise the command fails
                // with a message.
                if (!(document.ActiveView is View3D))
                {
                    MessageBox.Show(ResolveString(350), ResolveString(426));
                    return Result.Failed;
                }
                viewPerspective = (View3D)document.ActiveView;
            }

            // The context receives geometry during Export; its tree, bounds and materials are read
            // only after the exporter has run and been disposed.
            RevitExportContext context = new RevitExportContext(commandData);
            CustomExporter exporter = new CustomExporter(document, context);
            try
            {
                exporter.IncludeGeometricObjects = true;
                // Reading and writing back the same rendering settings leaves the view unchanged
                // but runs before the export; as a change to the view it needs its own transaction.
                RenderingSettings currentViewRenderingSettings = viewPerspective.GetRenderingSettings();
                using (Transaction transaction = new Transaction(document, "Rendering settings"))
                {
                    transaction.Start();
                    viewPerspective.SetRenderingSettings(currentViewRenderingSettings);
                    transaction.Commit();
                }
                exporter.Export(viewPerspective);
            }
            finally
            {
                // Disposal sits in finally, so the exporter is released even if the transaction or
                // Export throws.
                if (exporter != null)
                    ((IDisposable)exporter).Dispose();
            }

            BoundingBox boundingBox = new BoundingBox();
            // The bounding box is passed by ref so GetTreeAndBounds can fill it while returning
            // the tree root.
            RevTree viewNode = context.GetTreeAndBounds(ref boundingBox);

            ModelFileExporter modelFileExporter = new ModelFileExporter();
            WriterFactoryInterface WriterFactoryInterface = new CommonOBJWriterFactory();
            WriterFactoryInterface.FilePath = saveFileDialog.FileName;
            WriterFactoryInterface.OutputType = CommonFiles.ProductInfocs.ProductName.OBJ_Converter;
            WriterFactoryInterface.m_ProgressMessage = ResolveString(470);
            WriterFactoryInterface.m_SaveMessage = ResolveString(518);
            WriterFactoryInterface.m_SaveMessageCaption = ResolveString(592);
            modelFileExporter.WriteModel(viewNode, context.GetMaterials(), WriterFactoryInterface, null, WriterFactoryInterface.FilePath, document.PathName);

            MessageBox.Show(ResolveString(636), ResolveString(592));
            return Result.Succeeded;
        }

        public ViewExportCommand()
        {
            scale = 1.0;
        }

        /// <summary>
        /// Every user-facing text comes from StringTable by numeric id and is cast to string.
        /// </summary>
        private static string ResolveString(int id) => (string)StringTable.Lflo7wUq6q(id);
    }
}
