/*
 * Holds the working-list settings, read once in the constructor from
 * Common\WorkingListParameters.xml under GlobalVariable.SystemData. Each setting is the "Value"
 * attribute of a named element under the root "WorkinglistParameters", read through
 * WorkinglistManager.GetAttributeValue. When that file is missing, only the row counts and list
 * file type get machine-dependent defaults; every other field keeps its initializer. The list file
 * path is derived once, from the work folder and the configured file name.
 */
using System;
using System.IO;
using System.Xml;
using Calleno.MMICommon;
using static Calleno.OpenCNC.Cnc;

namespace Calleno.IPlugins
{
    /// <summary>
    /// All values are fixed at construction; setters change only this instance and write nothing
    /// back to the XML file.
    /// </summary>
    public class WorkinglistParameters
    {
        #region Fixed Variable
        private const string DEFAULTWorkingListName = "NClist.xml";
        #endregion

        #region Private Variable
        /// <summary>
        /// 是否啟用雙料優化。
        /// </summary>
        private bool m_bEnableDoubleWorkStationSort = false;

        /// <summary>
        /// 雙料分割後的NC檔名產生方式。
        /// </summary>
        private EDoubleWorkStationFileName m_ENCfileNameWay = EDoubleWorkStationFileName.Normal;

        /// <summary>
        /// 正面檔名固定部分。
        /// </summary>
        private string m_szFrontFaceFixName = "";

        /// <summary>
        /// 背面檔名固定部分。
        /// </summary>
        private string m_szBackFaceFixName = "";

        /// <summary>
        /// 是否更新工作清單時，直接送出檔案到加工機。
        /// </summary>
        private bool m_bEnableSendFileWhileOutputList = false;

        /// <summary>
        /// 工作清單檔名。由參數指定之檔名，通常不含路徑資訊。預設為NClist.xml。
        /// </summary>
        private string m_szWorkinglistFileName = DEFAULTWorkingListName;

        /// <summary>
        /// 工作資料夾路徑。GncWorkPath。
        /// </summary>
        private string m_szWorkingListFolder = GlobalVariable.GncWorkPath;

        /// <summary>
        /// 工作清單路徑。。
        /// </summary>
        private string m_szWorkinglistFilePath = string.Empty;

        /// <summary>
        /// 工作清單檔案類型。
        /// </summary>
        private ELoadFileType m_EListFileType;

        /// <summary>
        /// 工作清單檔案列數
        /// </summary>
        private int m_nPanelRowNum;

        /// <summary>
        /// 標籤檔案列數
        /// </summary>
        private int m_nLabelRowNum;
        #endregion

        #region Public Variable
        /// <summary>
        /// 是否啟用雙料優化。
        /// </summary>
        public bool bEnableDoubleWorkStationSort
        {
            get
            {
                return m_bEnableDoubleWorkStationSort;
            }
            set
            {
                m_bEnableDoubleWorkStationSort = value;
            }
        }

        /// <summary>
        /// 雙料分割後的NC檔名產生方式。
        /// </summary>
        public EDoubleWorkStationFileName ENCfileNameWay
        {
            get
            {
                return m_ENCfileNameWay;
            }
            set
            {
                m_ENCfileNameWay = value;
            }
        }

        /// <summary>
        /// 正面檔名固定部分。
        /// </summary>
        public string szFrontFaceFixName
        {
            get
            {
                // The raw value is stored untrimmed and trimmed on every read, so surrounding
                // spaces from the XML never reach file-name building.
                return m_szFrontFaceFixName.Trim();
            }
            set
            {
                m_szFrontFaceFixName = value;
            }
        }

        /// <summary>
        /// 背面檔名固定部分。
        /// </summary>
        public string szBackFaceFixName
        {
            get
            {
                return m_szBackFaceFixName.Trim();
            }
            set
            {
                m_szBackFaceFixName = value;
            }
        }

        /// <summary>
        /// 是否更新工作清單時，直接送出檔案到加工機。
        /// </summary>
        public bool bEnableSendFileWhileOutputList
        {
            get
            {
                return m_bEnableSendFileWhileOutputList;
            }
            set
            {
                m_bEnableSendFileWhileOutputList = value;
            }
        }

        /// <summary>
        /// 工作清單檔名。由參數指定之檔名，通常不含路徑資訊。預設為NClist.xml。
        /// </summary>
        public string szWorkinglistFileName
        {
            get
            {
                // Trimmed on read, like the face names; an empty value from the XML never gets
                // here, because loading keeps the default in that case.
                return m_szWorkinglistFileName.Trim();
            }
            set
            {
                m_szWorkinglistFileName = value;
            }
        }

        /// <summary>
        /// 工作清單檔案路徑。
        /// </summary>
        public string szWorkinglistFilePath
        {
            // Read-only and computed only during loading, so later changes to
            // szWorkinglistFileName do not update this path.
            get
            {
                return m_szWorkinglistFilePath;
            }
        }

        /// <summary>
        /// 工作清單檔案類型。
        /// </summary>
        public ELoadFileType EListFileType
        {
            get
            {
                return m_EListFileType;
            }
            set
            {
                m_EListFileType = value;
            }
        }

        /// <summary>
        /// 工作清單檔案列數
        /// </summary>
        public int nPanelRowNum
        {
            get
            {
                return m_nPanelRowNum;
            }
            set
            {
                m_nPanelRowNum = value;
            }
        }

        /// <summary>
        /// 標籤檔案列數
        /// </summary>
        public int nLabelRowNum
        {
            get
            {
                return m_nLabelRowNum;
            }
            set
            {
                m_nLabelRowNum = value;
            }
        }
        #endregion

        #region Constructor
        public WorkinglistParameters()
        {
            LoadParameters();
        }
        #endregion

        #region Private Method
        /// <summary>
        /// 从指定路径读取参数。
        /// </summary>
        private void LoadParameters()
        {
            // Set to the default name first, so the early return for a missing parameter file
            // still leaves a usable path, e.g. GncWorkPath\NClist.xml.
            m_szWorkinglistFilePath = Path.Combine(m_szWorkingListFolder, DEFAULTWorkingListName);
            string szValue;
            // The manager is created here only to read attribute values from the parameter
            // document.
            Calleno.IPlugins.WorkinglistManager workingListManager = new Calleno.IPlugins.WorkinglistManager();
            XmlDocument WorkinglistParaDoc = new XmlDocument();
            string szParametersPath = Path.Combine(GlobalVariable.SystemData, @"Common\WorkingListParameters.xml");

            // Without a parameter file, only the row counts and list type get defaults; the other
            // settings stay at their field initializers.
            if (!File.Exists(szParametersPath))
            {
                CheckIfNeedToSetDefaultParamValue();
                return;
            }

            WorkinglistParaDoc.Load(szParametersPath);
            // Every setting below is looked up under this root element, by element name with a
            // "Value" attribute.
            XmlNode rootNode = WorkinglistParaDoc.SelectSingleNode("WorkinglistParameters");

            szValue = workingListManager.GetAttributeValue(rootNode, "bEnableDoubleWorkStationSort", "Value");
            // Only text that Str.Equ matches to "true" enables the feature; any other text gives
            // false.
            if (Calleno.MMICommon.Tools.Str.Equ(szValue, "true", true))
                m_bEnableDoubleWorkStationSort = true;
            else
                m_bEnableDoubleWorkStationSort = false;

            szValue = workingListManager.GetAttributeValue(rootNode, "ENCfileNameWay", "Value");
            // An exact, case-sensitive match picks a suffix or prefix naming; any other text,
            // including empty, falls back to Normal.
            if (szValue == "WithSuffixName")
                m_ENCfileNameWay = EDoubleWorkStationFileName.WithSuffixName;
            else if (szValue == "WithPrefixName")
                m_ENCfileNameWay = EDoubleWorkStationFileName.WithPrefixName;
            else
                m_ENCfileNameWay = EDoubleWorkStationFileName.Normal;

            m_szFrontFaceFixName = workingListManager.GetAttributeValue(rootNode, "szFrontFaceFixName", "Value");
            m_szBackFaceFixName = workingListManager.GetAttributeValue(rootNode, "szBackFaceFixName", "Value");

            szValue = workingListManager.GetAttributeValue(rootNode, "bEnableSendFileWhileOutputList", "Value");
            if (Calleno.MMICommon.Tools.Str.Equ(szValue, "true", true))
                m_bEnableSendFileWhileOutputList = true;
            else
                m_bEnableSendFileWhileOutputList = false;

            szValue = workingListManager.GetAttributeValue(rootNode, "szWorkinglistFileName", "Value");
            // An empty value keeps the default "NClist.xml" rather than producing a path that ends
            // at the folder.
            if (szValue != "")
            {
                m_szWorkinglistFileName = szValue;
            }

            // The path is rebuilt after the name is known, e.g. a value "A.xml" gives
            // GncWorkPath\A.xml.
            m_szWorkinglistFilePath = Path.Combine(m_szWorkingListFolder, m_szWorkinglistFileName);

            szValue = workingListManager.GetAttributeValue(rootNode, "EListFileType", "Value");
            // Empty or "LoadFromLabelAndNC" selects label-and-NC loading; any other text, even a
            // misspelling, selects XML loading.
            if (szValue == "" || szValue == "LoadFromLabelAndNC")
                m_EListFileType = ELoadFileType.LoadFromLabelAndNC;
            else
                m_EListFileType = ELoadFileType.LoadFromXml;


            // When the file exists but this value is empty, the count stays at the int default of
            // 0, because the machine defaults are applied only for a missing file.
            szValue = workingListManager.GetAttributeValue(rootNode, "nPanelRowNum", "Value");
            if (szValue != "")
            {
                // Non-numeric text makes int.Parse throw FormatException, which propagates out of
                // the constructor.
                m_nPanelRowNum = int.Parse(workingListManager.GetAttributeValue(rootNode, "nPanelRowNum", "Value"));
            }

            szValue = workingListManager.GetAttributeValue(rootNode, "nLabelRowNum", "Value");
            if (szValue != "")
            {
                // As for the panel count: empty leaves 0, and non-numeric text throws.
                m_nLabelRowNum = int.Parse(workingListManager.GetAttributeValue(rootNode, "nLabelRowNum", "Value"));
            }
        }

        /// <summary>
        /// Reached only when the parameter file is absent.
        /// </summary>
        private void CheckIfNeedToSetDefaultParamValue()
        {
            // A machine option of "Print" gives 8 panel rows, 8 label rows and XML loading; any
            // other machine gives 6 panel rows, 5 label rows and label-and-NC loading.
            if (Calleno.MMICommon.Tools.Str.Equ(OptionProtect.Machine, "Print", true))
            {
                nPanelRowNum = 8;
                nLabelRowNum = 8;
                EListFileType = ELoadFileType.LoadFromXml;
            }
            else
            {
                nPanelRowNum = 6;
                nLabelRowNum = 5;
                EListFileType = ELoadFileType.LoadFromLabelAndNC;
            }
        }
        #endregion
    }
}
