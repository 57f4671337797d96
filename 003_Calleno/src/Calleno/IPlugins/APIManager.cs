/*
 * Declares the status codes and the P/Invoke entry points of a native FTP manager library. A
 * caller connects to get a handle, queues paths with SetFilePath, starts UploadFiles,
 * DownloadFiles or DeleteFiles, then polls GetPercent and reads GetStatus when an operation fails,
 * and finally calls DisConnect with the same handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Calleno.IPlugins
{
    public enum EStatus
    {
        /// <summary>
        /// Positive codes report success or a busy operation; negative codes report failures.
        /// </summary>
        E_SUCCESS = 1,
        E_UPLOAD_BUSY = 2,
        E_DELETE_BUSY = 3,
        E_DOENLOAD_BUSY = 4,
        E_CONNECT_FAIL = -1,
        E_ERR_CMD = -2,
        E_ERR_PATH = -3,
        E_LESS_SPACE = -4,
        E_ACCESS_VIOLATION = -5,
        E_ERR_DESTPATH = -6,
        E_OTHER_ERR = -99
    }

    public class APIManager
    {
        // 連線
        [DllImport("CallenoFTPManagerAPI.dll")] 
        public static extern Boolean Connect(string szIP, ref IntPtr Handle);

        // 離線
        [DllImport("CallenoFTPManagerAPI.dll")] 
        public static extern Boolean DisConnect(IntPtr Handle);

        // 查詢空間
        [DllImport("CallenoFTPManagerAPI.dll")] 
        public static extern Boolean GetFreeSpaceSize(IntPtr Handle, string szDirPath, ref int nSpace);

        //刪除檔案
        [DllImport("CallenoFTPManagerAPI.dll")] 
        public static extern Boolean DeleteFiles(IntPtr Handle);

        //查詢資料夾內容數量
        [DllImport("CallenoFTPManagerAPI.dll")] 
        public static extern Boolean GetFileListCount(IntPtr Handle, string szDirPath, ref int nFileCount);

        /// <summary>
        /// The listing comes back as a pointer to native memory, with its length in bytes in
        /// nBufLen; RemoteFileServer reads it as fixed 536-byte records.
        /// </summary>
        [DllImport("CallenoFTPManagerAPI.dll")]
        public static extern Boolean GetFileList(IntPtr Handle, string szFilePath, ref IntPtr szResponse, ref int nBufLen);

        //上傳檔案
        [DllImport("CallenoFTPManagerAPI.dll")] 
        public static extern Boolean UploadFiles(IntPtr Manager);

        //下載檔案
        [DllImport("CallenoFTPManagerAPI.dll")] 
        public static extern Boolean DownloadFiles(IntPtr Manager);

        //抓傳檔名
        [DllImport("CallenoFTPManagerAPI.dll")] 
        public static extern Boolean SetFilePath(IntPtr Manager, string szDirPath, string szSrcPath);

        //檢查狀態
        [DllImport("CallenoFTPManagerAPI.dll")] 
        public static extern Boolean GetPercent(IntPtr Manager, ref int nPercent);
       
        //錯誤碼檢查
        [DllImport("CallenoFTPManagerAPI.dll")] 
        public static extern Boolean GetStatus(IntPtr Manager, ref EStatus eStatus, ref string szErrMsg);
    }

}
