/*
 * Copies configured backup batches between a PC-side emulator tree and a CNC over TCP, and only
 * works in TCP mode. Cnc2Pc is two-step: CopyFromCnc2Pc downloads each file or folder of a named
 * batch into a staging folder under the emulator root, and ContinueCopyFromCnc2Pc later copies the
 * staged tree onto the emulator root and deletes the stage. Pc2Cnc copies the batch's PC sources
 * into a second staging folder laid out by their CNC paths under DiskA and DiskC. It then writes
 * an installer XML describing those folders, zips the whole stage, renames the zip with its CRC
 * and sends it to the CNC. The CNC installs it, and the result reaches this class through the
 * transfer dialog's Stopped callback. Error text is passed between steps through the m_sz message
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Calleno.IPlugins;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Dir = Calleno.MMICommon.Tools.Disk.Dir;
using File = Calleno.MMICommon.Tools.Disk.File;
using Timer = System.Windows.Forms.Timer;
using Tools = Calleno.MMICommon.Tools;
using Paths = Calleno.MMICommon.Paths;

namespace CustomBackup
{
    public class CrossBackup
    {
        enum EBackupState
        {
            Pc2Cnc, Cnc2Pc
        }

        enum EBackupTarget
        {
            File, Folder
        }

        /// <summary>
        /// Both staging paths are relative to the emulator root and end with a separator, which
        /// later path concatenation and prefix stripping rely on.
        /// </summary>
        private const string SZCnc2PcTempLoc = "\\DiskC\\Cnc2PcTmp\\";
        private const string SZPc2CncTempLoc = "\\DiskC\\Pc2CncTmp\\";
        private const string SZInstallerXml = "OpenInstallerConfigurationFile.xml";

        private string m_szEmulatorRootPath;
        private string m_szPc2CncTempLocation;
        private string m_szCnc2PcTempLocation;
        private string m_szErrMsg;
        /// <summary>
        /// Set by Packing to the CRC-renamed zip path; DipoleInstallSoftware reads it, so packing
        /// must run first.
        /// </summary>
        private string m_szCompressedFilename;
        /// <summary>
        /// Empty means the install succeeded; Install_Stopped sets it while the transfer dialog is
        /// running.
        /// </summary>
        private string m_szDipoleInstallErrMsg;

        private CrossBackupConfig m_Config;

        public CrossBackup(string szConfigPath)
        {
            m_Config = new CrossBackupConfig(szConfigPath);
            // The emulator root is taken as three levels above the startup folder and ends with a
            // separator.
            m_szEmulatorRootPath = Path.GetFullPath(Application.StartupPath + "\\..\\..\\..\\");
            m_szCnc2PcTempLocation = m_szEmulatorRootPath + SZCnc2PcTempLoc;
            m_szPc2CncTempLocation = m_szEmulatorRootPath + SZPc2CncTempLoc;
        }

        #region Cnc2Pc

        /// <summary>
        /// Returns false without a message when not in TCP mode or when the batch name is unknown;
        /// files are downloaded before folders, and a file failure skips the folders.
        /// </summary>
        public bool CopyFromCnc2Pc(string szBatchName)
        {
            if (!OcApiTCP.IsTCPMode())
            {
                return false;
            }

            // Any leftover stage from an earlier run is deleted so only this batch is staged.
            ClearAndCreateCnc2PcTempLocations();

            Batch found;
            bool bIsBatchFound = FindBatch(szBatchName, m_Config.Cnc2Pc, out found);
            if (!bIsBatchFound)
            {
                return false;
            }

            bool bIsFilesSucceed = DownloadFromCnc(found.FileBackup, EBackupTarget.File);
            if (!bIsFilesSucceed)
            {
                ShowMessageBox.Show("File transfer failed: \r\n" + m_szErrMsg);
                return false;
            }

            bool bIsDirSucceed = DownloadFromCnc(found.FolderBackup, EBackupTarget.Folder);
            if (!bIsDirSucceed)
            {
                ShowMessageBox.Show("Folder transfer failed: \r\n" + m_szErrMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies every staged file onto the emulator root, keeping its path relative to the stage:
        /// a staged file ending in "Cnc2PcTmp\DiskA\x.txt" goes to the root plus "\DiskA\x.txt". A
        /// failed file does not stop the loop, and the stage is removed whether or not every copy
        /// succeeded.
        /// </summary>
        public bool ContinueCopyFromCnc2Pc()
        {
            if (!Dir.Exist(m_szCnc2PcTempLocation, true))
            {
                return false;
            }

            List<string> szSrcList = new List<string>();
            Tools.Disk.GetAllSubFiles(szSrcList, m_szCnc2PcTempLocation);
            string szCnc2PcFullPath = Path.GetFullPath(m_szCnc2PcTempLocation);
            Frm_ProgressBox progressBox = new Frm_ProgressBox();
            bool bIsSucceed = true;
            for (int i = 0; i < szSrcList.Count; ++i)
            {
                string szCncSource = szSrcList[i];
                // Stripping the normalised stage prefix leaves the path relative to the stage,
                // which is then joined to the emulator root.
                string szPcDest = szCncSource.Substring(szCnc2PcFullPath.Length);
                szPcDest = m_szEmulatorRootPath + "\\" + szPcDest;
                // Progress is computed before the copy, so with 4 files the box shows 0, 25, 50
                // and 75 and never 100.
                int nProgress = i * 100 / szSrcList.Count;
                progressBox.Update(szCncSource, nProgress);
                try
                {
                    System.IO.File.Copy(szCncSource, szPcDest, true);
                }
                catch
                {
                    bIsSucceed = false;
                }
            }

            if (!bIsSucceed)
            {
                progressBox.Close();
                Calleno.MMICommon.Tools.Disk.Dir.CheckAndRemove(m_szCnc2PcTempLocation);
                string szFailedMsg = ResMap.Lookup("CrossBackup::Cnc2PcConfirm") + "Failed!";
                ShowMessageBox.Show(szFailedMsg);
                return false;
            }
            progressBox.Close();
            Tools.Disk.Dir.CheckAndRemove(m_szCnc2PcTempLocation);
            return true;
        }

        #endregion Cnc2Pc

        #region Pc2Cnc

        /// <summary>
        /// Steps run in order: stage files, stage folders, build the package, send and install; the
        /// first failing step ends the call, and the last step's result is returned.
        /// </summary>
        public bool CopyFromPc2Cnc(string szBatchName)
        {
            if (!OcApiTCP.IsTCPMode())
            {
                return false;
            }

            // Recreates the stage with empty DiskA and DiskC subfolders, which getInstallDir later
            // inspects.
            ClearAndCreatePc2CncTempLocations();

            Batch found;
            bool bIsBatchFound = FindBatch(szBatchName, m_Config.Pc2Cnc, out found);
            if (!bIsBatchFound)
            {
                return false;
            }

            bool bIsFilesSucceed = PrepareFromPc(found.FileBackup, EBackupTarget.File);
            if (!bIsFilesSucceed)
            {
                ShowMessageBox.Show("File copy failed: \r\n" + m_szErrMsg);
                return false;
            }

            bool bIsDirSucceed = PrepareFromPc(found.FolderBackup, EBackupTarget.Folder);
            if (!bIsDirSucceed)
            {
                ShowMessageBox.Show("Folder copy failed: \r\n" + m_szErrMsg);
                return false;
            }

            bool bIsZipSuccess = BuildInstallPackage();
            if (!bIsZipSuccess)
            {
                string szFailedMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                ShowMessageBox.Show(szFailedMsg);
                return false;
            }

            bool bIsCopySucceed = DipoleInstallSoftware();
            return bIsCopySucceed;
        }

        #endregion Pc2Cnc

        #region Util

        /// <summary>
        /// In TCP mode the path is resolved from the startup folder to the emulator's SysData
        /// folder; otherwise the local CNC SysData path is used.
        /// </summary>
        public static string GetPcEmulatorSysDataPath()
        {
            string szPath = string.Empty;
            if (OcApiTCP.IsTCPMode())
            {
                szPath = Application.StartupPath + "\\..\\..\\SysData";
            }
            else
            {
                szPath = Paths.CncDir.SysData;
            }
            return szPath;
        }

        #endregion Util

        #region Pc2Cnc Temp Util

        private void ClearAndCreatePc2CncTempLocations()
        {
            Dir.CheckAndRemove(m_szPc2CncTempLocation);
            Dir.CheckAndCreate(m_szPc2CncTempLocation);
            string szTempLocPc2CncDiskA = getTempLocPc2CncDiskA();
            Dir.CheckAndCreate(szTempLocPc2CncDiskA);
            string szTempLocPc2CncDiskC = getTempLocPc2CncDiskC();
            Dir.CheckAndCreate(szTempLocPc2CncDiskC);
        }

        private string getTempLocPc2CncDiskC()
        {
            string szTempLocPc2CncDiskC = m_szPc2CncTempLocation + "\\DiskC";
            return szTempLocPc2CncDiskC;
        }

        private string getTempLocPc2CncDiskA()
        {
            string szTempLocPc2CncDiskA = m_szPc2CncTempLocation + "\\DiskA";
            return szTempLocPc2CncDiskA;
        }

        #endregion Pc2Cnc Temp Util

        #region Transfer Util

        private void ClearAndCreateCnc2PcTempLocations()
        {
            Dir.CheckAndRemove(m_szCnc2PcTempLocation);
            Dir.CheckAndCreate(m_szCnc2PcTempLocation);
        }

        /// <summary>
        /// Matches names case-insensitively and returns the first match; when nothing matches, it
        /// returns false with an empty, unnamed batch rather than null.
        /// </summary>
        private bool FindBatch(string szBatchName, List<Batch> source, out Batch resultBatch)
        {
            List<Batch> result = new List<Batch>();
            for (int i = 0; i < source.Count; ++i)
            {
                Batch batch = source[i];
                bool bNameIgnoreCaseEquals = batch.Name.Equals(
                    szBatchName, StringComparison.OrdinalIgnoreCase);
                if (bNameIgnoreCaseEquals)
                {
                    resultBatch = batch;
                    return true;
                }
            }
            resultBatch = new Batch("", new List<BackupLocation>(), new List<BackupLocation>());
            return false;
        }

        /// <summary>
        /// Stops at the first failed location and records it in m_szErrMsg; an empty list returns
        /// true without any transfer.
        /// </summary>
        private bool DownloadFromCnc(List<BackupLocation> list, EBackupTarget target)
        {
            bool bIsSucceed = true;

            Frm_ProgressBox progressBox = new Frm_ProgressBox();
            for (int i = 0; i < list.Count; ++i)
            {
                BackupLocation loc = list[i];
                int nProgress = i * 100 / list.Count;
                // The PC location is used as the path inside the Cnc2Pc stage, so
                // ContinueCopyFromCnc2Pc can map it back to the emulator root.
                string szFullDstFilePath = getTempFileFullPath(EBackupState.Cnc2Pc, loc.PcLoc);
                progressBox.Update(szFullDstFilePath, nProgress);
                string szTempDirFullPath = Path.GetDirectoryName(szFullDstFilePath);

                // Creates the parent folder first so the download has a place to write into.
                if (!Dir.Exist(szTempDirFullPath, true))
                {
                    Dir.CheckAndCreate(szTempDirFullPath);
                }

                bIsSucceed = DownloadToPc(target, szFullDstFilePath, loc.CncLoc);
                if (!bIsSucceed)
                {
                    m_szErrMsg = "Failed From Cnc: " + loc.CncLoc + "\r\n" +
                                 "To Pc:" + loc.PcLoc;
                    break;
                }
            }
            progressBox.Close();
            return bIsSucceed;
        }

        /// <summary>
        /// Files go through the single-file syncer and folders through the directory downloader;
        /// both take the PC path first and the CNC path second.
        /// </summary>
        private bool DownloadToPc(EBackupTarget target, string szPcLoc, string szCncLoc)
        {
            bool bIsSucceed = false;
            PCNCFileSyncer fileSyncer;
            PcNcDirDownload dirDownloader;
            switch (target)
            {
                case EBackupTarget.File:
                    fileSyncer = new PCNCFileSyncer();
                    bIsSucceed = fileSyncer.CncFileTransferToPC(szPcLoc, szCncLoc);
                    break;
                case EBackupTarget.Folder:
                    dirDownloader = new PcNcDirDownload();
                    bIsSucceed = dirDownloader.Start(szPcLoc, szCncLoc);
                    break;
                default:
                    return false;
            }
            return bIsSucceed;
        }

        /// <summary>
        /// Appends the given path to the stage that matches the direction with no separator,
        /// relying on the stage path ending in one.
        /// </summary>
        private string getTempFileFullPath(EBackupState state, string szFilePath)
        {
            string szstateDirectoryPath = string.Empty;
            switch (state)
            {
                case EBackupState.Pc2Cnc:
                    szstateDirectoryPath = m_szPc2CncTempLocation;
                    break;
                case EBackupState.Cnc2Pc:
                    szstateDirectoryPath = m_szCnc2PcTempLocation;
                    break;
            }
            return szstateDirectoryPath + szFilePath;
        }

        /// <summary>
        /// Here the CNC location names the path inside the Pc2Cnc stage, so the staged tree mirrors
        /// the CNC disk layout, for example DiskC\x.
        /// </summary>
        private bool PrepareFromPc(List<BackupLocation> list, EBackupTarget target)
        {
            Frm_ProgressBox progressBox = new Frm_ProgressBox();
            for (int i = 0; i < list.Count; ++i)
            {
                BackupLocation loc = list[i];
                int nProgress = i * 100 / list.Count;
                string szPcSrcPath = getPcLocActualPath(loc.PcLoc);
                string szCncDstPath = getTempFileFullPath(EBackupState.Pc2Cnc, loc.CncLoc);
                progressBox.Update(szCncDstPath, nProgress);
                if (!PrepareData(target, szPcSrcPath, szCncDstPath))
                {
                    m_szErrMsg = "Failed From Pc: " + loc.PcLoc + "\r\n" +
                                 "To Cnc:" + loc.CncLoc;
                    progressBox.Close();
                    return false;
                }
            }
            progressBox.Close();
            return true;
        }

        /// <summary>
        /// A folder source that does not exist fails the step, while a missing file is left to
        /// File.CopyFile to report.
        /// </summary>
        private bool PrepareData(EBackupTarget target, string szPcLoc, string szCncLoc)
        {
            switch (target)
            {
                default:
                    break;
                case EBackupTarget.File:
                    return File.CopyFile(szPcLoc, szCncLoc, false, false);
                case EBackupTarget.Folder:
                    if (!Dir.Exist(szPcLoc, true))
                    {
                        return false;
                    }
                    Dir.Copy(szPcLoc, szCncLoc, true);
                    break;
            }
            return true;
        }

        private string getPcLocActualPath(string szPcRelativeLoc)
        {
            return m_szEmulatorRootPath + "\\" + szPcRelativeLoc;
        }

        /// <summary>
        /// The installer XML is written into the stage before packing, so it is included in the
        /// zip.
        /// </summary>
        private bool BuildInstallPackage()
        {
            string szInstallConfigFile = m_szPc2CncTempLocation + "\\" + SZInstallerXml;
            ProcessInstallConfigFile(szInstallConfigFile);

            // "CRC" in this name is a placeholder that Packing replaces with the checksum, for
            // example "package_1A2B.zip".
            string szCompressedFile = m_szPc2CncTempLocation + "package_CRC.zip";
            bool bIsSucceed = Packing(szCompressedFile);

            return bIsSucceed;
        }

        private bool Packing(string szFullFilename)
        {
            List<string> szSrcList = new List<string>();
            // The file list is taken before the zip is created, so the zip does not include
            // itself.
            Tools.Disk.GetAllSubFiles(szSrcList, m_szPc2CncTempLocation);

            string szPc2CncFullPath = Path.GetFullPath(m_szPc2CncTempLocation);
            string[] szDisplayFileName = new string[szSrcList.Count];
            for (int i = 0; i < szSrcList.Count; ++i)
            {
                // The full stage path ends with its separator, leaving entry names relative to the
                // stage, such as "DiskA\x.txt".
                szDisplayFileName[i] = Path.GetFullPath(szSrcList[i]).Substring(szPc2CncFullPath.Length);
            }

            // A zip that failed midway is not sent: the error string from CompressFile is shown.
            string szZipErrMsg = CompressFile(szSrcList.ToArray(), szDisplayFileName, szFullFilename, 5, "crossbackup");
            if (szZipErrMsg != "")
            {
                ShowMessageBox.Show(szZipErrMsg);
                return false;
            }

            string szCRC = string.Empty;
            // A CRC failure returns false with no message here; CopyFromPc2Cnc then shows the CRC
            // failure text.
            if (!File.GetCRC(szFullFilename, ref szCRC))
            {
                return false;
            }
            string szFilename = File.NameAndExt(szFullFilename);
            string szPath = File.Path(szFullFilename);
            // Replaces every "CRC" in the name with the computed checksum, and the zip is moved to
            // that new name.
            string szNewFileName = szFilename.Replace("CRC", szCRC);
            m_szCompressedFilename = szPath + "\\" + szNewFileName;
            File.CheckAndMove(szFullFilename, m_szCompressedFilename);
            return true;
        }

        /// <summary>
        /// Sends the zip to the CNC's ServerTmp folder as "Software." plus its name, for example
        /// "Software.package_1A2B.zip", and asks for a Setup install once the transfer has stopped.
        /// </summary>
        private bool DipoleInstallSoftware()
        {
            string szFilename = File.NameAndExt(m_szCompressedFilename);
            string szDirPath = Path.GetDirectoryName(m_szCompressedFilename);

            Frm_TCPFileSend fileTransfer = new Frm_TCPFileSend();
            fileTransfer.Stopped += Install_Stopped;
            List<TFileTransferParameter> parameters = new List<TFileTransferParameter>();
            TFileTransferParameter parameter = default(TFileTransferParameter);
            parameter.szLocalFileName = m_szCompressedFilename;
            parameter.szRemoteFileName = "\\DiskC\\ServerTmp\\Software." + szFilename;
            parameters.Add(parameter);

            Frm_TCPFileTransfer.TStoppedPara stoppedParam = default(Frm_TCPFileTransfer.TStoppedPara);
            stoppedParam.SuccessMessage = ResMap.Lookup("MMI::Setup::Msg_Reboot");
            stoppedParam.FailMessage = ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup");
            stoppedParam.Method = OcApiTCP.TModifyMethods.Setup;
            fileTransfer.StoppedParameter = stoppedParam;
            fileTransfer.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");
            // Install_Stopped replaces this message when the transfer dialog stops before Start
            // returns; otherwise the install counts as failed.
            m_szDipoleInstallErrMsg = ResMap.Lookup("MMI::Setup::CopyFail");
            fileTransfer.Start(parameters);

            return m_szDipoleInstallErrMsg.Length == 0;
        }

        /// <summary>
        /// Runs when the transfer dialog stops, and sets the error message that
        /// DipoleInstallSoftware tests. On a successful transfer it calls OcApiTCP.Install with the
        /// Setup method, and on a successful install it blocks while the CNC writes back.
        /// </summary>
        private void Install_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            if (e.FinishStatus == Frm_TCPFileTransfer.TFinish.Success)
            {
                //after the file transfered
                m_szDipoleInstallErrMsg = string.Empty;
                OcApiTCP.TModifyError result = OcApiTCP.Install(e.CallBackParameter.Method);
                if (result == OcApiTCP.TModifyError.Success)
                {
                    m_szDipoleInstallErrMsg = string.Empty;
                    WaitForCncWriteBack();
                }
                else
                {
                    m_szDipoleInstallErrMsg = ResMap.Lookup("MMI::Setup::CopyFail") +
                                              "\r\n Errcode: " + result +
                                              "\r\n" + e.CallBackParameter.FailMessage;
                }
            }
            else
            {
                m_szDipoleInstallErrMsg = ResMap.Lookup("MMI::Setup::CopyFail");
            }
        }

        /// <summary>
        /// Blocks the calling thread for about 7.3 seconds: seven 1000 ms steps showing 0, 14, 28,
        /// 42, 57, 71 and 85 percent, then 100 percent and a 300 ms pause.
        /// </summary>
        private void WaitForCncWriteBack()
        {
            int nNormalInterval = 1000;
            int nTimes = 7;
            string szShowMessage = ResMap.Lookup("Fenu::ProgramFileManager::FileTransfer");
            Frm_ProgressBox progressBox = new Frm_ProgressBox();
            for (int i = 0; i < nTimes; i++)
            {
                int nProgress = (100*i/nTimes);
                progressBox.Update(szShowMessage, nProgress);
                SystemSleep(nNormalInterval);
            }
            progressBox.Update(szShowMessage, 100);
            SystemSleep(nNormalInterval*3/10);
        }

        private void SystemSleep(int nInervalInms)
        {
            System.Threading.Thread.Sleep(nInervalInms);
        }

        /// <summary>
        /// Builds an OpenInstaller document with one Install entry. The entry has a recursive
        /// Directory element for each non-empty staged disk, for example source "DiskA" and
        /// destination "\DiskA". It also holds an empty WindowsRegistry element.
        /// </summary>
        private void ProcessInstallConfigFile(string szConfigFile)
        {
            string[] szInstallDir = getInstallDir();

            XmlDocument xmlDoc = new XmlDocument();

            XmlElement rootElement = xmlDoc.CreateElement("OpenInstaller");
            xmlDoc.AppendChild(rootElement);

            XmlNode folderInstall = xmlDoc.CreateElement("Install");
            XmlAttribute folderName = xmlDoc.CreateAttribute("name");
            folderName.Value = "Cross Backup from PC";
            XmlAttribute folderVersion = xmlDoc.CreateAttribute("version");
            folderVersion.Value = "0.0.0";
            folderInstall.Attributes.Append(folderName);
            folderInstall.Attributes.Append(folderVersion);
            for (int i = 0; i < szInstallDir.Length; ++i)
            {
                XmlNode directory = xmlDoc.CreateElement("Directory");
                XmlAttribute sourceName = xmlDoc.CreateAttribute("source");
                sourceName.Value = szInstallDir[i];
                XmlAttribute destinationName = xmlDoc.CreateAttribute("destination");
                destinationName.Value = "\\" + szInstallDir[i];
                XmlAttribute recursiveName = xmlDoc.CreateAttribute("recursive");
                recursiveName.Value = "True";
                folderInstall.AppendChild(directory);
                directory.Attributes.Append(sourceName);
                directory.Attributes.Append(destinationName);
                directory.Attributes.Append(recursiveName);
                folderInstall.AppendChild(directory);
            }

            rootElement.AppendChild(folderInstall);

            XmlNode registryInstall = xmlDoc.CreateElement("WindowsRegistry");
            rootElement.AppendChild(registryInstall);

            xmlDoc.Save(szConfigFile);
        }

        /// <summary>
        /// Returns an empty string on success, or the localised zip-failure text followed by the
        /// exception message. Each file is stored under the matching displayfiles name, so both
        /// arrays must have the same length and order.
        /// </summary>
        private string CompressFile(string[] files, string[] displayfiles,
                                    string zipFileName, int level, string strComment)
        {
            Frm_ProgressBox progressDlg = new Frm_ProgressBox();

            try
            {
                string[] filenames = files;

                // FileMode.Create overwrites any zip left at the same path.
                using (FileStream sourceFile = new FileStream(zipFileName, FileMode.Create))
                using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream output = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(sourceFile))
                {
                    output.SetLevel(level);
                    int iIndex = 0;

                    for (int i = 0; i < filenames.Length; i++)
                    {
                        int nProgress = (iIndex*100)/(filenames.Length);

                        progressDlg.Update(displayfiles[iIndex], nProgress);

                        string file = filenames[i];
                        ICSharpCode.SharpZipLib.Zip.ZipEntry entry =
                            new ICSharpCode.SharpZipLib.Zip.ZipEntry(displayfiles[iIndex]);
                        output.PutNextEntry(entry);

                        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            fs.Seek(0, SeekOrigin.End);
                            long iFullLen = fs.Position;
                            fs.Seek(0, SeekOrigin.Begin);
                            byte[] buffer = new byte[4096];

                            int size = 0;
                            // Copies the file into the current zip entry in 4096-byte chunks until
                            // Read returns 0.
                            while ((size = fs.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, size);
                            }
                            fs.Close();
                        }
                        iIndex++;
                    }

                    if (strComment.Length > 0)
                        output.SetComment(strComment);

                    output.Finish();
                    output.Close();

                    sourceFile.Close();
                }
            }
            catch (Exception ex)
            {
                progressDlg.Close();
                string errMsg = ResMap.Lookup("MMI::ZipFileFail") + "\n" + ex.Message;
                return errMsg;
            }
            progressDlg.Close();
            return "";
        }

        /// <summary>
        /// Lists only the disks with at least one staged file, DiskA before DiskC, so empty disks
        /// get no install directory.
        /// </summary>
        private string[] getInstallDir()
        {
            List<string> result = new List<string>();
            List<string> szSrcListA = new List<string>();
            string szTempLocPc2CncDiskA = getTempLocPc2CncDiskA();
            Tools.Disk.GetAllSubFiles(szSrcListA, szTempLocPc2CncDiskA);
            if (szSrcListA.Count > 0)
            {
                result.Add("DiskA");
            }

            List<string> szSrcListC = new List<string>();
            string szTempLocPc2CncDiskC = getTempLocPc2CncDiskC();
            Tools.Disk.GetAllSubFiles(szSrcListC, szTempLocPc2CncDiskC);
            if (szSrcListC.Count > 0)
            {
                result.Add("DiskC");
            }

            return result.ToArray();
        }

        #endregion Transfer Util
    }
}
