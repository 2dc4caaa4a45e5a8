/*
 * Writes exported model parts as Wavefront OBJ text, with an MTL material library and an optional
 * property CSV beside it. InitFilesAndData must run first. It opens the OBJ and MTL writers, sets
 * the number format, and seeds the running vertex and normal counts. WritePartToFile uses those
 * counts to turn face-local indices into file-wide OBJ indices. Before each part, the writer may
 * roll over to a new numbered OBJ file once the current one passes the configured size, and that
 * resets the counts. WriteMaterial fills and closes the MTL file, and CloseOpenFiles closes
 * whatever writers are still set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.IO;
using VMModelContainer;
using System.Windows;
using System.Globalization;
using ProductSettings;
using VWChecker;



namespace WriterFactory { 
    /// <summary>
    /// Only one OBJ writer is open at a time. The fields below carry paths, counters and settings
    /// from InitFilesAndData through every later call.
    /// </summary>
    public class CommonOBJWriterFactory : WriterFactoryInterface
    {
        private string _poiCsvFilePath;
        private string _initOutputFilePath;
        private string _outputFilePath;
        private StreamWriter _objStreamWriter;
        private StreamWriter _materialWriter;
        private double _unitScaleFactor;
        /// <summary>
        /// Vertices already written to the current OBJ file, starting from the count passed to
        /// InitFilesAndData. It is added to every face-local index when face lines are written.
        /// </summary>
        private int _wrtingVerticesCount;
        private int _wrtingNormalsCount;
        /// <summary>
        /// Invariant culture with a "." decimal separator, used for every number written, so
        /// coordinates never get a comma decimal from the machine's locale.
        /// </summary>
        private CultureInfo ci;
        private bool _isLicenseFull;
        /// <summary>
        /// Suffix of the latest rollover OBJ file; zero while writing to the first file.
        /// </summary>
        private int _separateObjFileCounter;
        private string _materialFilePath;

        //override
        public override int WriteMaterial(List<VMMaterial> iVmMaterialList)
        {
            // Each material is named by its list position (0, 1, 2 ...), which is what the usemtl
            // lines in WritePartToFile refer to through each face's materialIndex.
            for (int i = 0; i < iVmMaterialList.Count; i++)
            {
                _materialWriter.Write("\nnewmtl " + i);
                if (iVmMaterialList[i].AmbientColor != null)
                {
                    _materialWriter.Write("\nKa " + iVmMaterialList[i].AmbientColor.Red.ToString(ci) + " " + iVmMaterialList[i].AmbientColor.Green.ToString(ci) + " " + iVmMaterialList[i].AmbientColor.Blue.ToString(ci));
                }
                if (iVmMaterialList[i].DiffuseColor != null)
                {
                    _materialWriter.Write("\nKd " + iVmMaterialList[i].DiffuseColor.Red.ToString(ci) + " " + iVmMaterialList[i].DiffuseColor.Green.ToString(ci) + " " + iVmMaterialList[i].DiffuseColor.Blue.ToString(ci));
                }
                if (iVmMaterialList[i].SpecularColor != null)
                {
                    _materialWriter.Write("\nKs " + iVmMaterialList[i].SpecularColor.Red.ToString(ci) + " " + iVmMaterialList[i].SpecularColor.Green.ToString(ci) + " " + iVmMaterialList[i].SpecularColor.Blue.ToString(ci));
                }

                // Opacity comes from the diffuse alpha, so a material without DiffuseColor gets no
                // "d" line.
                if (iVmMaterialList[i].DiffuseColor != null)
                {
                    _materialWriter.Write("\nd " + iVmMaterialList[i].DiffuseColor.Alpha.ToString(ci));
                }
            }
            // The MTL file is finished here, so all materials must be in this one list; nothing
            // more can be written to this writer afterwards.
            _materialWriter.Close();

            return 1;
        }

        //override
        public override int InitFilesAndData(string iOutputFilePath, string rootNodeName, bool isLicenseFull, string iAppVersion, double iUnitScaleFactor, int iGlobalVerticesCount)
        {
            // The CSV shares the output's base name, so "house.obj" gives "house.csv".
            _poiCsvFilePath = Path.ChangeExtension( iOutputFilePath, ".csv");

            //set location of the "mtllib"
            _materialFilePath = Path.ChangeExtension( iOutputFilePath, ".mtl");
            // Spaces in the MTL file name become underscores because the mtllib line separates
            // names by spaces, so "my house.obj" gives "my_house.mtl".
            _materialFilePath = Path.Combine(Path.GetDirectoryName(_materialFilePath), Path.GetFileName(_materialFilePath).Replace(" ", "_"));
            _outputFilePath = iOutputFilePath;
            
            // The first path is kept so rollover files can be named from it after _outputFilePath
            // changes.
            _initOutputFilePath = iOutputFilePath;

            // .OBJ WRITER
            // ... write the header for the OBJ file
            // set new culture
            ci = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";

            _objStreamWriter = new StreamWriter(iOutputFilePath);
            _objStreamWriter.Write("# Examplesoft BIM Export\n");
            _objStreamWriter.Write("# Exported: " + DateTime.Now.ToString());
            _objStreamWriter.Write("\n# Version: " + iAppVersion);
            _objStreamWriter.Write("\n");
            // Only the file name is written, so a reader finds the MTL only if it stays in the
            // same directory as the OBJ.
            _objStreamWriter.Write("\n\nmtllib " + Path.GetFileName(_materialFilePath));


            _unitScaleFactor = iUnitScaleFactor;

            // Both running counts start at the given global vertex count rather than zero,
            // offsetting every index written to this first file.
            _wrtingVerticesCount = iGlobalVerticesCount;
            _wrtingNormalsCount = iGlobalVerticesCount;

            _isLicenseFull = isLicenseFull;


            if (CommonSettings.getSettings.PropCSVExport)
            {
                // The header is written first; in demo mode the next call overwrites the whole
                // file with the notice, and later CSV appends land after that notice.
                File.WriteAllText(_poiCsvFilePath, "Revit ID,Project Id, X, Y, Z,Code,Filename\n");

                if (!_isLicenseFull)  //no POI if in demo mode
                    File.WriteAllText(_poiCsvFilePath, "Property export is not available in the demo version\n");
            }

            _materialWriter = new StreamWriter(_materialFilePath);
            _materialWriter.Write("# Material Library");
            _materialWriter.Write("\n");

            // Rollover numbering restarts with each export.
            _separateObjFileCounter = 0;

            return 1;
        }

        //override
        public override int WritePartToFile(ref VMPart iPart)
        {
            if( true )
            {
                // The size check runs before a part is written, so a part's vertices and faces
                // always end up in the same file.
                _initSeperateOBJWriter();
            }

            // A part with no faces writes nothing, not even its group line.
            if (iPart.faceList.Count > 0)
            {

                try
                {
                    //has to be consisteent with the index,
                    _objStreamWriter.Write("\ng " + iPart.partName);

                    Matrix3D tTransformation;

                    for (int fCount = 0; fCount < iPart.faceList.Count; fCount++)
                    {
                        VMFace tVMFace;

                        // Faces of a merged part, or faces that already have indices, are used as
                        // they are. Any other face is converted to shared vertices and stored back
                        // into the list, so the part passed by ref keeps the converted face.
                        if (iPart.IsMerged || iPart.faceList[fCount].indices.Count > 0) //is sharemap
                        {
                            tVMFace = iPart.faceList[fCount];
                        }
                        else
                        {
                            tVMFace = new VMFace((VMFace)VMFace.ShareFaceVerticeMap(iPart.faceList[fCount]));
                            iPart.faceList[fCount] = tVMFace;
                        }

                        // Selects the MTL entry whose name is this face's material index.
                        _objStreamWriter.Write("\nusemtl " + tVMFace.materialIndex);

                        if (tVMFace.vertices.Count >= 1)
                        {
                            //copy;
                            foreach (Point3D tCuPoint3D in tVMFace.vertices)
                            {
                                Point3D localCuPoint3D = tCuPoint3D;

                                if (true)
                                {
                                    tTransformation = tVMFace.Transformation;
                                    localCuPoint3D = tTransformation.Transform(localCuPoint3D);

                                    if (!CommonSettings.getSettings.Y_Z_Flip)
                                    {

                                        // Each coordinate is scaled and narrowed to float, then
                                        // rounded to Accuracy digits. For example, with a factor
                                        // of 0.3048, X = 10 gives 3.048.
                                        localCuPoint3D.X = (float)(localCuPoint3D.X * _unitScaleFactor);

                                        localCuPoint3D.Y = (float)(localCuPoint3D.Y * _unitScaleFactor);

                                        localCuPoint3D.Z = (float)(localCuPoint3D.Z * _unitScaleFactor);


                                        _objStreamWriter.Write("\nv " + Math.Round(localCuPoint3D.X, CommonSettings.getSettings.Accuracy).ToString(ci) + " " + Math.Round(localCuPoint3D.Y, CommonSettings.getSettings.Accuracy).ToString(ci) + " " + Math.Round(localCuPoint3D.Z, CommonSettings.getSettings.Accuracy).ToString(ci));
                                    }
                                    else
                                    {
                                        localCuPoint3D.X = (float)(localCuPoint3D.X * _unitScaleFactor);

                                        localCuPoint3D.Y = (float)(localCuPoint3D.Y * _unitScaleFactor);

                                        localCuPoint3D.Z = (float)(localCuPoint3D.Z * _unitScaleFactor);

                                        // Y-up output writes (x, y, z) as (x, z, -y), so the point
                                        // (1, 2, 3) becomes "v 1 3 -2".
                                        _objStreamWriter.Write("\nv " + Math.Round(localCuPoint3D.X, CommonSettings.getSettings.Accuracy).ToString(ci) + " " + Math.Round(localCuPoint3D.Z, CommonSettings.getSettings.Accuracy).ToString(ci) + " " + Math.Round(-localCuPoint3D.Y, CommonSettings.getSettings.Accuracy).ToString(ci));
                                    }




                                }
                            }

                            if (CommonSettings.getSettings.Normals)
                            {
                                for (int gNormIndexCount = 0; gNormIndexCount < tVMFace.normals.Count; gNormIndexCount++)
                                {
                                    Point3D exportNormal = tVMFace.normals[gNormIndexCount];

                                    if (true)
                                    {
                                        // Starting from Identity leaves the offset row at zero and
                                        // M44 at one, so only the 3x3 part is set and translation
                                        // never moves a normal.
                                        Matrix3D normalMatrix = Matrix3D.Identity;
                                        Matrix3D originalMatrix = tVMFace.Transformation;

                                        //Cofactor matrix (inverse transpose)
                                        normalMatrix.M11 = (originalMatrix.M22 * originalMatrix.M33) - (originalMatrix.M23 * originalMatrix.M32);
                                        normalMatrix.M12 = (originalMatrix.M23 * originalMatrix.M31) - (originalMatrix.M21 * originalMatrix.M33);
                                        normalMatrix.M13 = (originalMatrix.M21 * originalMatrix.M32) - (originalMatrix.M22 * originalMatrix.M31);

                                        normalMatrix.M21 = (originalMatrix.M13 * originalMatrix.M32) - (originalMatrix.M12 * originalMatrix.M33);
                                        normalMatrix.M22 = (originalMatrix.M11 * originalMatrix.M33) - (originalMatrix.M13 * originalMatrix.M31);
                                        normalMatrix.M23 = (originalMatrix.M12 * originalMatrix.M31) - (originalMatrix.M11 * originalMatrix.M32);

                                        normalMatrix.M31 = (originalMatrix.M12 * originalMatrix.M23) - (originalMatrix.M13 * originalMatrix.M22);
                                        normalMatrix.M32 = (originalMatrix.M13 * originalMatrix.M21) - (originalMatrix.M11 * originalMatrix.M23);
                                        normalMatrix.M33 = (originalMatrix.M11 * originalMatrix.M22) - (originalMatrix.M12 * originalMatrix.M21);

                                        Point3D tranformedNormal = normalMatrix.Transform(exportNormal);
                                        if (CommonSettings.getSettings.Y_Z_Flip)
                                        {
                                            // Normals turn to Y-up with the points: (x, y, z) is
                                            // written as (x, z, -y).
                                            tranformedNormal = new Point3D(tranformedNormal.X, tranformedNormal.Z, -tranformedNormal.Y);
                                        }

                                        _objStreamWriter.Write("\nvn " + Math.Round(tranformedNormal.X, CommonSettings.getSettings.Accuracy).ToString(ci) + " " + Math.Round(tranformedNormal.Y, CommonSettings.getSettings.Accuracy).ToString(ci) + " " + Math.Round(tranformedNormal.Z, CommonSettings.getSettings.Accuracy).ToString(ci));
                                    }

                                }
                            }

                            // Indices come in triples, one triangle per step, so indices[i], [i+1]
                            // and [i+2] form one face line.
                            for (int i = 0; i < tVMFace.indices.Count; i = i + 3)
                            {
                                // A face without normals of its own, such as a textured one, gets
                                // plain face lines.
                                if (CommonSettings.getSettings.Normals && tVMFace.normals.Count > 0)
                                {
                                    // OBJ indices count from 1 across the whole file, so each
                                    // face-local index is offset by the vertices and normals
                                    // already written, plus one. After 8 vertices, local index 1
                                    // becomes 10.
                                    _objStreamWriter.Write(String.Format(ci, "\nf {0}//{1} {2}//{3} {4}//{5}", tVMFace.indices[i] + _wrtingVerticesCount + 1, tVMFace.normalIndices[i] + _wrtingNormalsCount + 1, tVMFace.indices[i + 1] + _wrtingVerticesCount + 1, tVMFace.normalIndices[i + 1] + _wrtingNormalsCount + 1, tVMFace.indices[i + 2] + _wrtingVerticesCount + 1, tVMFace.normalIndices[i + 2] + _wrtingNormalsCount + 1));
                                }
                                else
                                {
                                    _objStreamWriter.Write(String.Format(ci, "\nf {0} {1} {2}", tVMFace.indices[i] + _wrtingVerticesCount + 1, tVMFace.indices[i + 1] + _wrtingVerticesCount + 1, tVMFace.indices[i + 2] + _wrtingVerticesCount + 1));
                                }
                            }

                            if (CommonSettings.getSettings.Normals)
                            {
                                // The normal count grows only when vn lines were actually written,
                                // which keeps later normal indices in step with the file.
                                _wrtingNormalsCount += tVMFace.normals.Count;
                            }

                            // After this face, the next face's local index 0 maps past every
                            // vertex written so far.
                            _wrtingVerticesCount += tVMFace.vertices.Count;


                        }
                    }

                    // This flag stops a second write of the same part from converting its faces
                    // again. It is not reached when an exception is thrown.
                    iPart.IsMerged = true; //dont convert faces to facevertices anymore!

                }
                catch (Exception ex)
                {
                    // Errors are shown in a message box rather than rethrown. The method still
                    // returns 1, and any lines written before the failure stay in the file.
                    MessageBox.Show("Error during Revit Exporter: " + ex.Message.ToString() + "\r\n\nPlease check the installation guide", "Error");
                }


            }

            return 1;
        }

        //override
        public override int WritePropertyCSV(string iCsvText)
        {
            // Text is appended after the header (or after the demo notice) written by
            // InitFilesAndData.
            File.AppendAllText(_poiCsvFilePath, iCsvText);

            return 1;
        }

        private void _initSeperateOBJWriter()
        {
            // Rollover needs the SeparateOBJs setting and a full license. The size limit is in
            // megabytes, so a chunk size of 50 means more than 52,428,800 bytes.
            if (CommonSettings.getSettings.SeparateOBJs && _isLicenseFull && new FileInfo(_outputFilePath).Length > CommonSettings.getSettings.SeparateObjChunkSize * 1024d * 1024d)
            {
                _objStreamWriter.Close();

                _separateObjFileCounter++;

                // The numbered name is built from the first path, so "model.obj" rolls over to
                // "model_1.obj", then "model_2.obj".
                _outputFilePath = Path.Combine(Path.GetDirectoryName(_initOutputFilePath), Path.GetFileNameWithoutExtension(_initOutputFilePath)) + "_" + _separateObjFileCounter + ".obj";
                _objStreamWriter = new StreamWriter(_outputFilePath);

                //copy the code from above: initFilesAndData()
                _objStreamWriter.Write("# Examplesoft BIM Export\n");
                _objStreamWriter.Write("# Exported: " + DateTime.Now.ToString());
                // The version here comes from AppVersions, not from the value that was passed to
                // InitFilesAndData.
                _objStreamWriter.Write("\n# Version: " + AppVersions.getVersion("Version_Identifier"));
                _objStreamWriter.Write("\n");
                _objStreamWriter.Write("\n\nmtllib " + Path.GetFileName(_materialFilePath));

                //init number of VerticesCount
                _wrtingVerticesCount = 0;
                // Both counts reset to zero, not to the initial global count, because indices in
                // each new file start again at 1.
                _wrtingNormalsCount = 0;
            }
        }
        //override
        public override int CloseOpenFiles()
        {
            if (true)
            { 
                // The null checks let this run even when InitFilesAndData never opened the
                // writers.
                if (_objStreamWriter != null)
                    _objStreamWriter.Close();

                if (_materialWriter != null)
                    _materialWriter.Close();
            }
            return 1;
        }
    }
}
