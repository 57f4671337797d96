/*
 * Imports NC, label, cycle and XML files into the controller and rebuilds the working list of
 * sheets from them. A hosted file-browser screen supplies the selection. Each import runs the same
 * chain, and each step reads the list the previous step filled: GetWorkinglistItems gathers the
 * selection, ClassifySelectedFiles splits it between remote file servers and this controller,
 * SetFileDestination assigns work folders and destination paths, CopySelectedFiles copies,
 * CreateOrModifyPanelXml turns the files into SheetInfo entries and saves them, and SyncWorkFile
 * pushes each sheet into the CNC work folders. A server-triggered assignment runs the same chain
 * on a folder under the CNC NC directory by switching m_FileSystemType to RemoteAssign for its
 * duration.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.MMICommon.Common;

using Paths = Calleno.MMICommon.Paths;
using Disk = Calleno.MMICommon.Tools.Disk;
using MMIApi = Calleno.MMICommon.MMIApi;
using ReLayout = Calleno.MMICommon.Tools.ReLayout;
using Frm_ProgressBox = Calleno.MMICommon.Frm_ProgressBox;

namespace Calleno.IPlugins
{
    /// <summary>
    /// The constructor's Init wires the timer, the action table and the remote-assign handler. The
    /// file browser arrives later, through ProcessAction, so the browser-dependent actions work
    /// only after that handshake.
    /// </summary>
    public class Scr_WorkinglistConverter : ScreenBase
    {
        private const int MAXWORKSTATIONNUM = 2;
        /// <summary>
        /// Minute resolution: every folder stamped in one import shares one name, and two imports
        /// within the same minute produce the same work folder name.
        /// </summary>
        private const string M_DATEtimeFormat = "yyyyMMdd_HHmm";

        #region Private Data
        /// <summary>
        /// Local browses the data folder and ImportFromExternal browses the external device;
        /// DoChangeImoportFileSystemFolder switches between the two. RemoteAssign is set only while
        /// a server assignment runs and is then restored.
        /// </summary>
        private enum EFileSystemType
        {
            Undefined = 0,
            Local,
            ImportFromExternal,
            RemoteAssign
        }
        /// <summary>
        /// Decides where files are read from (SetFileSysSrcPath), whether they are copied
        /// (CopySelectedFiles), and whether work folders keep their source names
        /// (SetFileDestination).
        /// </summary>
        private EFileSystemType m_FileSystemType = EFileSystemType.Local;

        /// <summary>
        /// Polls every 300 ms, re-requesting the file browser from the host until ProcessAction
        /// stores it; it then switches itself off.
        /// </summary>
        System.Windows.Forms.Timer m_Tmr_300ms;
        /// <summary>
        /// Stays null until the host hands the browser over in ProcessAction; InitFileSystem then
        /// subscribes to its refresh events and sets its root folder.
        /// </summary>
        Calleno.MMICommon.Scr_CallenoFileSystem m_ScrFileSys = null;

        /// <summary>
        /// Folder name under the CNC NC directory; it is read by GetWorkinglistItems only while
        /// m_FileSystemType is RemoteAssign.
        /// </summary>
        private string m_RemoteAssignFolderName = "";
        /// <summary>
        /// Filled by CheckAndRecreateCNCWorkFolder before the deletion thread starts, then read by
        /// DeleteRenamedFolder on that thread.
        /// </summary>
        private List<string> m_szRenamedTempFolderList = new List<string>();

        /// <summary>
        /// Result of the last selection. The first WorkFolder has an empty relative path and holds
        /// every selected top-level entry. Each selected folder that contains files follows as its
        /// own WorkFolder listing those files.
        /// </summary>
        private List<WorkFolder> m_SelectFileInfoList = new List<WorkFolder>();
        /// <summary>
        /// The part of the selection that stays on this controller. Without M2M transfer it is the
        /// very same list object as m_SelectFileInfoList, so clearing one clears the other.
        /// SetFileDestination writes the WorkIndex into these entries, and the panel conversion
        /// reads them.
        /// </summary>
        private List<WorkFolder> m_SelectFileToLocalController = new List<WorkFolder>();

        /// <summary>
        /// Holds the loaded panel information; it saves label XML files and receives the new sheets
        /// built from NC and label files.
        /// </summary>
        private WorkinglistManager m_Manager = new WorkinglistManager();
        private CncFileSyncer m_FileSyncer = new CncFileSyncer();

        /// <summary>
        /// Armed by DoWoodGetAllFileList after the user confirms. The next
        /// GetAllSelectedFolderAndFilesInfo call takes every entry of the current folder and then
        /// resets the flag, so it applies to one import or removal only.
        /// </summary>
        private bool m_isGetAllFile = false;
        #endregion

        #region Constructor

        public Scr_WorkinglistConverter()
        {
            Init();
        }

        #endregion

        #region Event
        /// <summary>
        /// Answers the "GetCallenoFileSystem" request that the timer raises. The sender must be the
        /// file browser itself; it is kept, configured, and then shown by raising
        /// "DoShowCallenoFileSystem".
        /// </summary>
        protected override void ProcessAction(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            switch (e.Action)
            {
                case "CallenoFileSystem":
                    if (sender is Calleno.MMICommon.Scr_CallenoFileSystem)
                    {
                        m_ScrFileSys = (Calleno.MMICommon.Scr_CallenoFileSystem)sender;
                        InitFileSystem();
                        this.RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs("DoShowCallenoFileSystem"));
                    }
                    else
                    {
                        ShowMessageBox.Show("GetCallenoFileSystem Error ");
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// When the browser is already known, it is shown directly. Otherwise the timer starts, and
        /// its requests lead to ProcessAction, which shows the browser.
        /// </summary>
        protected override void On_Show()
        {
            if (m_ScrFileSys != null)
                this.RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs("DoShowCallenoFileSystem"));
            else
                m_Tmr_300ms.Enabled = true;
        }

        protected override void SetChildFocus()
        {
            if (null == m_ScrFileSys)
                return;
            m_ScrFileSys.Focus();
        }

        #endregion

        #region Function Initial
        /// <summary>
        /// Sets up the timer and the actions first. It then loads settings in order: the extension
        /// name, the existing working list, and a check of the CNC work folders (which may rebuild
        /// them). Last it enables remote-action polling and subscribes to remote working-list
        /// assignments.
        /// </summary>
        private void Init()
        {
            m_FileSystemType = EFileSystemType.Local;
            m_ScrFileSys = null;
            m_Tmr_300ms = new System.Windows.Forms.Timer();
            m_Tmr_300ms.Interval = 300;
            m_Tmr_300ms.Tick += new System.EventHandler(this.m_Tmr_300ms_Tick);
            m_Tmr_300ms.Enabled = false;

            InitFenuActionDic();

            // Must run first so DefaultExtensionName is set, either from the saved XML or to
            // ".nc".
            CheckAndLoadConverterVariable();
            LoadPanelXml();
            CheckAndRecreateCNCWorkFolder();
            SetFastCopyRegistry();

            // From here on, a server can start an import at any time through
            // m_RemoteActionManager_OnRemoteAssignWorkinglist, including while the file browser is
            // still unknown.
            GlobalVariable.RemoteActionDealer.m_CheckRemoteActionTimer.Enabled = true;
            GlobalVariable.RemoteActionDealer.OnRemoteAssignWorkinglist += new RemoteActionManager.RemoteActionHandler(m_RemoteActionManager_OnRemoteAssignWorkinglist);
        }

        /// <summary>
        /// Server端觸發Client端搬檔施工單
        /// </summary>
        /// <param name="szFolderName"></param>
        void m_RemoteActionManager_OnRemoteAssignWorkinglist(string szFolderName)
        {
            // The folder name is relative to the CNC NC directory, the same root that
            // SetFileSysSrcPath uses in RemoteAssign mode.
            string szFolderPath = Path.Combine(Paths.CncDir.NC, szFolderName);
            // Each failure sets a result flag for the remote requester and returns before any
            // state is changed, but for a failed transfer to the file servers, which its message
            // box tells; a successful run always ends with ProcessDone.
            if (!Directory.Exists(szFolderPath))
            {
                GlobalVariable.SetValueToRemoteActionFlag(ERemoteActionCodition.WorkingFolderNotFound);
                return;
            }
            if (isSystemBusy())
            {
                GlobalVariable.SetValueToRemoteActionFlag(ERemoteActionCodition.SystemBusy);
                return;
            }

            // The assignment borrows the normal import chain. The mode switch makes
            // GetWorkinglistItems read only this folder and makes CopySelectedFiles copy. The
            // previous mode is restored on both the failure path and the success path.
            m_RemoteAssignFolderName = szFolderName;
            EFileSystemType backup = m_FileSystemType;
            m_FileSystemType = EFileSystemType.RemoteAssign;

            ClassifySelectedFiles();
            // RemoteAssign is not Local, so every work folder gets the timestamp as its index
            // rather than the folder's own name.
            SetFileDestinationInTimeStamp();
            if (!CopySelectedFiles())
            {
                m_FileSystemType = backup;
                return;
            }
            // RefreshAllList empties GlobalVariable.PanelInfoList first, so an assigned folder
            // replaces the whole working list.
            CreateOrModifyPanelXml(EAddWorkinglistItemType.RefreshAllList);
            SyncWorkFile(GlobalVariable.PanelInfoList);
            m_FileSyncer.SyncMacroFiles();
            m_SelectFileInfoList.Clear();

            m_FileSystemType = backup;
            GlobalVariable.SetValueToRemoteActionFlag(ERemoteActionCodition.ProcessDone);
        }

        /// <summary>
        /// Points the browser at the data folder and sets its layout, list options and filter. The
        /// refresh handlers keep the select-all button disabled while the list reloads.
        /// </summary>
        private void InitFileSystem()
        {
            if (null == m_ScrFileSys)
                return;
            m_ScrFileSys.OnRefreshStart += new Scr_CallenoFileSystem.RefreshEventHandler(m_ScrFileSys_OnRefreshStart);
            m_ScrFileSys.OnRefreshFinished += new Scr_CallenoFileSystem.RefreshEventHandler(m_ScrFileSys_OnRefreshFinished);
            //設定NCFileSystem 本機硬碟目錄
            string szCurrPath = GlobalVariable.DataFolder;
            m_ScrFileSys.SetDefaultPath(szCurrPath);
            m_ScrFileSys.SetLayout(ReLayout.Point(30, 0), ReLayout.Size(800, 470), false);
            m_ScrFileSys.SetFileListProperty(true, true, false);
            m_ScrFileSys.SetFilter("*.*");
        }

        /// <summary>
        /// With no working-list XML on disk, the manager starts empty.
        /// </summary>
        private void LoadPanelXml()
        {
            if (false == isXmlExisted())
                return;
            m_Manager.LoadPanelInfo(GlobalVariable.Params.szWorkinglistFilePath);
        }

        /// <summary>
        /// Has three outcomes. If the CNC work folder is missing, it is created and the panel and
        /// macro files are synced; if creation throws, nothing is synced. If both work folders hold
        /// fewer files than CncMaxFileNumberInFolder, only macros are synced. Otherwise both
        /// folders are renamed with "_1", recreated empty and refilled, and the renamed copies are
        /// deleted on a background thread.
        /// </summary>
        private void CheckAndRecreateCNCWorkFolder()
        {
            m_szRenamedTempFolderList.Clear();
            const string TMP_SUFFIX = "_1";

            string path = GlobalVariable.CNCWorkPath;
            string tempPath1 = path + TMP_SUFFIX;

            string path2 = GlobalVariable.GncWorkPath;
            string tempPath2 = path2 + TMP_SUFFIX;

            CncFileSyncer syncer = new CncFileSyncer();
            // Only the CNC work folder's existence is checked. The GNC work folder is read below
            // on the assumption that it exists alongside it.
            if (false == Disk.Dir.Exist(path, true))
            {
                try
                {
                    // The cnc folder does not exist, create a folder and bake up the left dir.
                    Disk.Dir.CheckAndCreate(path);
                }
                catch (Exception)
                {
                    return;
                }
                syncer.SyncPanelFiles();
                syncer.SyncMacroFiles();
                return;
            }
            else
            {
                DirectoryInfo tmpDirInfo1 = new DirectoryInfo(path);
                FileInfo[] existFiles1 = tmpDirInfo1.GetFiles();

                DirectoryInfo tmpDirInfo2 = new DirectoryInfo(path2);
                FileInfo[] existFiles2 = tmpDirInfo2.GetFiles();

                // The test is "at or above": with a limit of N, a folder holding exactly N files
                // already triggers the rebuild, and either folder alone is enough.
                bool isNeedToRebuild = (existFiles1.Length >= GlobalVariable.CncMaxFileNumberInFolder || existFiles2.Length >= GlobalVariable.CncMaxFileNumberInFolder);
                if (false == isNeedToRebuild)
                {
                    syncer.SyncMacroFiles();
                    return;
                }
            }

            // Too many files in the work folders: move them away and delete them for saving space.
            Disk.Dir.CheckAndMove(path, tempPath1, Calleno.MMICommon.Tools.DiskEnum.EDirectoryOP.eMove);
            // Each folder is recreated right after its move so the sync calls below have an empty
            // target.
            Disk.Dir.CheckAndCreate(path);

            Disk.Dir.CheckAndMove(path2, tempPath2, Calleno.MMICommon.Tools.DiskEnum.EDirectoryOP.eMove);
            Disk.Dir.CheckAndCreate(path2);

            // The GNC cycle folder is given the same "_1" suffix as the two work folders.
            syncer.BackupGncCycleFolder(TMP_SUFFIX);

            syncer.SyncPanelFiles();
            syncer.SyncMacroFiles();

            // Both renamed paths are added before the thread starts, and the list was cleared at
            // the top of this method, so the thread sees exactly these two paths.
            m_szRenamedTempFolderList.Add(tempPath1);
            m_szRenamedTempFolderList.Add(tempPath2);

            System.Threading.ThreadStart start = new System.Threading.ThreadStart(DeleteRenamedFolder);
            System.Threading.Thread t = new System.Threading.Thread(start);
            // Below-normal priority lets the large deletion run behind the screen instead of
            // delaying startup.
            t.Priority = System.Threading.ThreadPriority.BelowNormal;
            t.Start();
        }

        private void SetFastCopyRegistry()
        {
        }

        /// <summary>
        /// Runs on the background thread. Each folder is attempted on its own, and an exception on
        /// one is swallowed so the other is still tried.
        /// </summary>
        private void DeleteRenamedFolder()
        {
            for (int i = 0; i < m_szRenamedTempFolderList.Count; ++i )
            {
                try
                {
                    Disk.Dir.CheckAndRemove(m_szRenamedTempFolderList[i]);
                }
                catch 
                {
                }
            }
        }

        void m_ScrFileSys_OnRefreshFinished()
        {
            Calleno.MMICommon.Sys.Fenubar.Button["NCFileList.WoodFileSelectAll"].Enable();
        }

        void m_ScrFileSys_OnRefreshStart()
        {
            Calleno.MMICommon.Sys.Fenubar.Button["NCFileList.WoodFileSelectAll"].Disable();
        }

        /// <summary>
        /// Stops itself once the browser is known; otherwise it asks the host again on each tick.
        /// </summary>
        private void m_Tmr_300ms_Tick(object sender, EventArgs e)
        {
            if (m_ScrFileSys != null)
            {
                m_Tmr_300ms.Enabled = false;
                return;
            }
            this.RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs("GetCallenoFileSystem"));
        }

        #endregion

        #region Fenservice
        /// <summary>
        /// Maps each action name to its handler. An action raised under any other name reaches none
        /// of these methods.
        /// </summary>
        private void InitFenuActionDic()
        {
            this.AddAction("DoChangeImoportFileSystemFolder", new DoActionHandler(DoChangeImoportFileSystemFolder));
            this.AddAction("DoImportFilesAndGenerateXml", new DoActionHandler(DoImportFilesAndGenerateXml));
            this.AddAction("DoImportFilesAndAddItemToXml", new DoActionHandler(DoImportFilesAndAddItemToXml));
            this.AddAction("DoRemoveSelectedFile", new DoActionHandler(DoRemoveSelectedFile));
            /* Below is function in fenu */
            this.AddAction("DoSelectAllFiles", new DoActionHandler(DoSelectAllFiles));
            this.AddAction("DoCancelSelectedFiles", new DoActionHandler(DoCancelSelectedFiles));
            this.AddAction("DoSettingExtensionName", new DoActionHandler(DoSettingExtensionName));
            this.AddAction("DoImportFiles", new DoActionHandler(DoImportFiles));
            this.AddAction("DoRemoveOtherServerFiles", new DoActionHandler(DoRemoveOtherServerFiles));

            this.AddAction("DoWoodGetAllFileList", new DoActionHandler(DoWoodGetAllFileList));
        }

        /// <summary>
        /// Toggles the browser between the data folder (Local) and the external device
        /// (ImportFromExternal). Without a device, the mode stays Local and a message is shown. In
        /// any other mode the path stays empty.
        /// </summary>
        private void DoChangeImoportFileSystemFolder(object sender, EventArgs e)
        {
            if (null == m_ScrFileSys)
                return;
            string szCurrPath = "";
            switch (m_FileSystemType)
            {
                case EFileSystemType.ImportFromExternal:
                    m_FileSystemType = EFileSystemType.Local;
                    szCurrPath = GlobalVariable.DataFolder;
                    break;
                case EFileSystemType.Local:
                    // An empty string from ExternalDevice means no device is attached.
                    if ("" == MMIApi.ExternalDevice())
                    {
                        ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                        return;
                    }
                    m_FileSystemType = EFileSystemType.ImportFromExternal;
                    szCurrPath = MMIApi.ExternalDevice();
                    break;
                default:
                    break;
            }
            try
            {
                m_ScrFileSys.SetDefaultPath(szCurrPath);
                m_ScrFileSys.Focus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces the whole working list with the imported files. The chain stops without
        /// touching the list if copying fails, and the selection is cleared only after a full run.
        /// </summary>
        private void DoImportFilesAndGenerateXml(object sender, EventArgs e)
        {
            if (this.isSystemBusy())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::Inhibit"), "Prohibit");
                return;
            }
            ClassifySelectedFiles();
            SetFileDestinationInTimeStamp();
            if (!CopySelectedFiles())
                return;
            CreateOrModifyPanelXml(EAddWorkinglistItemType.RefreshAllList);
            SyncWorkFile(GlobalVariable.PanelInfoList);
            m_FileSyncer.SyncMacroFiles();
            ShowImportSuceed();
            m_SelectFileInfoList.Clear();
        }

        /// <summary>
        /// In Local mode SetFileDestination overrides this choice and keeps folder names anyway.
        /// </summary>
        private void SetFileDestinationInTimeStamp()
        {
            this.SetFileDestination(false);
        }

        /// <summary>
        /// 由客戶指定要把要拷貝的檔案到何處目錄
        /// ex: Folder A/ NC41M01.nc ===指定搬到=> C:CNCWork/123/NC/NC41M01.nc
        /// </summary>
        private void SetFileDestinationInFolderName()
        {
            this.SetFileDestination(true);
        }

        /// <summary>
        /// Gives each local WorkFolder a work index and each of its files a destination under it.
        /// NC, label and cycle files go to the type folder that m_FileSyncer reports for the index,
        /// and XML files go straight into DataFolder\index. Other types get no destination, and the
        /// copy loop skips entries whose destination is null.
        /// </summary>
        private void SetFileDestination(bool bKeepFolderName)
        {
            // Local files already sit in the data folder, so their folder names are kept as
            // indexes.
            if (m_FileSystemType == EFileSystemType.Local)
                bKeepFolderName = true;

            List<WorkFolder> FolderList = m_SelectFileToLocalController;

            // Computed once, so with names not kept, selected folders "A" and "B" both map to the
            // same timestamp folder and their files merge.
            string szFolderNameByDateTime = DateTime.Now.ToString(M_DATEtimeFormat);
            string szBaseFolder = GlobalVariable.DataFolder;
            for (int i = 0; i < FolderList.Count; i++)
            {
                WorkFolder curFolder = FolderList[i];
                string szWorkIndex = this.GetWorkIndex(bKeepFolderName, szFolderNameByDateTime, curFolder.RelativePath);
                curFolder.WorkIndex = szWorkIndex;
                // Writes the updated folder back into its list entry so later readers such as
                // FindNcWorkFolder and LoadPanelInfoFromXmlFile see the index.
                FolderList[i] = curFolder;

                string szWorkDirPath = szBaseFolder + "\\" + szWorkIndex;
                string NCdstPath = m_FileSyncer.GetFolderPath(szWorkIndex, EFileType.NC);
                string Labeldir = m_FileSyncer.GetFolderPath(szWorkIndex, EFileType.Label);
                string CycleDir = m_FileSyncer.GetFolderPath(szWorkIndex, EFileType.Cycle);

                for (int j = 0; j < curFolder.FileList.Count; j++)
                {
                    SelectFileInfo curSelFile = curFolder.FileList[j];
                    switch (curSelFile.FileType)
                    {
                        case EFileType.NC:
                            // Example: index "A" and file NC41M01.nc give the NC folder path for
                            // "A" followed by "\NC41M01.nc".
                            curSelFile.FileDstPath = NCdstPath + "\\" + curSelFile.FileName;
                            break;
                        case EFileType.Label:
                            curSelFile.FileDstPath = Labeldir + "\\" + curSelFile.FileName;
                            break;
                        case EFileType.Cycle:
                            curSelFile.FileDstPath = CycleDir + "\\" + curSelFile.FileName;
                            break;
                        case EFileType.Xml:
                            curSelFile.FileDstPath = szWorkDirPath + "\\" + curSelFile.FileName;
                            break;
                        case EFileType.Undefined:
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The top-level WorkFolder has an empty relative path and always gets the timestamp. A
        /// folder WorkFolder "A" gets "A" when names are kept and the timestamp otherwise.
        /// </summary>
        private string GetWorkIndex(bool bKeepFolderName, string szTimeStamp, string folderRelativePath)
        {
            if (folderRelativePath == string.Empty)
                return szTimeStamp;
            string szWorkIndex = bKeepFolderName ? folderRelativePath : szTimeStamp;
            return szWorkIndex;
        }

        /// <summary>
        /// Pushes each sheet to the work folders through m_FileSyncer while a progress box shows
        /// integer percentages. For 4 sheets the box reads 0, 25, 50 and 75; the "No:" label shows
        /// the zero-based index.
        /// </summary>
        private void SyncWorkFile(List<SheetInfo> PanelInfoList)
        {
            Frm_ProgressBox pb = new Frm_ProgressBox();


            string szWorkingListLabel = ResMap.Lookup("Fenu::LabelingList(s)::ArrangeWorkingList");
            for (int i = 0; i < PanelInfoList.Count;++i)
            {
                SheetInfo sheet = PanelInfoList[i];
                int curRunPercent = i * 100 / PanelInfoList.Count;
                pb.Update(szWorkingListLabel + " No:" + i, curRunPercent);
                m_FileSyncer.SyncSheetData(sheet);
            }
            pb.Close();
        }

        /// <summary>
        /// Same chain as DoImportFilesAndGenerateXml, but with AddNewItemAfterList the global panel
        /// list is not cleared, so the new sheets join the existing ones.
        /// </summary>
        private void DoImportFilesAndAddItemToXml(object sender, EventArgs e)
        {
            if (this.isSystemBusy())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::Inhibit"), "Prohibit");
                return;
            }
            ClassifySelectedFiles();
            SetFileDestinationInTimeStamp();
            if (!CopySelectedFiles())
                return;
            CreateOrModifyPanelXml(EAddWorkinglistItemType.AddNewItemAfterList);
            SyncWorkFile(GlobalVariable.PanelInfoList);
            m_FileSyncer.SyncMacroFiles();
            ShowImportSuceed();
            m_SelectFileInfoList.Clear();
        }

        /// <summary>
        /// The type goes into the global first because ConvertPanelInfoFromNCandLabel reads
        /// GlobalVariable.EAddListType, not this parameter, when handing sheets to the manager.
        /// </summary>
        private void CreateOrModifyPanelXml(EAddWorkinglistItemType type)
        {
            GlobalVariable.EAddListType = type;
            ConvertSelectFilesToPanelInformation(GlobalVariable.EAddListType);
            GenerateXmlFile(GlobalVariable.PanelInfoList);
        }
        private void GetWorkinglistItems()
        {
            switch (this.m_FileSystemType)
            {
                case EFileSystemType.RemoteAssign:
                    // Only a remote assignment names its folder; every other mode reads the
                    // browser's selection.
                    m_SelectFileInfoList = this.GetAllSelectedFolderAndFilesInfo(m_isGetAllFile, m_RemoteAssignFolderName);
                    break;
                case EFileSystemType.Local:
                case EFileSystemType.ImportFromExternal:  
                default:
                    m_SelectFileInfoList = GetAllSelectedFolderAndFilesInfo(m_isGetAllFile, "");
                    break;
            }
        }
        /// <summary>
        /// Must run before SetFileDestination, which works on the local list this step fills.
        /// </summary>
        private void ClassifySelectedFiles()
        {
            this.GetWorkinglistItems();
            ClassifySelectItemsToLocalOrToRemoteServer(m_SelectFileInfoList);
        }

        private bool CopySelectedFiles()
        {
            // Files are copied when importing from an external device or on a remote assignment
            // (both take a timestamp work folder), or when sending is enabled for list output. A
            // plain local import just reorganises the working list. A failed transfer to the file
            // servers stops the import.
            if ((m_FileSystemType == EFileSystemType.ImportFromExternal) || (m_FileSystemType == EFileSystemType.RemoteAssign) ||
                (GlobalVariable.Params.bEnableSendFileWhileOutputList))
            {
                return CopyFilesToDestination();
            }
            return true;
        }

        /// <summary>
        /// When the CNC is busy, the request is dropped without a message; after a removal the
        /// browser list is reloaded to drop the deleted entries.
        /// </summary>
        private void DoRemoveSelectedFile(object sender, EventArgs e)
        {
            if (this.isSystemBusy())
            {
                return;
            }
            RemoveSelectedFile();
            m_ScrFileSys.RefreshList();
        }

        private void DoSelectAllFiles(object sender, EventArgs e)
        {
            m_ScrFileSys.SelectAll();
        }

        private void DoCancelSelectedFiles(object sender, EventArgs e)
        {
            m_ScrFileSys.CancelSelectAll();
        }

        /// <summary>
        /// Cancelling the input box keeps the current extension. Accepting it stores the value and
        /// writes it to the converter XML, which CheckAndLoadConverterVariable reads at the next
        /// start.
        /// </summary>
        private void DoSettingExtensionName(object sender, EventArgs e)
        {
            DialogResult result = InputBox.Show(ResMap.Lookup("Scr_Monitor/Scr_FileSel/Filter"), string.Empty, GlobalVariable.DefaultExtensionName);
            if (result != DialogResult.OK)
                return;
            GlobalVariable.DefaultExtensionName = InputBox.InputValue;
            SetConverterVariableXml();
        }

        /// <summary>
        /// Only copies files and syncs macros; the working list is left unchanged. In Local mode
        /// the files are already in place, so nothing happens. Folder names become work indexes,
        /// while loose top-level entries get the timestamp.
        /// </summary>
        private void DoImportFiles(object sender, EventArgs e)
        {
            if (this.isSystemBusy())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::Inhibit"), "Prohibit");
                return;
            }
            if (m_FileSystemType == EFileSystemType.Local)
            {
                return;
            }
            ClassifySelectedFiles();
            SetFileDestinationInFolderName();
            if (!CopySelectedFiles())
                return;
            m_FileSyncer.SyncMacroFiles();
            ShowImportSuceed();
        }

        /// <summary>
        /// Asks each file server in list order to delete its files and stops at the first failure,
        /// so later servers are not asked.
        /// </summary>
        private void DoRemoveOtherServerFiles(object sender, EventArgs e)
        {
            if (false == GlobalVariable.bEnableM2MTransferFile)
            {
                ShowMessageBox.Show("Please Open File Server");
                return;
            }
            foreach (RemoteFileServer server in GlobalVariable.FileServerList)
            {
                bool bSuccess = server.DeleteFilesInServer();
                if (false == bSuccess)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Does not import anything itself: it arms m_isGetAllFile, and the next import or removal
        /// takes every entry of the current folder.
        /// </summary>
        private void DoWoodGetAllFileList(object sender, EventArgs e)
        {
            if (this.isUserSureToGetAllItem() == false)
                return;
            this.m_isGetAllFile = true;
        }
        #endregion

        #region M2M function
        /// <summary>
        /// Remote servers are served first. If any of them fails, the local copy is skipped and the
        /// caller stops the import.
        /// </summary>
        private bool CopyFilesToDestination()
        {
            if (GlobalVariable.bEnableM2MTransferFile)
            {
                if (false == CopyFilesToRemoteServers())
                {
                    ShowMessageBox.Show("Fail to transfer files to remote systems, please try again");
                    return false;
                }
            }
            CopyFilesToLocalDestination(m_SelectFileToLocalController);
            return true;
        }

        /// <summary>
        /// This method will copy the files into desdination place, follow their destination path.
        /// </summary>
        /// <param name="FolderList"></param>
        private void CopyFilesToLocalDestination(List<WorkFolder> FolderList)
        {
            if (FolderList.Count <= 0)
                return;

            Frm_ProgressBox pb = new Frm_ProgressBox();
            int dealWithNum = 0;
            int percent = 0;

            List<SelectFileInfo> allFiles = this.ExpandWorkFolderToSelectFile(FolderList);
            for(int i = 0 ; i < allFiles.Count ; ++i)
            {
                string srcFilePath = allFiles[i].FileSourcePath;
                string dstFilePath = allFiles[i].FileDstPath;
                if (null != dstFilePath)
                {
                    Disk.File.CopyFile(srcFilePath, dstFilePath, false, true);
                    dealWithNum++;
                    percent = dealWithNum * 100 / allFiles.Count; // show progressBox use
                    pb.Update(srcFilePath, percent);  // show progressBox use
                }

            }
            if (percent < 100)
                pb.Update("End", 100);   //force progressBox to show 100%
        }

        /// <summary>
        /// Servers are tried in list order, and the first failed transfer ends the loop with false.
        /// </summary>
        private bool CopyFilesToRemoteServers()
        {
            foreach (RemoteFileServer server in GlobalVariable.FileServerList)
            {
                bool bSuccess = server.SendFilesToDstServer();
                if (false == bSuccess)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A remote assignment reads from the CNC NC directory, where the assigned folder was
        /// checked; every other mode reads the browser's current folder.
        /// </summary>
        private string SetFileSysSrcPath()
        {
            string szFolderPath = "";
            if (m_FileSystemType == EFileSystemType.RemoteAssign)
            {
                szFolderPath = Calleno.MMICommon.Paths.CncDir.NC;
            }
            else
            {
                szFolderPath = m_ScrFileSys.GetCurrentPath();
            }
            return szFolderPath;

        }
        #endregion

        #region Function

        /// <summary>
        /// Builds the WorkFolder list described at m_SelectFileInfoList. Example: selecting folder
        /// "A" (two files) and "x.nc" gives an empty-path folder with entries A and x.nc, followed
        /// by folder "A" holding its two files. A selected folder without files gets no folder
        /// entry of its own.
        /// </summary>
        private List<WorkFolder> GetAllSelectedFolderAndFilesInfo(bool isAll ,string szRemoteAssignFolder)
        {
            const string undefinedFolderTag = "";
            List<WorkFolder> FolderList = new List<WorkFolder>();

            List<SelectFileInfo> AllSelectedInfo = new List<SelectFileInfo>();
            List<SelectFileInfo> LabelFiles = new List<SelectFileInfo>();
            List<string> xmlFiles = new List<string>();
            string szFolderPath = SetFileSysSrcPath();
            List<string> selectedFolders = new List<string>();


            // A remote assignment imports exactly one named folder; otherwise the file list's
            // selection is used, or in "get all" mode every folder and file of its folder, once.
            if (szRemoteAssignFolder != "" && m_FileSystemType == EFileSystemType.RemoteAssign)
            {
                selectedFolders.Add(szRemoteAssignFolder);
            }
            else if (false == isAll)
            {
                selectedFolders = m_ScrFileSys.GetSelectFileName();
            }
            else
            {
                foreach (string szEntry in Directory.GetFileSystemEntries(szFolderPath))
                    selectedFolders.Add(Path.GetFileName(szEntry));
            }
            // Reset on every call, so get-all mode covers a single operation even when it returns
            // early.
            m_isGetAllFile = false;

            // An empty selection returns an empty list, and the later steps then find nothing to
            // copy or convert.
            if (selectedFolders.Count <= 0)
                return FolderList;

            string[] subDirs = Directory.GetDirectories(szFolderPath);
            List<string> existFolderList = new List<string>(subDirs);

            // Get the Selected folder and check it is a folder or a file to create FileInfo Object
            // then put it into one WorkFolder.
            for (int i = 0; i < selectedFolders.Count; i++)
            {
                string curFilePath = selectedFolders[i];
                string szfilePath = szFolderPath + "\\" + curFilePath;

                // An entry counts as a folder when its joined path equals one of the paths that
                // Directory.GetDirectories returns for the same folder.
                bool isFolder = existFolderList.Contains(szfilePath);
                SelectFileInfo SelectInfo = new SelectFileInfo(szfilePath, isFolder);
                AllSelectedInfo.Add(SelectInfo);
            }
            
            // Create one WorkFolder unit, the relative path is undefined folder.
            if (AllSelectedInfo.Count > 0)
            {
                // This entry holds the selected folders themselves as well as loose files, so
                // flattening the list later includes the folder entries.
                WorkFolder folder1 = new WorkFolder(undefinedFolderTag);
                folder1.FileList.AddRange(AllSelectedInfo);
                FolderList.Add(folder1);
            }

            // checks all the selected objects, if it is a folder then iterate all of them into one WorkFolder Info
            for (int i = 0; i < AllSelectedInfo.Count; i++)
            {
                if (AllSelectedInfo[i].FileType == EFileType.Folder)
                {
                    List<string> allSubFile = new List<string>();
                    Disk.GetAllSubFiles(allSubFile, AllSelectedInfo[i].FileSourcePath);
                    if (allSubFile.Count == 0)
                        continue;
                    DirectoryInfo parentDir = new DirectoryInfo(AllSelectedInfo[i].FileSourcePath);
                    // Only the folder's last name segment is used, so it becomes the work index
                    // when names are kept.
                    string szWorkFolderRelativePath = parentDir.Name;

                    WorkFolder curFolder = new WorkFolder(szWorkFolderRelativePath);
                    curFolder.bSelected = true;   //This variable tell the import function to check remove source or not.
                    for (int j = 0; j < allSubFile.Count; j++)
                    {
                        string szFilePath = allSubFile[j];
                        SelectFileInfo selInfo = new SelectFileInfo(szFilePath);
                        curFolder.FileList.Add(selInfo);
                    }
                    FolderList.Add(curFolder);
                }
            }

            return FolderList;
        }

        /// <summary>
        /// Flattens the folders in list order, the order the copy loop and the file-type filters
        /// see.
        /// </summary>
        private List<SelectFileInfo> ExpandWorkFolderToSelectFile(List<WorkFolder> FolderList)
        {
            List<SelectFileInfo> AllFileList = new List<SelectFileInfo>();
            for (int i = 0; i < FolderList.Count; i++)
            {
                AllFileList.AddRange(FolderList[i].FileList);
            }
            return AllFileList;
        }

        /// <summary>
        /// Clears the local list and every server's transfer list first, so nothing from an earlier
        /// import is carried over. Without M2M transfer the whole selection stays local.
        /// </summary>
        private void ClassifySelectItemsToLocalOrToRemoteServer(List<WorkFolder> SelectedFolders)
        {
            m_SelectFileToLocalController.Clear();
            foreach (RemoteFileServer server in GlobalVariable.FileServerList)
                server.TransferFileList.Clear();
            if (false == GlobalVariable.bEnableM2MTransferFile)
            {
                m_SelectFileToLocalController = SelectedFolders;
                return;
            }
            if (GlobalVariable.bEnableM2MTransferFile)
            {
                LetEachServerGetTheirFile(SelectedFolders);
            }
        }

        /// <summary>
        /// For each folder, every server in turn gets the folder's file list by ref and marks the
        /// files it takes. The files left unmarked form a new local folder with the same relative
        /// path. A folder whose files all go to servers gets no local folder. The WorkIndex is not
        /// copied here; SetFileDestination sets it afterwards.
        /// </summary>
        private void LetEachServerGetTheirFile(List<WorkFolder> FolderList)
        {
            for (int i = 0; i < FolderList.Count; i++ )
            {
                WorkFolder curFolder = FolderList[i];
                List<SelectFileInfo> curFileList = curFolder.FileList;

                for (int j = 0; j < GlobalVariable.FileServerList.Count; ++j)
                {
                    GlobalVariable.FileServerList[j].ServerGetTransferFileList(ref curFileList);
                }

                List<SelectFileInfo> tarTargetFileList = new List<SelectFileInfo>();
                for (int j = 0; j < curFileList.Count; j++)
                {
                    if (curFileList[j].bToExternalServer == false)
                    {
                        tarTargetFileList.Add(curFileList[j]);
                    }
                }
                if (tarTargetFileList.Count != 0)
                {
                    WorkFolder tarTargetFolder = new WorkFolder(curFolder.RelativePath);
                    tarTargetFolder.FileList.AddRange(tarTargetFileList);
                    m_SelectFileToLocalController.Add(tarTargetFolder);
                }
            }
        }
        /// <summary>
        /// Needs SetFileDestination to have run, because each XML file is loaded together with its
        /// folder's WorkIndex. Listed XML files missing at their source path are skipped.
        /// </summary>
        private void LoadPanelInfoFromXmlFile()
        {
            for (int i = 0; i < m_SelectFileToLocalController.Count; i++)
            {
                WorkFolder curFolder = m_SelectFileToLocalController[i];
                for (int j = 0; j < curFolder.FileList.Count; j++)
                {
                    SelectFileInfo fileInfo = curFolder.FileList[j];
                    bool isXmlFile = (fileInfo.FileType == EFileType.Xml);
                    if (isXmlFile & File.Exists(fileInfo.FileSourcePath))
                        m_Manager.LoadPanelInfoFromXmlFile(fileInfo.FileSourcePath, curFolder.WorkIndex);
                }
            }
        }  

        // 从老木图设计的钣料盘NC与label共存的档案中, 经由NC档名来查找出对应的LABEL资料，藉此产生需要的panelInfoList.
        private void ConvertPanelInfoFromNCandLabel()
        {
            // Both lists come from the local folders only, so files marked for external servers
            // produce no sheets here.
            List<SheetInfo> sheetInfoList = new List<SheetInfo>();
            List<SelectFileInfo> NCList = GetFilesInTheSameFileType(m_SelectFileToLocalController, EFileType.NC);
            List<SelectFileInfo> LabelList = GetFilesInTheSameFileType(m_SelectFileToLocalController, EFileType.Label);

            // 如果是双工作站 并且档名不是 NC41S01-1.nc 的制式化 则必须自动排序 强行将NC档 分成 一个正面 一个背面 构成钣料盘
            if (GlobalVariable.Params.bEnableDoubleWorkStationSort)
            {
                // Normal naming alternates stations by list position. Other naming pairs files by
                // their face strings first.
                if (GlobalVariable.Params.ENCfileNameWay == EDoubleWorkStationFileName.Normal)
                    NCList = SetStationNumToTwoWorkStationType(NCList);
                else
                    NCList = this.SortNCToTwoWorkStation(NCList);
            }
            
            for (int i = 0; i < NCList.Count; i++)
            {
                SelectFileInfo curNCFile = NCList[i];

                // curNCFile object 与 齐对应的LabelFileInfo 同时生成m_Manager管理起来的sheetInfo   

                string curFileNameWithNoExtension = Path.GetFileNameWithoutExtension(curNCFile.FileName);
                // Example: NC41M01.nc gives the label list name Label_NC41M01.cyc.
                string szLabelFileName = "Label_" + curFileNameWithNoExtension + ".cyc";

                //掌控此钣料盘的座头NC档有哪些的Label Files，它们条列下来并且储存关系。
                List<string> labels = AddLabelInfoToList(curFileNameWithNoExtension, LabelList);
                // The work folder that holds this NC file is also where its label XML is saved and
                // what the sheet records.
                string szBelongedWorkFolder = this.FindNcWorkFolder(curNCFile, m_SelectFileToLocalController);
                m_Manager.SaveLabelXml(labels, szLabelFileName, szBelongedWorkFolder);

                // 产生新的sheetInfo标记它所属的NC档及NC Label 的关系
                SheetInfo newSheet = new SheetInfo(curNCFile.FileName, szLabelFileName, string.Empty, string.Empty, string.Empty, 1, curNCFile.WorkStationNum, "0", szBelongedWorkFolder);
                sheetInfoList.Add(newSheet);
            }
            // The manager receives the add type from the global set in CreateOrModifyPanelXml, not
            // a parameter of this method.
            m_Manager.AddSheetInfo(sheetInfoList, GlobalVariable.EAddListType);
        }

        /// <summary>
        /// 检查这个NC File 是属于那个WorkFolder，从木图搬出来的档案必须分料号，所以
        ///有关这个料号的资料必须存在m_Manager的变数中。
        /// </summary>
        /// <param name="NcFile"></param>
        /// <param name="workFolderList"></param>
        /// <returns></returns>
        private string FindNcWorkFolder(SelectFileInfo NcFile, List<WorkFolder> workFolderList)
        {
            for(int i = 0 ; i < workFolderList.Count; ++i)
            {
                WorkFolder curFolder = workFolderList[i];
                if (curFolder.FileList.Contains(NcFile))
                    return curFolder.WorkIndex;
            }
            return string.Empty;
        }

      
        // 依正反面字串 比对正反钣料盘 重新排序
        private List<SelectFileInfo> SortNCWithFaceString(List<SelectFileInfo> NCList)
        { 
            List<SelectFileInfo> sortedList = new List<SelectFileInfo>();
            List<SelectFileInfo> BackFaceList = new List<SelectFileInfo>();
            List<SelectFileInfo> FrontFaceList = new List<SelectFileInfo>();
            string szTempBackOrFrontFace = "";
           
            string szBackFaceFix = GlobalVariable.Params.szBackFaceFixName;
            string szFrontFaceFix = GlobalVariable.Params.szFrontFaceFixName;

            // With both face strings empty the files keep their order.
            if (szBackFaceFix == string.Empty && szFrontFaceFix == string.Empty)
            {
                ShowMessageBox.Show(" Error Setting, Face String are all empty, please check and revise ");
                return NCList;
            }

            // 先将所有档案分类 一份正面 一份背面 
            for (int i = 0; i < NCList.Count; i++)
            {
                string szFileName = NCList[i].FileName;
                string szFileNameWithoutExt = Disk.File.Name(szFileName);
                string trimResult = SubPreSufFixFileName(szFileNameWithoutExt, out szTempBackOrFrontFace);

                if (Calleno.MMICommon.Tools.Str.Equ(szTempBackOrFrontFace, "BackFace"))
                {
                    BackFaceList.Add(NCList[i]);
                }
                else if (Calleno.MMICommon.Tools.Str.Equ(szTempBackOrFrontFace, "FrontFace"))
                {
                    FrontFaceList.Add(NCList[i]);
                }
                else if (Calleno.MMICommon.Tools.Str.Equ(szTempBackOrFrontFace, "Underfined") && szBackFaceFix.Length == 0)
                {
                    BackFaceList.Add(NCList[i]);
                }
                else if (Calleno.MMICommon.Tools.Str.Equ(szTempBackOrFrontFace, "Underfined") && szFrontFaceFix.Length == 0)
                {
                    FrontFaceList.Add(NCList[i]);
                }
            }

            // 从正面钣料盘开始 依序 配对 背面钣料盘 
            for (int i = 0; i < FrontFaceList.Count; i++)
            {
                string noMacthFrontFace = Calleno.MMICommon.Tools.Disk.File.Name(FrontFaceList[i].FileName);
                string curFrontNoBackFace = SubPreSufFixFileName(noMacthFrontFace, out szTempBackOrFrontFace);
                // Each front file takes the back file of the same trimmed name, wherever it stands
                // in the back-face list.
                int nBackFace = BackFaceList.FindIndex(back => SubPreSufFixFileName(Calleno.MMICommon.Tools.Disk.File.Name(back.FileName), out szTempBackOrFrontFace) == curFrontNoBackFace);

                // 正反面 料号相同的话 钣料盘顺序 也必须相同
                if (nBackFace >= 0)
                {
                    sortedList.Add(BackFaceList[nBackFace]);
                    sortedList.Add(FrontFaceList[i]);
                    BackFaceList.RemoveAt(nBackFace);
                }
                else
                {
                    sortedList.Add(FrontFaceList[i]);
                }
            }

            // The back files that match no front file follow the pairs.
            sortedList.AddRange(BackFaceList);
            return sortedList;
        }

        // 木图料号命名规则中 到最后 正反面 才会出现在档名中 所以 区分不同型号 必须额外去除
        private string SubPreSufFixFileName(string szFileName, out string szBackOrFrontFaceFlag)
        {
            szBackOrFrontFaceFlag = "Underfined";
            string szTrimedfileName = szFileName;

            string szBackFaceFix = GlobalVariable.Params.szBackFaceFixName;
            string szFrontFaceFix = GlobalVariable.Params.szFrontFaceFixName;

            if (szBackFaceFix.Length > 0 && Calleno.MMICommon.Tools.Str.Equ(szBackFaceFix, szTrimedfileName.Substring(0, szBackFaceFix.Length)))
            {
                szBackOrFrontFaceFlag = "BackFace";
                return szTrimedfileName.Substring(szBackFaceFix.Length);
            }
            else if (szFrontFaceFix.Length > 0 && Calleno.MMICommon.Tools.Str.Equ(szFrontFaceFix, szTrimedfileName.Substring(0, szFrontFaceFix.Length)))
            {
                szBackOrFrontFaceFlag = "FrontFace";
                return szTrimedfileName.Substring(szFrontFaceFix.Length);
            }

            else if (szBackFaceFix.Length > 0 && Calleno.MMICommon.Tools.Str.Equ(szBackFaceFix, szTrimedfileName.Substring(szTrimedfileName.Length - szBackFaceFix.Length)))
            {
                szBackOrFrontFaceFlag = "BackFace";
                return szTrimedfileName.Substring(0, szTrimedfileName.Length - szBackFaceFix.Length);
            }
            else if (szFrontFaceFix.Length > 0 && Calleno.MMICommon.Tools.Str.Equ(szFrontFaceFix, szTrimedfileName.Substring(szTrimedfileName.Length - szFrontFaceFix.Length)))
            {
                szBackOrFrontFaceFlag = "FrontFace";
                return szTrimedfileName.Substring(0, szTrimedfileName.Length - szFrontFaceFix.Length);
            }

            return szTrimedfileName;
        }

        //区分钣料盘正反面 寻找对应清单 重新安排清单
        private List<SelectFileInfo> SortNCToTwoWorkStation(List<SelectFileInfo> NCList)
        {
            NCList = this.SortNCWithFaceString(NCList);

            List<SelectFileInfo> sortedList = new List<SelectFileInfo>();
            List<SelectFileInfo> Station1List = new List<SelectFileInfo>();
            List<SelectFileInfo> Station2List = new List<SelectFileInfo>();
            List<SelectFileInfo> Station_i_List = null;
            string szTempBackOrFrontFace = "";

            string curFileName = "";
            string preFileName = "";

            int presetStationNum = 1;

            // TRIM,匹配钣料盘号 
            for (int i = 0; i < NCList.Count; i++)
            {
                curFileName = NCList[i].FileName;
                curFileName = Calleno.MMICommon.Tools.Disk.File.Name(curFileName);

                string trimFileName = SubPreSufFixFileName(curFileName, out szTempBackOrFrontFace);
                if (Calleno.MMICommon.Tools.Str.Equ(trimFileName, preFileName))
                {
                    NCList[i].WorkStationNum = presetStationNum;
                    Station_i_List.Add(NCList[i]);
                    preFileName = "";
                }
                else
                {
                    preFileName = trimFileName;

                    if (Station1List.Count <= Station2List.Count)
                    {
                        Station_i_List = Station1List;
                        presetStationNum = 1;
                    }
                    else
                    {
                        Station_i_List = Station2List;
                        presetStationNum = 2;
                    }
                    NCList[i].WorkStationNum = presetStationNum;
                    Station_i_List.Add(NCList[i]);
                }
            }

            int QtySheet = 0;

            int QtyRestSheet = 0;
            List<SelectFileInfo> RestSheets = null;

            // 重新排清单，分配较长的“负载”，RestSheet是用来警告左右两个CNC之负载大小。
            if (Station1List.Count <= Station2List.Count)
            {
                QtySheet = Station1List.Count;
                QtyRestSheet = Station2List.Count;
                RestSheets = Station2List;
            }
            else
            {
                 QtySheet = Station2List.Count;
                 QtyRestSheet = Station1List.Count;
                 RestSheets = Station1List;
             }


            for (int i = 0; i < QtySheet; ++i)
            {
                sortedList.Add(Station1List[i]);
                sortedList.Add(Station2List[i]);
            }

            for (int i = QtySheet; i < QtyRestSheet; ++i)
            {
                sortedList.Add(RestSheets[i]);
            }
            return sortedList;
        }

        //select files(if the file is a folder so expand them) convert into panel info struct.
        private void ConvertSelectFilesToPanelInformation(EAddWorkinglistItemType EAddItemType)
        {
            if (EAddItemType == EAddWorkinglistItemType.RefreshAllList)
                GlobalVariable.PanelInfoList.Clear();

            switch (GlobalVariable.Params.EListFileType)
            {
                case ELoadFileType.LoadFromXml:
                    LoadPanelInfoFromXmlFile();
                    break;
                case ELoadFileType.LoadFromLabelAndNC:  // for Wood
                default:
                    ConvertPanelInfoFromNCandLabel();
                    break;
            }
        }

        //according to the sheet info list recreate a new panel xml file.
        private void GenerateXmlFile(List<SheetInfo> sheetInfoList)
        {
            WorkinglistManager m_Manager = new WorkinglistManager();
            if (sheetInfoList.Count <= 0)
                return;

            m_Manager.SavePanelXml(sheetInfoList);
        }

        /// <summary>
        /// After the user confirms, deletes every gathered entry (honouring an armed get-all flag),
        /// and then recursively deletes each folder marked bSelected under the browser's current
        /// path.
        /// </summary>
        private void RemoveSelectedFile()
        {


            DialogResult userConfirm = ShowMessageBox.Show(ResMap.Lookup("MMI::Program::DelFileCheck"), "Delete Confirm", Frm_MMIMessageBox.InputButton.OKCancel);
            if (userConfirm != DialogResult.OK)
                return;

            List<WorkFolder> selectedFolderList = GetAllSelectedFolderAndFilesInfo(m_isGetAllFile,"");
            List<SelectFileInfo> allFilesAndFolder = ExpandWorkFolderToSelectFile(selectedFolderList);

            if (allFilesAndFolder.Count <= 0)
                return;

            // When user enter right into folder A , this function gets the folder A path.
            string szCurrPath = m_ScrFileSys.GetCurrentPath();

            Frm_ProgressBox pb = new Frm_ProgressBox();
            int percent = 0;
            int dealWithNum = 0;
            for (int i = 0; i < allFilesAndFolder.Count;++i)
            {
                SelectFileInfo file = allFilesAndFolder[i];
                dealWithNum++;
                // Integer percentage: with 3 entries the box reads 33, 66 and 100.
                percent = dealWithNum*100 / allFilesAndFolder.Count;
                pb.Update(file.FileSourcePath, percent);
                Disk.File.CheckAndRemove(file.FileSourcePath);
            }
            for (int i = 0; i < selectedFolderList.Count; ++i)
            {
                WorkFolder folder = selectedFolderList[i];
                if (folder.bSelected)
                {
                    string path = szCurrPath + "\\" + folder.RelativePath;
                    Directory.Delete(path, true);
                }
            }
            pb.Close();
        }

        /// <summary>
        /// Overwrites the converter XML with a single ExtensionName element holding the current
        /// extension, creating the Common folder under SystemData when it is missing.
        /// </summary>
        private void SetConverterVariableXml()
        {
            string szDirPath = GlobalVariable.SystemData + "\\Common";
            if (false == Disk.Dir.Exist(szDirPath, true))
            {
                Disk.Dir.CheckAndCreate(szDirPath);
            }

            XmlDocument doc = new XmlDocument();
            XmlElement MainNode = doc.CreateElement("ConverterVairable");
            doc.AppendChild(MainNode);
           
            XmlElement node1 = doc.CreateElement("ExtensionName");
            node1.SetAttribute("Value", GlobalVariable.DefaultExtensionName);
            
            MainNode.AppendChild(node1);

            doc.Save(GlobalVariable.ConverterVariblePath);
        }

        /// <summary>
        /// Without the file the extension defaults to ".nc". Otherwise the Value attribute of
        /// ExtensionName is used. A null XmlResolver stops the load from fetching any external
        /// resource.
        /// </summary>
        private void CheckAndLoadConverterVariable()
        {
            if (false == Disk.File.Exist(GlobalVariable.ConverterVariblePath))
            {
                GlobalVariable.DefaultExtensionName = ".nc";
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(GlobalVariable.ConverterVariblePath);

            XmlNode node = doc.SelectSingleNode("ConverterVairable/ExtensionName");
            XmlElement ele = (XmlElement)node;
            string value = ele.GetAttribute("Value");
            GlobalVariable.DefaultExtensionName = value;
        }

        /// <summary>
        /// Returns true when the CNC is in any state other than EmergencyStop or Idle: it is busy
        /// and imports are refused.
        /// </summary>
        private bool isSystemBusy()
        {
            bool isBusy = (Cnc.State.CncStatus != Cnc.ECncStatus.EmergencyStop &&
                            Cnc.State.CncStatus != Cnc.ECncStatus.Idle);
            if (isBusy)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Keeps folder and file order, which the NC list relies on before any station sorting.
        /// </summary>
        private List<SelectFileInfo> GetFilesInTheSameFileType(List<WorkFolder> FolderList ,EFileType EFileTypeWannaGet)
        {
            List<SelectFileInfo> allFiles = this.ExpandWorkFolderToSelectFile(FolderList);
            List<SelectFileInfo> retFiles = new List<SelectFileInfo>();
            for (int i = 0; i < allFiles.Count; i++)
            {
                if (allFiles[i].FileType == EFileTypeWannaGet)
                    retFiles.Add(allFiles[i]);
            }
            return retFiles;
        }

        private List<SelectFileInfo> GetFilesInTheSameFileType(List<SelectFileInfo> FileInfoList, EFileType EFileTypeWannaGet)
        {
            List<SelectFileInfo> sameFilesInfo = new List<SelectFileInfo>();
            for (int i = 0; i < FileInfoList.Count; i++)
            {
                if (FileInfoList[i].FileType == EFileTypeWannaGet)
                    sameFilesInfo.Add(FileInfoList[i]);
            }
            return sameFilesInfo;
        }

        /// <summary>
        /// The type of each file under the folder comes from SelectFileInfo's constructor, and only
        /// the matching source paths are returned.
        /// </summary>
        private List<string> GetFileWithSameTypeInFolder(SelectFileInfo SelectFolder, EFileType EFileTypeWannaGet)
        {
            List<string> ret = new List<string>();

            List<string> allFiles = new List<string>();
            Disk.GetAllSubFiles(allFiles, SelectFolder.FileSourcePath);
            for (int i = 0; i < allFiles.Count; ++i)
            {
                SelectFileInfo curFile = new SelectFileInfo(allFiles[i]);
                if (curFile.FileType == EFileTypeWannaGet)
                    ret.Add(curFile.FileSourcePath);
            }
            return ret;
        }

        /// <summary>
        /// A label belongs to the NC name when the first case-insensitive occurrence of that name
        /// in the label's file name is followed by a character that is not a letter or digit. What
        /// comes before that occurrence is not checked.
        /// </summary>
        private List<string> AddLabelInfoToList(string szNCFileNameWithNoExtension, List<SelectFileInfo> LabelInfoList )
        {
            List<string> retLabels = new List<string>();

            for (int i = 0; i < LabelInfoList.Count; i++)
            {
                // The NC name must not go on in the label's name: "NC1_2.jpg" is of "NC1", "NC10_2.jpg" is not.
                int nPos = LabelInfoList[i].FileName.IndexOf(szNCFileNameWithNoExtension, StringComparison.OrdinalIgnoreCase);
                if (nPos >= 0 && !char.IsLetterOrDigit(LabelInfoList[i].FileName, nPos + szNCFileNameWithNoExtension.Length))
                {
                    retLabels.Add(LabelInfoList[i].FileName);
                }
            }
            return retLabels;
        }



        /// <summary>
        /// Compares the data folder's free space with the summed sizes of the files. XML mode
        /// doubles the need, so 300 MB of files require 600 MB free.
        /// </summary>
        private bool CheckRestDiskSpaceEnough(List<SelectFileInfo> FilesNeedToCopyIn)
        {
            string szDriveName = GlobalVariable.DataFolder;
            long diskSize = (long)Calleno.MMICommon.Tools.Disk.GetFreeSpace(szDriveName);

            long allFileSize = GetAllFileTotalSize(FilesNeedToCopyIn);

            // Is mode LoadFromXml is opened ? Twice the space is needed.
            if (GlobalVariable.Params.EListFileType == ELoadFileType.LoadFromXml)
            {
                allFileSize = allFileSize * 2;
            }

            if (diskSize < allFileSize)
            {
                return false;
            }
            return true;
        }

        private long GetAllFileTotalSize(List<SelectFileInfo> Files)
        {
            long ret = 0;
            for (int i = 0; i < Files.Count; ++i)
            {
                long curFileSize = (long)Calleno.MMICommon.Tools.Disk.File.GetSize(Files[i].FileSourcePath);
                ret += curFileSize;
            }
            return ret;
        }

        // setting 2 work station 
        private List<SelectFileInfo> SetStationNumToTwoWorkStationType(List<SelectFileInfo> NCList)
        {
            for (int i = 0; i < NCList.Count; ++i)
            {
                if(i % 2 == 0)
                    NCList[i].WorkStationNum = 1;
                else if (i % 2 == 1)
                     NCList[i].WorkStationNum = 2;
            }
            return NCList;
        }

        /// <summary>
        /// Counts only the direct files and subfolders of the current folder, the same set that
        /// get-all mode takes, and asks the user to confirm.
        /// </summary>
        private bool isUserSureToGetAllItem()
        {
            string szFolderPath = m_ScrFileSys.GetCurrentPath();
            string[] subDirs = Directory.GetDirectories(szFolderPath);
            string[] subFilePath = Directory.GetFiles(szFolderPath);

            int fileAmount = subFilePath.Length;
            int folderAmount = subDirs.Length;

            string queryMsg = "請注意您即將操作檔案數量: " + fileAmount + "  文件夾數量: " + folderAmount;

            DialogResult userConfirm = ShowMessageBox.Show(queryMsg, "Fast Import", Frm_MMIMessageBox.InputButton.OKCancel);
            if (userConfirm != DialogResult.OK)
                return false;

            return true;
        }


        private bool isXmlExisted()
        {
            if (!File.Exists(GlobalVariable.Params.szWorkinglistFilePath))
                return false;
            return true;
        }

        private void ShowImportSuceed()
        {
            ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Import::Success"), "Import Succeed");
        }
        #endregion

    }
}
