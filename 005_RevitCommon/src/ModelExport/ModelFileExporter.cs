/*
 * Drives one export run through a writer. It sets up the writer from license data and output type,
 * writes every part of the tree under one node per key, then writes the materials and finally
 * saves and closes the files. The writer keeps the open output between calls, so this order is
 * kept: InitFilesAndData, node and part writes, WriteMaterial, SaveFile, CloseOpenFiles. Write
 * failures are caught and dropped, so the run still saves and returns true with whatever was
 * written.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ModelExport
{
    class ModelFileExporter
    {
        /// <summary>
        /// This keeps its previous value unless the output type is PLY_Converter or MC; on a new
        /// instance that is 0, and once set to 1 it stays 1 for later runs on the same instance.
        /// </summary>
        int exportFlag;

        public bool WriteModel(VMModelContainer.RevTree RvtTree, List<VMModelContainer.VMMaterial> RvtMaterials, WriterFactory.WriterFactoryInterface OBJWriter, List<VMModelContainer.BaseCamera> _RvtCameras, String _t_openOBJPath, String _s_SaveDir)
        {
            bool IsFreeRun = false;
            // IsFreeRun is true only for a Full license; it is passed to InitFilesAndData together
            // with the license's product version.
            if (VWChecker.VWLicense.License().LicenseType == VWChecker.VWLicense.licenseType.Full)
            {
                IsFreeRun = true;
            }
            if (OBJWriter.OutputType == CommonFiles.ProductInfocs.ProductName.PLY_Converter)
            {
                exportFlag = 1;
            }

            if (OBJWriter.OutputType == CommonFiles.ProductInfocs.ProductName.MC)
            {
                exportFlag = 1;
            }

            // Called once, before any tree, part or material write.
            OBJWriter.InitFilesAndData(_t_openOBJPath, _s_SaveDir, IsFreeRun, VWChecker.VWLicense.License().ProductVersion, 1, exportFlag);
            try
            {
                foreach (KeyValuePair<string, List<VMModelContainer.VMPart>> Part in RvtTree.rTree)
                {
                    string n = Part.Key;
                    //Write Object node
                    OBJWriter.OpenTreeNode(n);
                    // For PLY output each face goes out as its own part: a part with 3 faces gives
                    // 3 WritePartToFile calls, each with a new VMPart built from p whose face list
                    // holds only face i.
                    if (OBJWriter.OutputType == CommonFiles.ProductInfocs.ProductName.PLY_Converter)
                    {
                        foreach (VMModelContainer.VMPart p in Part.Value)
                        {
                            // One failing face ends the loop for the rest of this part's faces,
                            // and the next part is still written.
                            try
                            {
                                for (int i = 0; i < p.faceList.Count; i++)
                                {
                                    VMModelContainer.VMPart partDup = new VMModelContainer.VMPart(p);
                                    partDup.faceList.Clear();
                                    partDup.faceList.Add(p.faceList[i]);
                                    OBJWriter.WritePartToFile(ref partDup);
                                }
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        foreach (VMModelContainer.VMPart p in Part.Value)
                        {
                            VMModelContainer.VMPart vq = p;
                            try
                            {
                                // STEP output marks each part as merged before writing it; every
                                // other non-PLY type writes the part as it came.
                                if (OBJWriter.OutputType == CommonFiles.ProductInfocs.ProductName.STEP)
                                {
                                    vq.IsMerged = true;
                                    OBJWriter.WritePartToFile(ref vq);
                                }
                                else
                                {
                                    OBJWriter.WritePartToFile(ref vq);
                                }

                            }
                            catch
                            {
                            }
                        }
                    }
                    //Close object node
                    OBJWriter.CloseTreeNode();
                }
                // For PLY output the ambient, emissive and specular colors of every material are
                // set to its diffuse color, which changes the material objects the caller passed
                // in.
                if (OBJWriter.OutputType == CommonFiles.ProductInfocs.ProductName.PLY_Converter)
                {
                    for (int Matc = 0; Matc < RvtMaterials.Count; Matc++)
                    {
                        RvtMaterials[Matc].AmbientColor = RvtMaterials[Matc].DiffuseColor;
                        RvtMaterials[Matc].EmissiveColor = RvtMaterials[Matc].DiffuseColor;
                        RvtMaterials[Matc].SpecularColor = RvtMaterials[Matc].DiffuseColor;
                    }

                }
                OBJWriter.WriteMaterial(RvtMaterials);
            }
            catch (Exception)
            {
            }

            // Reached even when the outer try failed, so an error in node writing or WriteMaterial
            // still leaves the output saved and closed with what was written up to that point.
            OBJWriter.SaveFile(false, false, _RvtCameras);
            OBJWriter.CloseOpenFiles();
            // The result is true whatever happened above.
            return true;
        }
    }
}
