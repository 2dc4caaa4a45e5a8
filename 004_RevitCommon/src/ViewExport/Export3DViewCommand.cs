/*
 * Exports a 3D view of the active Revit document to a model file the user picks. After a licence
 * check, an optional settings dialog and a save dialog, it picks a 3D view, runs Revit's
 * CustomExporter with a RevitExportContext that collects geometry, then reads a tree and materials
 * back from that context and hands them to ModelFileExporter with an OBJ writer factory. Each
 * early exit returns a Result: Failed for licence, settings, or view problems, and Succeeded when
 * the save dialog is dismissed.
 */
using System;
using UserInterface;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using VMModelContainer;
using Autodesk.Revit.Attributes;
using System.IO;
using System.Windows.Forms;
using ProductSettings;
using CommonFiles;
using WriterFactory;
using RevitModelExport;
using UnitConversion;

namespace ViewExport
{
    /// <summary>
    /// Manual mode is what lets the command open its own Transaction for the rendering-settings
    /// write further down.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    class Export3DViewCommand : IExternalCommand
    {
        /// <summary>
        /// Set on each run to the folder of the chosen output path; being static, it keeps the last
        /// value across command instances.
        /// </summary>
        private static string strProjectPath;
        /// <summary>
        /// Starts at 1 and is replaced by the converter's length factor only when the unit setting
        /// matches neither of two resource strings.
        /// </summary>
        private double m_TotalProgression = 1;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Both calls must return true; otherwise the else branch shows a licence message and
            // the command fails.
            if (VWChecker.VWLicense.License(ProductInfocs.AppliactionName.Revit.ToString(), ProductInfocs.ProductName.OBJ_Converter.ToString()).checkProductLicense() && VWChecker.VWLicense.License().clo())
            {
                Document document = commandData.Application.ActiveUIDocument.Document;

                if (document == null)
                {
                    MessageBox.Show(ResourceManager.StringResources.sLeW63PtFK(154));
                    return Result.Failed;
                }

                // The settings dialog appears unless the user turned it off; Cancel or Abort ends
                // with Failed, and any other result continues.
                if (!ProductSettings.CommonSettings.getSettings.CheckBoxDontShowAtConvert)
                {
                    DialogResult k;
                    using (ProductSettingsDialog nForm = new ProductSettingsDialog())
                    {
                        k = nForm.ShowDialog();
                    }
                    if (k == DialogResult.Cancel || k == DialogResult.Abort) { return Result.Failed; }
                }

                SaveFileDialog m_Dialog = new SaveFileDialog();
                m_Dialog.Title = ProductName.NORTADEX_11001a_CMD_OBJ_TITLE_INFO;
                m_Dialog.Filter = ProductName.NORTADEX_11001a_CMD_OBJ_FILTER_INFO;
                m_Dialog.FilterIndex = 1;
                m_Dialog.RestoreDirectory = true;
                m_Dialog.FileName = System.IO.Path.GetFileNameWithoutExtension(document.PathName);
                DialogResult m_ClickedButton = m_Dialog.ShowDialog();
                if (m_ClickedButton != DialogResult.OK)
                {
                    // Dismissing the save dialog is treated as a normal finish, so nothing is
                    // exported and no error is reported.
                    return Result.Succeeded;
                }

                string objFilePath = m_Dialog.FileName;
                strProjectPath = Path.GetDirectoryName(objFilePath);

                if (ProductSettings.CommonSettings.getSettings.Unit != ResourceManager.StringResources.sLeW63PtFK(310) &&
                    ProductSettings.CommonSettings.getSettings.Unit != ResourceManager.StringResources.sLeW63PtFK(338))
                {
                    UnitConverter unitConverter = new UnitConverter();
                    m_TotalProgression = unitConverter.ConvertLength();
                }

                // Only non-template views that can be printed are candidates for export.
                List<View3D> views = new List<View3D>(new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document).OfClass(typeof(View3D)).Cast<View3D>().Where(view => !(view.IsTemplate) && view.CanBePrinted));
                View3D view3D = null;
                try
                {
                    // First throws when no view has the wanted name; the empty catch leaves view3D
                    // null, so the active view is tried next.
                    view3D = views.First(view => view.Name == ResourceManager.StringResources.sLeW63PtFK(2714));
                }
                catch (Exception) { }

                if (view3D == null)
                {
                    // The cast yields null when the active view is not 3D, for example a floor
                    // plan, and the command then fails with a message.
                    View3D actView = commandData.Application.ActiveUIDocument.Document.ActiveView as View3D;
                    if (actView == null)
                    {
                        MessageBox.Show(ProductName.NORTADEX_240005a_ERROR_3D_NOT_FOUND, ProductName.NORTADEX_240026a_ERROR_3D_NOT_FOUND_INFO);
                        return Result.Failed;
                    }
                    else
                    {
                        view3D = actView;
                    }
                }

                // The context receives geometry callbacks while Export runs and is read afterwards
                // for the tree and materials.
                RevitExportContext exportContext = new RevitExportContext(commandData);

                using (CustomExporter exporter = new CustomExporter(commandData.Application.ActiveUIDocument.Document, exportContext))
                {
                    exporter.IncludeGeometricObjects = true;
                    // Writing the view's rendering settings back changes the view, so it runs in a
                    // transaction of its own.
                    using (Transaction transaction = new Transaction(document, "Rendering settings"))
                    {
                        transaction.Start();
                        view3D.SetRenderingSettings(view3D.GetRenderingSettings());
                        transaction.Commit();
                    }
                    // Export runs only after the settings transaction has committed, so no
                    // transaction is open during export.
                    exporter.Export(view3D);
                }

                VMModelContainer.BoundingBox sbb = new VMModelContainer.BoundingBox();
                // GetRevTree returns the tree and also fills sbb through the ref parameter.
                RevTree tree = exportContext.GetRevTree(ref sbb);

                ModelExport.ModelFileExporter objExporter = new ModelExport.ModelFileExporter();
                WriterFactoryInterface writerFactory = new CommonOBJWriterFactory();
                writerFactory.FilePath = m_Dialog.FileName;
                writerFactory.OutputType = CommonFiles.ProductInfocs.ProductName.OBJ_Converter;
                writerFactory.m_ProgressMessage = ResourceManager.StringResources.sLeW63PtFK(470);
                writerFactory.m_SaveMessage = ResourceManager.StringResources.sLeW63PtFK(518);
                writerFactory.m_SaveMessageCaption = ResourceManager.StringResources.sLeW63PtFK(592);
                // The tree and the context's materials are written to the dialog's path, with the
                // model's own path passed as the last argument.
                objExporter.WriteModel(tree, exportContext.Materials, writerFactory, null, writerFactory.FilePath, document.PathName);

                // This confirmation appears only after WriteModel has returned.
                MessageBox.Show(ResourceManager.StringResources.sLeW63PtFK(636), ResourceManager.StringResources.sLeW63PtFK(592));
            }
            else
            {
                MessageBox.Show(ProductName.NORTADEX_11001b_CMD_OBJ_LICENSE_INFO, ResourceManager.StringResources.sLeW63PtFK(124));
                return Result.Failed;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
