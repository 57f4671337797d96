/*
 * Settings screen for the working-list parameters held in GlobalVariable.Params. Each time an
 * editor on the OCBrowser page closes, the matching value is parsed into m_WorkinglistParams. All
 * nine values are then written to WorkingListParameters.xml under SystemData\Common, and eight of
 * them are copied into GlobalVariable.Params. Showing the screen reloads the page, fills every
 * field from m_WorkinglistParams and writes the file, so the file exists after the first show even
 * with no edits.
 */
using System;
using Calleno.MMICommon;
using Calleno.MMICommon.MString;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using static Calleno.OpenCNC.Cnc;
using System.Windows.Forms;
using Calleno.MMICommon.Paths;
using System.IO;
using Calleno.MMICommon.Tools;
using System.Drawing;
using static Calleno.MMICommon.Tools.Disk;
using System.Xml;
using Calleno.MMICommon.Tools.File;

namespace Calleno.IPlugins
{
    public class Scr_WorkinglistParamSetting : ScreenBase
    {
        #region [Private Data Members]
        private OCBrowser m_OCBrowser;
        /// <summary>
        /// UpdateParamFileContent creates this same folder before it saves, so the directory for
        /// this path exists by the time of the write.
        /// </summary>
        private string M_WorkinglistParamXmlPath = Path.Combine(GlobalVariable.SystemData, "Common\\WorkingListParameters.xml");
        private WorkinglistManager m_manager = new WorkinglistManager();

        /// <summary>
        /// Read from GlobalVariable.Params when this screen is constructed; if a new object is
        /// later assigned to GlobalVariable.Params, this field does not see it.
        /// </summary>
        private WorkinglistParameters m_WorkinglistParams = GlobalVariable.Params;
        #endregion


        #region [Constructor] 
        public Scr_WorkinglistParamSetting()
        {
            Init();
        }
        #endregion

        #region [Protected Function] 
        protected override void On_Show()
        {
            // The order is: load the page, write the stored values into it, write the file from
            // the same values, then set focus.
            m_OCBrowser.LoadPage(Res.RePath(@"\Common\Appdata\WorkingListParamSetting.xml"), true);
            SetComponentValue();
            UpdateParamFileContent();
            SetChildFocus();
        }

        protected override void SetChildFocus()
        {
            m_OCBrowser.Focus();
        }
        #endregion


        #region [Private Function] 
        private void Init()
        {
            m_OCBrowser = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_OCBrowser);
            m_OCBrowser.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_OCBrowser.Location = new Point(0, 0);
            m_OCBrowser.Size = ReLayout.Size(800, 470);
            // The page is also loaded here, so it exists before the first On_Show; the
            // editor-close handler is attached only once, at construction.
            m_OCBrowser.LoadPage(Res.RePath(@"\Common\Appdata\WorkingListParamSetting.xml"), true);
            m_OCBrowser.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_OCBrowser_OnEditorClose);
            m_OCBrowser.Dock = DockStyle.Fill;
        }

        private void m_OCBrowser_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // Only TryParse writes nRowNum, and the value is read only when parsing succeeded.
            int nRowNum;
            switch (m_OCBrowser.FocusName)
            {
                // List values map to settings by string; for the yes/no lists only "1" means true,
                // so any other value, including an empty one, means false.
                case "ListInput_OpenDoubleStationSort":
                    if (m_OCBrowser.ComponentProperty["ListInput_OpenDoubleStationSort.Value"] == "1")
                    {
                        m_WorkinglistParams.bEnableDoubleWorkStationSort = true;
                    }
                    else
                    {
                        m_WorkinglistParams.bEnableDoubleWorkStationSort = false;
                    }
                    break;
                case "ListInput_PrefixOrSuffix":
                    // "1" selects prefix, "0" selects suffix and anything else selects Normal;
                    // SetComponentValue writes "2" for Normal, so all three values survive a round
                    // trip.
                    if (m_OCBrowser.ComponentProperty["ListInput_PrefixOrSuffix.Value"] == "1")
                    {
                        m_WorkinglistParams.ENCfileNameWay = EDoubleWorkStationFileName.WithPrefixName;
                    }
                    else if (m_OCBrowser.ComponentProperty["ListInput_PrefixOrSuffix.Value"] == "0")
                    {
                        m_WorkinglistParams.ENCfileNameWay = EDoubleWorkStationFileName.WithSuffixName;
                    }
                    else
                    {
                        m_WorkinglistParams.ENCfileNameWay = EDoubleWorkStationFileName.Normal;
                    }
                    break;
                case "Inp_FrontFaceFixName":
                    // Names are stored exactly as typed, with no trimming or check; an empty entry
                    // stores an empty string.
                    m_WorkinglistParams.szFrontFaceFixName = m_OCBrowser.ComponentProperty["Inp_FrontFaceFixName.Value"].ToString();
                    break;
                case "Inp_BackFaceFixName":
                    m_WorkinglistParams.szBackFaceFixName = m_OCBrowser.ComponentProperty["Inp_BackFaceFixName.Value"].ToString();
                    break;
                case "ListInput_SendFileWhileGetList":
                    if (m_OCBrowser.ComponentProperty["ListInput_SendFileWhileGetList.Value"] == "1")
                    {
                        m_WorkinglistParams.bEnableSendFileWhileOutputList = true;
                    }
                    else
                    {
                        m_WorkinglistParams.bEnableSendFileWhileOutputList = false;
                    }
                    break;
                case "Input_WorkinglistFileName":
                    m_WorkinglistParams.szWorkinglistFileName = m_OCBrowser.ComponentProperty["Input_WorkinglistFileName.Value"].ToString();
                    break;
                case "ListInput_LoadFileType":
                    // Only "1" selects LoadFromXml; every other value selects LoadFromLabelAndNC.
                    if (m_OCBrowser.ComponentProperty["ListInput_LoadFileType.Value"] == "1")
                    {
                        m_WorkinglistParams.EListFileType = ELoadFileType.LoadFromXml;
                    }
                    else
                    {
                        m_WorkinglistParams.EListFileType = ELoadFileType.LoadFromLabelAndNC;
                    }
                    break;
                case "Input_PanelListRowNum":
                    // An empty or non-numeric entry keeps the number it had.
                    if (Int32.TryParse(m_OCBrowser.ComponentProperty["Input_PanelListRowNum.Value"], out nRowNum))
                        m_WorkinglistParams.nPanelRowNum = nRowNum;
                    break;
                case "Input_LabelListRowNum":
                    // TryParse also accepts a sign, so 0 or a negative count such as -5 is stored
                    // as it is; no range is applied.
                    if (Int32.TryParse(m_OCBrowser.ComponentProperty["Input_LabelListRowNum.Value"], out nRowNum))
                        m_WorkinglistParams.nLabelRowNum = nRowNum;
                    break;
            }
            // These run after every editor close, including editors not named in the switch, so
            // the file is rewritten and the globals refreshed each time.
            UpdateParamFileContent();
            UpdateParamNoNeedToRestartCNC();
        }

        private void UpdateParamFileContent()
        {
            // Each name must match a public property of WorkinglistParameters. GetProperty returns
            // null for an unknown name, and ToString fails on a null property value, so either
            // case makes this method throw before anything is saved.
            string[] ParamName = new string[]
            { 
                "bEnableDoubleWorkStationSort",
                "ENCfileNameWay",
                "szFrontFaceFixName",
                "szBackFaceFixName",
 
                "bEnableSendFileWhileOutputList",
                "szWorkinglistFileName",
                "EListFileType",
                "nPanelRowNum",
                "nLabelRowNum",
            };
            string szCommonFolderPath = GlobalVariable.SystemData + "\\" + "Common";
            // Creates SystemData\Common when it is missing, so Save below has a directory to write
            // into.
            if (!Dir.Exist(szCommonFolderPath, true))
            {
                Dir.CheckAndCreate(szCommonFolderPath);
            }
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement rootElement = xmlDoc.CreateElement("WorkinglistParameters");
            xmlDoc.AppendChild(rootElement);
            for (int i = 0; i < ParamName.Length; i++)
            {
                // Values are written as ToString text: a bool gives "True" or "False", an enum
                // gives its member name such as WithPrefixName, and an int gives its digits such
                // as "12".
                string value = m_WorkinglistParams.GetType().GetProperty(ParamName[i]).GetValue(m_WorkinglistParams, null).ToString();
                m_manager.CreateXmlElement(ref xmlDoc, ref rootElement, ParamName[i], value);

            }
            // Save rewrites the whole file from the current values; nothing is merged with earlier
            // content.
            xmlDoc.Save(M_WorkinglistParamXmlPath);

        }

        /// <summary>
        /// Copies eight fields into the shared parameters; UpdateParamFileContent saves
        /// szWorkinglistFileName to the file, but this method does not copy it.
        /// </summary>
        private void UpdateParamNoNeedToRestartCNC()
        {
            GlobalVariable.Params.bEnableDoubleWorkStationSort = m_WorkinglistParams.bEnableDoubleWorkStationSort;
            GlobalVariable.Params.ENCfileNameWay = m_WorkinglistParams.ENCfileNameWay;
            GlobalVariable.Params.szBackFaceFixName = m_WorkinglistParams.szBackFaceFixName;
            GlobalVariable.Params.szFrontFaceFixName = m_WorkinglistParams.szFrontFaceFixName;

            GlobalVariable.Params.bEnableSendFileWhileOutputList = m_WorkinglistParams.bEnableSendFileWhileOutputList;
            GlobalVariable.Params.EListFileType = m_WorkinglistParams.EListFileType;
            GlobalVariable.Params.nPanelRowNum = m_WorkinglistParams.nPanelRowNum;
            GlobalVariable.Params.nLabelRowNum = m_WorkinglistParams.nLabelRowNum;
        }

        private void SetComponentValue()
        {
            // These mappings reverse the editor-close switch, so a value that is shown and then
            // closed unchanged keeps its setting.
            if (m_WorkinglistParams.bEnableDoubleWorkStationSort)
            {
                m_OCBrowser.ComponentValue["ListInput_OpenDoubleStationSort"] = "1";
            }
            else
            {
                m_OCBrowser.ComponentValue["ListInput_OpenDoubleStationSort"] = "0";
            }
            if (m_WorkinglistParams.ENCfileNameWay == EDoubleWorkStationFileName.WithPrefixName)
            {
                m_OCBrowser.ComponentValue["ListInput_PrefixOrSuffix"] = "1";
            }
            else if (m_WorkinglistParams.ENCfileNameWay == EDoubleWorkStationFileName.WithSuffixName)
            {
                m_OCBrowser.ComponentValue["ListInput_PrefixOrSuffix"] = "0";
            }
            else
            {
                m_OCBrowser.ComponentValue["ListInput_PrefixOrSuffix"] = "2";
            }
            m_OCBrowser.ComponentValue["Inp_FrontFaceFixName"] = m_WorkinglistParams.szFrontFaceFixName;
            m_OCBrowser.ComponentValue["Inp_BackFaceFixName"] = m_WorkinglistParams.szBackFaceFixName;

            if (m_WorkinglistParams.bEnableSendFileWhileOutputList)
            {
                m_OCBrowser.ComponentValue["ListInput_SendFileWhileGetList"] = "1";
            }
            else
            {
                m_OCBrowser.ComponentValue["ListInput_SendFileWhileGetList"] = "0";
            }
            m_OCBrowser.ComponentValue["Input_WorkinglistFileName"] = m_WorkinglistParams.szWorkinglistFileName;
            if (m_WorkinglistParams.EListFileType == ELoadFileType.LoadFromXml)
            {
                m_OCBrowser.ComponentValue["ListInput_LoadFileType"] = "1";
            }
            else
            {
                m_OCBrowser.ComponentValue["ListInput_LoadFileType"] = "0";
            }
            // Row counts are shown as decimal text, which the close handler parses back with
            // TryParse.
            m_OCBrowser.ComponentValue["Input_PanelListRowNum"] = m_WorkinglistParams.nPanelRowNum.ToString();
            m_OCBrowser.ComponentValue["Input_LabelListRowNum"] = m_WorkinglistParams.nLabelRowNum.ToString();
        }
        #endregion


        #region [Public Function] 
        #endregion

        #region [Event Management]
        #endregion
    }
}
