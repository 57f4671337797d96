/*
 * Moves processing files between this machine and one remote server through the native FTP API.
 * Each public operation opens its own connection handle, drives a native call, polls progress
 * until it reaches 100 or reports -1, and disconnects before returning once connected.
 * ServerGetTransferFileList fills the transfer list by matching folder and extension.
 * SendFilesToDstServer then drains that list from its head, so after a failure the list holds only
 * the files not yet sent. DeleteFilesInServer lists the destination folder, queues the files whose
 * extension matches the rule, and deletes them in one batch.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.IPlugins
{
    /// <summary>
    /// Read-only description of one file from a server listing.
    /// </summary>
    public struct RemoteFileInformation
    {
        private string  m_szFileName;
        private string  m_szFileFullName;
        private DateTime m_CreateTime;
        private int m_nFileSize;

        public string FileName
        {
            get { return m_szFileName; }
        }
        public string FileFullName
        {
            get { return m_szFileFullName; }
        }
        public DateTime CreateTime
        {
            get { return m_CreateTime; }
        }
        public int FileSize
        {
            get { return m_nFileSize; }
        }


        public RemoteFileInformation(string szPath, string szFileName, DateTime createTime, int nFileSize)
        {
            m_szFileName = szFileName;
            // For example, path "D:\Out" and name "a.nc" give "D:\Out\a.nc".
            m_szFileFullName = szPath + @"\" + szFileName;

            m_CreateTime = createTime;
            m_nFileSize = nFileSize;
        }
    }

    public class RemoteFileServer
    {
        string m_ServerName;
        string m_ServerIP;
        string m_FolderName;
        /// <summary>
        /// Used as an extension filter both when selecting files to send and when picking files to
        /// delete.
        /// </summary>
        string m_FileNameRule;
        string m_DstPath;
        /// <summary>
        /// Files waiting to be uploaded; SendFilesToDstServer removes each one from the head once
        /// it is sent or skipped.
        /// </summary>
        List<SelectFileInfo> m_TransferFileList;

        public string ServerName { get { return m_ServerName; } }
        public string ServerIP { get { return m_ServerIP; } }
        public string FolderName { get { return m_FolderName; } }
        public string FileNameRule { get { return m_FileNameRule; } }
        public string DstPath { get { return m_DstPath; } }
        public List<SelectFileInfo> TransferFileList
        {
            get { return m_TransferFileList; }
            set { m_TransferFileList = value; }
        }

        #region Public Method
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="IP"></param>
        /// <param name="Folder"></param>
        /// <param name="Rule"></param>
        /// <param name="DstPath"></param>
        public RemoteFileServer(string Name, string IP, string Folder, string Rule, string DstPath)
        {
            m_TransferFileList = new List<SelectFileInfo>();
            // Trim is called on every argument, so a null argument throws here.
            m_ServerName = Name.Trim();
            m_ServerIP = IP.Trim();
            m_FolderName = Folder.Trim();
            m_FileNameRule = Rule.Trim();
            m_DstPath = DstPath.Trim();
        }

        /// <summary>
        /// 將檔案傳送至伺服器
        /// </summary>
        /// <returns> False = 任一檔案傳送失敗; True = 傳送成功</returns>
        public bool SendFilesToDstServer()
        {
            // Connect fills the handle; DisConnect releases it.
            IntPtr Handle = IntPtr.Zero;
            // When the connect fails there is no handle, so this exit does not disconnect.
            if (!SucceedToConnectServer(m_ServerIP, ref Handle))
            {
                return false;
            }

            Frm_ProgressBox Progress_UploadFile = new Frm_ProgressBox();
            int nPercent = 0;
            // The count is taken before the loop because items are removed as it runs; each pass
            // reads index 0, so i only counts passes for the percentage.
            int nCount = m_TransferFileList.Count;
            for (int i = 0; i < nCount; i++)
            {
                SelectFileInfo info = m_TransferFileList[0];
                if (info.FileType == EFileType.Folder)
                {
                    m_TransferFileList.RemoveAt(0);
                    continue;
                }

                string szDstFilePath = Path.Combine(m_DstPath, info.FileName);
                string szSrcPath = info.FileSourcePath;
                // The failing file is not removed, so it stays at the head of the list with every
                // unsent file after it.
                if (!SucceedSendFileToServer(ref Handle, szDstFilePath, szSrcPath))
                {
                    APIManager.DisConnect(Handle);
                    Progress_UploadFile.Update("End", 100);
                    return false;
                }

                m_TransferFileList.RemoveAt(0);
                // Integer division: with 4 files, the second pass gives 100 * 2 / 4 = 50.
                nPercent = 100 * (i + 1) / nCount;
                Progress_UploadFile.Update(m_ServerName + " is doing transfer file...", nPercent);
            }

            // An empty list, or a list whose last item was a folder, leaves the bar below 100, so
            // it is closed here.
            if (nPercent < 100)
                Progress_UploadFile.Update("End", 100);

            APIManager.DisConnect(Handle);
            return true;
        }

        /// <summary>
        /// 刪除對應之特殊檔名檔案
        /// </summary>
        /// <returns></returns>
        public bool DeleteFilesInServer()
        {
            IntPtr Handle = IntPtr.Zero;
            if (!SucceedToConnectServer(m_ServerIP, ref Handle))
            {
                return false;
            }

            bool bSuccess;
            // bSuccess is checked before FilesData because the listing returns null when
            // GetFileList fails.
            RemoteFileInformation[] FilesData = GetServerFilesInfo(m_DstPath, out bSuccess, ref Handle);
            if (!bSuccess)
            {
                APIManager.DisConnect(Handle);
                return false;
            }
            if (FilesData.Length <= 0)
            {
                ShowMessageBox.Show(m_ServerName + " has no files");
                APIManager.DisConnect(Handle);
                return false;
            }
   
            // Only the remote full name of each matching file is queued, with an empty source
            // path; Path.GetExtension includes the leading dot, so the rule is compared with a
            // dotted extension.
            foreach (RemoteFileInformation RmoveFileInfo in FilesData)
            {
                string szExt = Path.GetExtension(RmoveFileInfo.FileName);
                if (Str.Equ(szExt, m_FileNameRule, true))
                    bSuccess = APIManager.SetFilePath(Handle, RmoveFileInfo.FileFullName, "");
            }

            // DeleteFiles runs even when no file matched, and the result comes from the progress
            // poll that follows.
            bSuccess = APIManager.DeleteFiles(Handle);
            bSuccess = GetProcessWhenServerIsDoingSomething(ref Handle);
            if (!bSuccess)
            {
                ShowMessageBox.Show(m_ServerName + " Delete fail, please try again");
                APIManager.DisConnect(Handle);
                return false;
            }

            APIManager.DisConnect(Handle);
            return bSuccess;
        }

        /// <summary>
        /// 以選擇之檔案獲取值得傳送列表之內容
        /// </summary>
        public void ServerGetTransferFileList(ref List<SelectFileInfo> SelectItems)
        {
            // Called once per work folder of a batch, so it adds to the list; with neither
            // folder nor extension set nothing is chosen.
            if (m_FolderName.Length == 0 && m_FileNameRule.Length == 0)
                return;

            foreach (SelectFileInfo info in SelectItems)
            {
                if (info.FileType == EFileType.Folder) 
                    continue;

                // For example, folder "Job1" and file "a.nc" give "Job1\a.nc", which matches a
                // source "C:\Work\job1\A.NC" because the comparison ignores case; an empty folder
                // name leaves only the file name to match.
                string DstFilePath = Path.Combine(m_FolderName, info.FileName);
                bool bPathMatch = info.FileSourcePath.EndsWith(DstFilePath, StringComparison.OrdinalIgnoreCase);
                if (bPathMatch)
                {
                    string FileExt = Calleno.MMICommon.Tools.Disk.File.Ext(info.FileName);
                    // An empty rule accepts every extension.
                    if (m_FileNameRule.Length <= 0 || Str.Equ(m_FileNameRule, FileExt, true))
                    {
                        m_TransferFileList.Add(info);
                        // SelectFileInfo must be a reference type, because a struct foreach
                        // variable could not be assigned, so this flag is also set on the object
                        // in the caller's list.
                        info.bToExternalServer = true;
                    }
                }
            }
        }
        #endregion

        #region PrivateFunction
        /// <summary>
        /// 獲取檔案詳細資訊
        /// </summary>
        /// <param name="szPath"></param>
        /// <param name="bResult"></param>
        /// <param name="Handle"></param>
        /// <returns></returns>
        private RemoteFileInformation[] GetServerFilesInfo(string szPath, out bool bResult, ref IntPtr Handle)
        {
            int nBufLen = 0;
            // The listing buffer belongs to the handle.
            IntPtr buffer = IntPtr.Zero;
            // On failure null is returned without polling.
            bResult = APIManager.GetFileList(Handle, szPath, ref buffer, ref nBufLen);
            if (!bResult)
            {
                return null;
            }
           // The listing is parsed whatever the poll returns; bResult only passes the poll outcome
           // back to the caller.
           bResult = GetProcessWhenServerIsDoingSomething(ref Handle);
           // Records are 536 bytes: a null-terminated UTF-16 name in the first 512, a 4-byte size,
           // then a null-terminated ASCII date in the last 20. For example, nBufLen 1100 gives 2
           // records, and the trailing 28 bytes are ignored.
           int nFileCount = nBufLen / 536;
            RemoteFileInformation[] FilesInfo = new RemoteFileInformation[nFileCount];

            byte[] Rec_byte = new byte[536 * nFileCount];
            Marshal.Copy(buffer, Rec_byte, 0, Rec_byte.Length);

            int startIndex = 0;
            int FileIndex = 0;

            while (startIndex < Rec_byte.Length)
            {
                // The name is searched two bytes at a time for a UTF-16 terminator; if none is
                // found, -1 makes the length negative and GetString throws.
                int fileNameBound = FindNullChar(Rec_byte, startIndex, sizeof(char));
                string sFileName = UnicodeEncoding.Unicode.GetString(Rec_byte, startIndex,
                                    fileNameBound - startIndex);

                // BitConverter reads the size in the machine's byte order.
                int nFileSize = BitConverter.ToInt32(Rec_byte, startIndex + 512);
                int nStartByte = startIndex + 512 + 4;

                // The date is ASCII, so its terminator is searched one byte at a time.
                fileNameBound = FindNullChar(Rec_byte, nStartByte, sizeof(byte));    // 每個字元尾巴皆為 null
                DateTime dateTime = StringToDateTime(ASCIIEncoding.ASCII.GetString(Rec_byte,
                    nStartByte, fileNameBound - nStartByte));

                FilesInfo[FileIndex] = new RemoteFileInformation(szPath, sFileName, dateTime, nFileSize);
                startIndex += 536;
                FileIndex++;
            }

            return FilesInfo;
        }

        /// <summary>
        /// 獲取伺服器於處理檔案時之過程百分比
        /// </summary>
        /// <param name="Handle"></param>
        /// <returns></returns>
        private bool GetProcessWhenServerIsDoingSomething(ref IntPtr Handle)
        {
            bool bResult = true;

            int nPercent = 0;
            string szErrMsg = "";
            EStatus eStatus = EStatus.E_SUCCESS;
            Frm_ProgressBox Progress_ServerGetFileInfo = new Frm_ProgressBox();
            // The loop spins with no pause until the percent reaches 100 or equals -1; any other
            // value, including other negative values, keeps it looping.
            while (true)
            {
                APIManager.GetPercent(Handle, ref nPercent);
                if (nPercent >= 100)
                {
                    Progress_ServerGetFileInfo.Update("End", 100);
                    break;
                }
                else
                {
                    if (nPercent == -1)
                    {
                        // GetStatus is only used to fill the message, since this branch always
                        // returns false.
                        bResult = APIManager.GetStatus(Handle, ref eStatus, ref szErrMsg);
                        Progress_ServerGetFileInfo.Update("End", 100);
                        ShowMessageBox.Show("Error Occur : EStatus = " + eStatus.ToString() + "     ErrMsg = " + szErrMsg.ToString());
                        return false;
                    }
                    else
                    {
                        if (nPercent >= 0 && nPercent < 100)
                            Progress_ServerGetFileInfo.Update("Server is working, please wait", nPercent);
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// 僅有連線成功時返回 true
        /// 作為伺服器狀態確認，也可作為通知訊息之用
        /// </summary>
        /// <param name="Handle"></param>
        /// <returns></returns>
        private bool SucceedToConnectServer(string IP, ref IntPtr Handle)
        {
            // An exception from the native call, such as a missing DLL, is caught and reported
            // only as false, with no message.
            try
            {
                if (!APIManager.Connect(IP, ref Handle))
                {
                    ShowMessageBox.Show("Server Name: " + m_ServerName + " connect failed");
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 將單一檔案上傳至伺服器
        /// </summary>
        /// <param name="szDstPath"></param>
        /// <param name="szScrPath"></param>
        /// <param name="Handle"></param>
        /// <returns></returns>
        private bool SucceedSendFileToServer(ref IntPtr Handle, string szDstPath, string szScrPath)
        {
            // One destination and source pair is queued on the handle before the upload starts.
            APIManager.SetFilePath(Handle, szDstPath, szScrPath);
            int nPercent = 0;
            string szErrMsg = "";
            EStatus eStatus = EStatus.E_SUCCESS;
            try
            {
                APIManager.UploadFiles(Handle);
                // The upload is polled in the same way as GetProcessWhenServerIsDoingSomething,
                // but without a progress box.
                while (true)
                {
                    APIManager.GetPercent(Handle, ref nPercent);
                    if (nPercent >= 100)
                        break;
                    else if (nPercent == -1)
                    {
                        APIManager.GetStatus(Handle, ref eStatus, ref szErrMsg);
                        ShowMessageBox.Show("Error Occur : " + eStatus.ToString() + szErrMsg.ToString());
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 尋找結尾 null 字元位置
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="nStartIndex"></param>
        /// <returns></returns>
        private static int FindNullChar(byte[] buffer, int nStartIndex, int nBytesPerChar)
        {
            // Returns the offset of the first all-zero unit of nBytesPerChar bytes, or -1 if none
            // is found. For example, bytes 41 00 42 00 00 00 read in steps of 2 give units 0x0041
            // and 0x0042, then 0 at offset 4.
            int FindIndex = -1;
            for (int i = nStartIndex; i < buffer.Length; i += nBytesPerChar)
            {
                int AllChar = 0;
                for (int j = 0; j < nBytesPerChar; j++)
                    AllChar |= buffer[i + j] << 8 * j;

                if (AllChar == 0)
                {
                    FindIndex = i;
                    break;
                }
            }
            return FindIndex;
        }

        /// <summary>
        /// 將字串切割並轉成 DateTime
        /// </summary>
        /// <param name="szDate"></param>
        /// <returns></returns>
        private DateTime StringToDateTime(string szDate)
        {
            // Expects "year-month-day hour:min:sec" with single separators; any split, parse or
            // range failure returns DateTime.MinValue.
            try
            {
                string[] SplitDate = szDate.Split(' ');
                string[] Day = SplitDate[0].Split('-');
                string[] Time = SplitDate[1].Split(':');

                int nYear = int.Parse(Day[0]);
                int nMonth = int.Parse(Day[1]);
                int nDay = int.Parse(Day[2]);

                int nHour = int.Parse(Time[0]);
                int nMin = int.Parse(Time[1]);
                int nSec = int.Parse(Time[2]);

                return new DateTime(nYear, nMonth, nDay, nHour, nMin, nSec);
            }
            catch
            {
                return new DateTime();
            }
        }
        #endregion
    }
}
