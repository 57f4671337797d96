/*
 * Binds an OCBrowser page to the shared GlobalVariable.FileServerList through component properties
 * named like Inp_ServerIP_2.Value, where the number is the list index plus one. Showing the screen
 * copies the list and the transfer flag into those fields, then hides the rows above the chosen
 * count. Closing the count editor applies that visibility again. Saving rebuilds the XML file from
 * the counted rows and reloads the list. Loading appends to the list, so the list must be cleared
 * before each reload.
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
using File = System.IO.File;
using Tools = Calleno.MMICommon.Tools;

namespace Calleno.IPlugins
{
    /// <summary>
    /// Screen for up to five remote machines used in machine-to-machine file transfer. It loads
    /// FileServerConfig.xml into GlobalVariable.FileServerList at construction, and writes it
    /// back, and loads it again, when the save action runs.
    /// </summary>
    public class Scr_FileServerSetting : ScreenBase
    {
        #region [Private Data Members]
        private OCBrowser m_OCBrowser;
        /// <summary>
        /// UpdateServerConfigFile writes this file and LoadConfigFileToGetServerSettingInfo reads
        /// it; SystemData is read once, when the screen is constructed.
        /// </summary>
        private string m_FileServerConfigPath = GlobalVariable.SystemData + "\\Common\\FileServerConfig.xml";
       
        #endregion

        #region [Constructor] 
        public Scr_FileServerSetting()
        {
            Init();
        }
        #endregion

        #region [Protected Function] 
        protected override void On_Show()
        {
            // The fields are filled first, so the count property that the visibility step reads
            // holds the list's size and not an old page value.
            UpdateServerSettingInfoOnScreen();
            UpdateVisiblePropertyFromTotalServerNum();
            m_OCBrowser.Focus();
        }
        #endregion

        #region [Private Function] 
        /// <summary>
        /// The editor-close handler is attached before the page loads. The config is read last, and
        /// its values reach the fields only when On_Show runs.
        /// </summary>
        private void Init()
        {
            m_OCBrowser = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_OCBrowser);
            m_OCBrowser.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_OCBrowser.Location = new Point(0, 0);
            m_OCBrowser.Size = ReLayout.Size(800, 470);
            m_OCBrowser.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_OCBrowser_OnEditorClose);
            m_OCBrowser.LoadPage(Res.RePath(@"\Common\Appdata\FileServerSetting.xml"), true);
            m_OCBrowser.Dock = DockStyle.Fill;

            InitFenuActionDic();
            // Runs once for each screen instance and appends to the static list.
            LoadConfigFileToGetServerSettingInfo();
            
        }

        private void InitFenuActionDic()
        {
            // Registers the save method under the name DoSaveFileServerSettingInfo; the action is
            // looked up by that string.
            this.AddAction("DoSaveFileServerSettingInfo", new DoActionHandler(this.DoSaveFileServerSettingInfo));
        }

        private void DoSaveFileServerSettingInfo(object sender, EventArgs e)
        {
            // The success message appears only after the file is written and reloaded; an
            // exception from saving skips it.
            UpdateServerConfigFile();
            ShowMessageBox.Show(ResMap.Lookup("MMI::SaveFileServerSucceed::Succeed"), "Succeed");

        }

        private void m_OCBrowser_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // Only the server-count editor triggers work here; edits to single server fields stay
            // in the page until the save action reads them.
            switch (m_OCBrowser.FocusName)
            {
                case @"ListInput_TotalServerAmount":
                    UpdateVisiblePropertyFromTotalServerNum();
                    break;
            }
        }

        /// <summary>
        /// Called when the list is empty. It adds one placeholder server and turns the transfer
        /// flag off, so an absent or empty config file still shows one row. The placeholder exists
        /// only in memory until the save action writes it.
        /// </summary>
        private void AddDefaultServerSetting()
        {
            string ServerName = "Machine Name";
            string ServerIP = "Machine IP";
            string FolderName = "Folder name";
            string FileNameRule = ".nc";
            string DstPath = "\\DiskA\\OpenCnc\\Ncfiles";

            GlobalVariable.bEnableM2MTransferFile = false; 

            RemoteFileServer serverInfo = new RemoteFileServer(ServerName,ServerIP,FolderName,FileNameRule,DstPath);
            GlobalVariable.FileServerList.Add(serverInfo);
        }

        /// <summary>
        /// Writes the M2MTransfer flag and then servers 1..N, taking N from the count field. Fields
        /// past N are not saved. The saved file is loaded again into FileServerList and the flag,
        /// so transfers and the next On_Show use the new values.
        /// </summary>
        private void UpdateServerConfigFile()
        {
            int TotalServerInt = Int32.Parse(m_OCBrowser.ComponentProperty["ListInput_TotalServerAmount.Value"]);

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement rootElement = xmlDoc.CreateElement("FileServerConfig");
            xmlDoc.AppendChild(rootElement);

            XmlElement M2MTransferElement = xmlDoc.CreateElement("M2MTransfer");
            string M2MTransferVal = m_OCBrowser.ComponentProperty["ListInput_FileServerState.Value"];
            // Only the list value "1" enables transfer; any other value, including an empty one,
            // writes false.
            if (M2MTransferVal == "1")
            {
                M2MTransferElement.SetAttribute("Enable", "true");
            }
            else
            {
                M2MTransferElement.SetAttribute("Enable", "false");
            }
            rootElement.AppendChild(M2MTransferElement);

            for (int i = 1; i <= TotalServerInt; ++i)
            {
                string ServerName = m_OCBrowser.ComponentProperty["Inp_ServerName_" + i + ".Value"];
                string ServerIP = m_OCBrowser.ComponentProperty["Inp_ServerIP_" + i + ".Value"];
                string FolderName = m_OCBrowser.ComponentProperty["Inp_FolderName_" + i + ".Value"];
                string FileNameRule = m_OCBrowser.ComponentProperty["Inp_FileNameRule_" + i + ".Value"];
                string DstPath = m_OCBrowser.ComponentProperty["Inp_DstPath_" + i + ".Value"];

                // Each server becomes a FileServer element with a Name attribute and four
                // children, MachineIP, FolderName, FileNameRule and DstPath, each storing its text
                // in a Value attribute; the loader reads the same layout.
                XmlElement fileServerElement = xmlDoc.CreateElement("FileServer");
                fileServerElement.SetAttribute("Name", ServerName);
                rootElement.AppendChild(fileServerElement);

                XmlElement MachineIPElement = xmlDoc.CreateElement("MachineIP");
                MachineIPElement.SetAttribute("Value", ServerIP);
                fileServerElement.AppendChild(MachineIPElement);

                XmlElement FolderNameElement = xmlDoc.CreateElement("FolderName");
                FolderNameElement.SetAttribute("Value", FolderName);
                fileServerElement.AppendChild(FolderNameElement);

                XmlElement FileNameRuleElement = xmlDoc.CreateElement("FileNameRule");
                FileNameRuleElement.SetAttribute("Value", FileNameRule);
                fileServerElement.AppendChild(FileNameRuleElement);

                XmlElement DstPathElement = xmlDoc.CreateElement("DstPath");
                DstPathElement.SetAttribute("Value", DstPath);
                fileServerElement.AppendChild(DstPathElement);

            }

            // Save replaces the whole file, and the list is cleared before the reload because the
            // loader appends.
            xmlDoc.Save(m_FileServerConfigPath);
            GlobalVariable.FileServerList.Clear();
            LoadConfigFileToGetServerSettingInfo();
        }

        private void UpdateServerSettingInfoOnScreen()
        {
            // An empty list gets the default entry, so the count written below is at least 1.
            if (GlobalVariable.FileServerList.Count <= 0)
            {
                AddDefaultServerSetting();
            }

            m_OCBrowser.ComponentProperty["ListInput_TotalServerAmount.Value"] = GlobalVariable.FileServerList.Count.ToString();
            // List index i fills the fields numbered i + 1; for example, index 0 fills
            // Inp_ServerName_1.Value.
            for (int i = 0; i < GlobalVariable.FileServerList.Count;++i )
            {
                m_OCBrowser.ComponentProperty["Inp_ServerName_" + (i + 1) + ".Value"] = GlobalVariable.FileServerList[i].ServerName;
                m_OCBrowser.ComponentProperty["Inp_ServerIP_" + (i + 1) + ".Value"] = GlobalVariable.FileServerList[i].ServerIP;
                m_OCBrowser.ComponentProperty["Inp_FolderName_" + (i + 1) + ".Value"] = GlobalVariable.FileServerList[i].FolderName;
                m_OCBrowser.ComponentProperty["Inp_FileNameRule_" + (i + 1) + ".Value"] = GlobalVariable.FileServerList[i].FileNameRule;
                m_OCBrowser.ComponentProperty["Inp_DstPath_" + (i + 1) + ".Value"] = GlobalVariable.FileServerList[i].DstPath;
            }

            // The flag maps to the list value "1" for on and "0" for off, the same values the save
            // path reads.
            if (!GlobalVariable.bEnableM2MTransferFile)
            {
                m_OCBrowser.ComponentProperty["ListInput_FileServerState.Value"] = "0";
            }
            else
            {
                m_OCBrowser.ComponentProperty["ListInput_FileServerState.Value"] = "1";
            }
           
        }

        private void UpdateVisiblePropertyFromTotalServerNum()
        {
            // The loop always walks five rows: a count of 3 shows rows 1 to 3 and hides rows 4 and
            // 5, a count of 7 shows all five, and 0 hides every row.
            const int maxSeverNum = 5;
            int totalNumInt = 1;
            string szTotalServerAmount = m_OCBrowser.ComponentProperty["ListInput_TotalServerAmount.Value"];
            // An empty count is treated as one visible row.
            if (szTotalServerAmount.Length == 0)
            {
                totalNumInt = 1;
            }
            else
            {
                totalNumInt = Int32.Parse(szTotalServerAmount);
            }
            
            string visibleKeyWord = ".Visible";
            for (int i = 1; i <= maxSeverNum; ++i)
            {
                if (i <= totalNumInt)
                {
                    m_OCBrowser.ComponentProperty["Inp_ServerName_" + i + visibleKeyWord] = "true";
                    m_OCBrowser.ComponentProperty["Inp_ServerIP_" + i + visibleKeyWord] = "true";
                    m_OCBrowser.ComponentProperty["Inp_FolderName_" + i + visibleKeyWord] = "true";
                    m_OCBrowser.ComponentProperty["Inp_FileNameRule_" + i + visibleKeyWord] = "true";
                    m_OCBrowser.ComponentProperty["Inp_DstPath_" + i + visibleKeyWord] = "true";
                }
                else
                {
                    m_OCBrowser.ComponentProperty["Inp_ServerName_" + i + visibleKeyWord] = "false";
                    m_OCBrowser.ComponentProperty["Inp_ServerIP_" + i + visibleKeyWord] = "false";
                    m_OCBrowser.ComponentProperty["Inp_FolderName_" + i + visibleKeyWord] = "false";
                    m_OCBrowser.ComponentProperty["Inp_FileNameRule_" + i + visibleKeyWord] = "false";
                    m_OCBrowser.ComponentProperty["Inp_DstPath_" + i + visibleKeyWord] = "false";
                }
            }
        }

        private void LoadConfigFileToGetServerSettingInfo()
        {
            // A missing file leaves the list and the transfer flag as they were.
            if (!File.Exists(m_FileServerConfigPath))
            {
                return;
            }
            WorkinglistManager myManager = new WorkinglistManager();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(m_FileServerConfigPath);

            XmlNode M2MTransferSelectNode = xmlDoc.SelectSingleNode("FileServerConfig/M2MTransfer");
            string M2MTransferStr = myManager.GetAttributeValue(M2MTransferSelectNode, "", "Enable");
            // The flag is set true only when the Enable attribute matches "true"; any other value
            // sets it false.
            if (Tools.Str.Equ(M2MTransferStr, "true", true))
            {
                GlobalVariable.bEnableM2MTransferFile = true;
            }
            else
            {
                GlobalVariable.bEnableM2MTransferFile = false;
            }

            XmlNodeList FileServerSelectNodes = xmlDoc.SelectNodes("FileServerConfig/FileServer");

            // Each FileServer node adds one entry in file order, so list index and row number
            // follow the order in which the save loop wrote them.
            foreach (XmlNode node in FileServerSelectNodes)
            {
                string serverName = myManager.GetAttributeValue(node, "", "Name");
                string serverIP = myManager.GetAttributeValue(node, "MachineIP", "Value");
                string folderName = myManager.GetAttributeValue(node, "FolderName", "Value");
                string fileNameRule = myManager.GetAttributeValue(node, "FileNameRule", "Value");
                string DstPath = myManager.GetAttributeValue(node, "DstPath", "Value");

                RemoteFileServer serverInfo = new RemoteFileServer(serverName, serverIP, folderName, fileNameRule, DstPath);
                GlobalVariable.FileServerList.Add(serverInfo);
            }
        }

        #endregion

        #region [Public Function] 


        #endregion
    }
}
