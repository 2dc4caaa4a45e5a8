using System.Collections.Generic;

namespace VMModelContainer
{
    public partial class VMPart
    {
        /// <summary>
        /// An empty part; it counts as single-material until AddFace sees two materials.
        /// </summary>
        public VMPart(string name)
        {
            partName = name;
            faceList = new List<VMFace>();
            lineList = new List<VMLine>();
            partMaterial = new VMMaterial();
            vmMaterialOffSet = new List<VMMaterialOffSet>();
            faceMaterialList = new List<VMMaterial>();
            materialIndicesForPDF = new List<int>();
            IsSameMaterial = true;
        }

        /// <summary>
        /// A copy with lists of its own, so clearing the copy's faceList leaves the original's.
        /// </summary>
        public VMPart(VMPart part)
        {
            partName = part.partName;
            faceList = new List<VMFace>(part.faceList);
            lineList = new List<VMLine>(part.lineList);
            partMaterial = part.partMaterial;
            vmMaterialOffSet = new List<VMMaterialOffSet>(part.vmMaterialOffSet);
            faceMaterialList = new List<VMMaterial>(part.faceMaterialList);
            materialIndicesForPDF = new List<int>(part.materialIndicesForPDF);
            PropertyList = part.PropertyList;
            IsSameMaterial = part.IsSameMaterial;
            IsMerged = part.IsMerged;
            HaveTexture = part.HaveTexture;
            Transformation = part.Transformation;
        }
    }
}
