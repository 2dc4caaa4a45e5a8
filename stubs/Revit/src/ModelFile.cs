// Stand-in for Revit's own document storage: reads a document from a small plain-text model file.
//
// One statement a line; words are split on blanks, a word in double quotes may hold blanks, and a
// line starting with # is a comment. Ids are whole numbers, numbers use a '.' decimal point.
//
// path "<file>"                                  the document's PathName (default: the model file)
// material <id> "<name>" <red> <green> <blue> <transparency> <shininess> ["<texture file>"]
//                                                colour 0-255, transparency 0-100; a texture file
//                                                (relative to the model file) gives the material an
//                                                appearance asset whose bitmap names it
// element <id> "<name>" "<category>"             a model element; what follows belongs to it
//   parameter "<name>" double <value> "<display>"  or: integer <value>, yesno <0|1>,
//                                                string "<text>", elementid <id>, none
//   instance <x> <y> <z>                         its meshes lie in an instance moved by (x, y, z)
//   link "<model file>" <x> <y> <z>              a linked model, moved by (x, y, z)
//   rpc                                          an RPC element: its meshes come through
//                                                get_Geometry, not OnPolymesh
//   mesh <material id> <AtEachPoint|OnEachFacet|OnePerFace>    a mesh; material -1: none
//   point <x> <y> <z>, facet <a> <b> <c>, normal <x> <y> <z>, uv <u> <v>    of the last mesh
// view <id> "<name>" [template] [noprint] [active]   a 3D view
// select <id> ...                                the selection
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    internal static class ModelFile
    {
        private const int AssetIdBase = 1000000;

        internal static Document Read(string modelPath)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(modelPath));
            Document document = new Document { PathName = Path.GetFullPath(modelPath) };
            Element element = null;
            MeshData mesh = null;
            int lineNumber = 0;
            foreach (string line in File.ReadAllLines(modelPath))
            {
                lineNumber++;
                List<string> words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>().Select(match => match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value).ToList();
                if (words.Count == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    switch (words[0])
                    {
                        case "path":
                            document.PathName = words[1];
                            break;
                        case "material":
                            Material material = new Material { Id = Id(words[1]), Name = words[2], Color = new Color(byte.Parse(words[3]), byte.Parse(words[4]), byte.Parse(words[5])), Transparency = int.Parse(words[6]), Shininess = int.Parse(words[7]) };
                            if (words.Count > 8)
                            {
                                AppearanceAssetElement asset = new AppearanceAssetElement { Id = new ElementId(AssetIdBase + material.Id.IntegerValue), Name = material.Name, TexturePath = Path.Combine(folder, words[8]) };
                                material.AppearanceAssetId = asset.Id;
                                Add(document, asset);
                            }
                            Add(document, material);
                            break;
                        case "element":
                            element = new Element { Id = Id(words[1]), Name = words[2], Category = new Category { Name = words[3] } };
                            Add(document, element);
                            document.ModelElements.Add(element);
                            break;
                        case "parameter":
                            element.Parameters.Add(ReadParameter(words));
                            break;
                        case "instance":
                            element.InstanceTransform = Transform.CreateTranslation(Point(words, 1));
                            break;
                        case "link":
                            element.LinkDocument = Read(Path.Combine(folder, words[1]));
                            element.LinkTransform = Transform.CreateTranslation(Point(words, 2));
                            break;
                        case "rpc":
                            element.IsRpc = true;
                            break;
                        case "mesh":
                            mesh = new MeshData { MaterialId = Id(words[1]), Distribution = (DistributionOfNormals)Enum.Parse(typeof(DistributionOfNormals), words[2]) };
                            element.Meshes.Add(mesh);
                            break;
                        case "point":
                            mesh.Points.Add(Point(words, 1));
                            break;
                        case "facet":
                            mesh.Facets.Add(new PolymeshFacet(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3])));
                            break;
                        case "normal":
                            mesh.Normals.Add(Point(words, 1));
                            break;
                        case "uv":
                            mesh.UVs.Add(new UV(Number(words[1]), Number(words[2])));
                            break;
                        case "view":
                            View3D view = new View3D { Id = Id(words[1]), Name = words[2], IsTemplate = words.Contains("template"), CanBePrinted = !words.Contains("noprint") };
                            Add(document, view);
                            if (words.Contains("active"))
                            {
                                document.ActiveView = view;
                            }
                            break;
                        case "select":
                            document.Selection.AddRange(words.Skip(1).Select(Id));
                            break;
                        default:
                            throw new FormatException("unknown statement '" + words[0] + "'");
                    }
                }
                catch (Exception error) when (error is FormatException || error is ArgumentException || error is IndexOutOfRangeException || error is NullReferenceException)
                {
                    throw new FormatException(modelPath + ":" + lineNumber + ": " + error.Message, error);
                }
            }
            return document;
        }

        private static Parameter ReadParameter(List<string> words)
        {
            Parameter parameter = new Parameter { Definition = new Definition { Name = words[1], ParameterType = ParameterType.Text } };
            switch (words[2])
            {
                case "double":
                    parameter.StorageType = StorageType.Double;
                    parameter.Definition.ParameterType = ParameterType.Length;
                    parameter.Value = Number(words[3]);
                    parameter.DisplayValue = words[4];
                    break;
                case "integer":
                case "yesno":
                    parameter.StorageType = StorageType.Integer;
                    parameter.Definition.ParameterType = words[2] == "yesno" ? ParameterType.YesNo : ParameterType.Integer;
                    parameter.Value = int.Parse(words[3]);
                    break;
                case "string":
                    parameter.StorageType = StorageType.String;
                    parameter.Value = words[3];
                    break;
                case "elementid":
                    parameter.StorageType = StorageType.ElementId;
                    parameter.Value = Id(words[3]);
                    break;
                case "none":
                    parameter.StorageType = StorageType.None;
                    break;
                default:
                    throw new FormatException("unknown parameter type '" + words[2] + "'");
            }
            return parameter;
        }

        private static void Add(Document document, Element element)
        {
            element.Document = document;
            document.Elements.Add(element.Id, element);
        }

        private static ElementId Id(string word)
        {
            return new ElementId(int.Parse(word, CultureInfo.InvariantCulture));
        }

        private static double Number(string word)
        {
            return double.Parse(word, CultureInfo.InvariantCulture);
        }

        private static XYZ Point(List<string> words, int first)
        {
            return new XYZ(Number(words[first]), Number(words[first + 1]), Number(words[first + 2]));
        }
    }
}
