using System.IO;
using static Calleno.MMICommon.Tools.Disk;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.MMICommon.Paths;
using File = Calleno.MMICommon.Tools.Disk.File;

namespace Calleno.IPlugins
{
    /// <summary>
    /// copy data to NC folder*
    /// </summary>
    public class CncFileSyncer
    {
        /// <summary>
        /// Copy data to NC folder
        /// </summary>
        /// <param name="szWorkIndex"></param>
        /// <param name="type"></param>
        /// <param name="szFilename"></param>
        public void SyncFile(string szWorkIndex, EFileType type, string szFilename)
        {
            // Source is the work-index data folder, destination is the GNC work path for Cycle and
            // Xml and the CNC work path for everything else.
            string szSrcPath = GetDataPath(szWorkIndex, type, szFilename);
            string szDstPath = GetDestinationPath(type, szFilename);
            // The two flags are passed as false to the shared disk helper for every copy in this
            // class.
            File.CopyFile(szSrcPath, szDstPath, false, false);
        }

        /// <summary>
        /// Copy data to NC folder
        /// </summary>
        /// <param name="sheet"></param>
        public void SyncSheetData(SheetInfo sheet)
        {
            // Each panel needs both its NC program, named by PlateID, and its label cycle file,
            // named by LabelName.
            SyncFile(sheet.WorkIndex, EFileType.NC, sheet.PlateID);
            SyncFile(sheet.WorkIndex, EFileType.Cycle, sheet.LabelName);
        }

        /// <summary>
        /// Return data path in specify type
        /// </summary>
        /// <param name="szWorkIndex"></param>
        /// <param name="type"></param>
        /// <param name="szFilename"></param>
        /// <returns></returns>
        public string GetDataPath(string szWorkIndex, EFileType type, string szFilename)
        {
            string szDir = GetFolderPath(szWorkIndex, type);
            string szDataPath = szDir + "\\" + szFilename;
            return szDataPath;
        }

        /// <summary>
        /// Return folder path in specify type
        /// </summary>
        /// <param name="szWorkIndex"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetFolderPath(string szWorkIndex, EFileType type)
        {
            string szDataFolder = GlobalVariable.DataFolder;
            string szType = string.Empty;
            switch (type)
            {
                // Cycle and Xml files share the Xml subfolder, so a cycle file and an xml file
                // with the same name collide.
                case EFileType.Cycle:
                case EFileType.Xml:
                    szType = "Xml";
                    break;
                case EFileType.Label:
                    szType = "AutoLabel";
                    break;
                case EFileType.NC:
                default:
                    szType = "NC";
                    break;
            }
            // The result ends with a backslash, e.g. DataFolder\\W01\\Xml\\, and GetDataPath adds
            // one more, giving a doubled separator that Windows accepts.
            string szWorkPath = szDataFolder + "\\" +
                                szWorkIndex + "\\" +
                                szType + "\\";
            return szWorkPath;
        }

        /// <summary>
        /// Copy the file to CNC work path
        /// </summary>
        /// <param name="szFileFullname"></param>
        public void CopyToWorkPath(string szFileFullname)
        {
            string szFilename = Path.GetFileName(szFileFullname);
            string szDestPath = GlobalVariable.CNCWorkPath + "\\" + szFilename;
            File.CopyFile(szFileFullname, szDestPath, false, false);
        }

        /// <summary>
        /// Sync the panels to GNC work path
        /// </summary>
        public void SyncPanelFiles()
        {
            CncFileSyncer syncer = new CncFileSyncer();
            for (int i = 0; i < GlobalVariable.PanelInfoList.Count; i++)
            {
                SheetInfo sheet = GlobalVariable.PanelInfoList[i];
                syncer.SyncSheetData(sheet);
            }
        }

        /// <summary>
        /// Sync macro program to GNC work path
        /// </summary>
        public void SyncMacroFiles()
        {
            // Each macro is searched first in the NC folder and then in the macro folder.
            for (int idx = 0; idx < GlobalVariable.MacroFiles.Length; idx++)
            {
                string szFileName = GlobalVariable.MacroFiles[idx];
                string szMacroPath = GetMacroFileFullPath(szFileName);
                string szDestination = GlobalVariable.CNCWorkPath + "\\" + szFileName;
                File.CopyFile(szMacroPath, szDestination, false, false);
            }
        }

        /// <summary>
        /// Set the current printing path
        /// </summary>
        /// <param name="sheet">current Sheet Info</param>
        public void SyncPrintPath(SheetInfo sheet)
        {
            string szDir = GetFolderPath(sheet.WorkIndex, EFileType.Label);
            string szFullPath = Path.GetFullPath(szDir);
            // The full label folder path is put into R register 20060 as a string for the
            // controller to use.
            PLC.RRegister.PutString(GlobalVariable.R_LabelPrintPath, szFullPath);
        }

        /// <summary>
        /// Back up GNC work folder
        /// </summary>
        public void BackupGncCycleFolder(string szRenameTag)
        {
            string szPCWorkFolder = GlobalVariable.GncWorkPath + szRenameTag;
            // Only the CYCLE2 to CYCLE5 folders and the working-list file are moved back from the
            // tagged folder into the GNC work path.
            for (int idx = 2; idx <= 5; idx++)
            {
                string szSourcePath = szPCWorkFolder + "\\CYCLE" + idx.ToString();
                string szDestinationPath = GlobalVariable.GncWorkPath + "\\CYCLE" + idx.ToString();
                Dir.CheckAndMove(szSourcePath, szDestinationPath);
            }
            string szListfileSourcePath = szPCWorkFolder + "\\" + GlobalVariable.Params.szWorkinglistFileName;
            string szListfileDestinationPath = GlobalVariable.GncWorkPath + "\\" + GlobalVariable.Params.szWorkinglistFileName;
            File.CheckAndMove(szListfileSourcePath, szListfileDestinationPath);
        }

        #region private methods
        /// <summary>
        /// Return the full path of the specify filename
        /// May return from NC Directory or Macro Directory
        /// </summary>
        /// <param name="szFilename"></param>
        /// <returns></returns>
        private string GetMacroFileFullPath(string szFilename)
        {
            //all macro file is in NC, if not return from NC
            string szNCpath = Path.Combine(CncDir.NC, szFilename);
            if (System.IO.File.Exists(szNCpath))
            {
                return szNCpath;
            }

            //if not in NC, return from Macro
            string szMacroPath = Path.Combine(GlobalVariable.MacroPath, szFilename);
            // The macro path is returned even if the file does not exist there.
            return szMacroPath;
        }

        /// <summary>
        /// Return the destination of the CNC folder
        /// </summary>
        /// <param name="type">The data type in the file</param>
        /// <param name="szFilenmame">data file name</param>
        /// <returns></returns>
        private string GetDestinationPath(EFileType type, string szFilenmame)
        {
            string szWorkPath = string.Empty;
            switch (type)
            {
                case EFileType.Cycle:
                case EFileType.Xml:
                    szWorkPath = GlobalVariable.GncWorkPath;
                    break;
                default:
                    szWorkPath = GlobalVariable.CNCWorkPath;
                    break;
            }
            string szDestinationPath = szWorkPath + "\\" + szFilenmame;
            return szDestinationPath;
        }
        #endregion
    }
}
