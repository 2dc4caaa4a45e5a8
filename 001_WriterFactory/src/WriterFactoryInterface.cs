using System.Collections.Generic;
using VMModelContainer;

namespace WriterFactory
{
    /// <summary>
    /// What every model writer does, in the order the exporters call it: InitFilesAndData,
    /// OpenTreeNode, WritePartToFile per part, CloseTreeNode, WriteMaterial, SaveFile,
    /// CloseOpenFiles. A format without tree nodes or cameras keeps the base's, which do nothing.
    /// </summary>
    public abstract class WriterFactoryInterface
    {
        public string FilePath;
        public CommonFiles.ProductInfocs.ProductName OutputType;
        public string m_ProgressMessage;
        public string m_SaveMessage;
        public string m_SaveMessageCaption;

        public abstract int InitFilesAndData(string iOutputFilePath, string rootNodeName, bool isLicenseFull, string iAppVersion, double iUnitScaleFactor, int iGlobalVerticesCount);

        public abstract int WritePartToFile(ref VMPart iPart);

        public abstract int WriteMaterial(List<VMMaterial> iVmMaterialList);

        public abstract int WritePropertyCSV(string iCsvText);

        public abstract int CloseOpenFiles();

        public virtual int OpenTreeNode(string iNodeName)
        {
            return 1;
        }

        public virtual int CloseTreeNode()
        {
            return 1;
        }

        public virtual int SaveFile(bool iShowProgress, bool iShowSaveMessage, List<BaseCamera> iCameras)
        {
            return 1;
        }
    }
}
