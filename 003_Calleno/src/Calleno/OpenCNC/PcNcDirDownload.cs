/*
 * Copies every file under a CNC directory to a local directory over the TCP bridge, one file at a
 * time. Start fetches a ';'-separated file list, maps each remote path to the same relative path
 * under the local folder, and skips any path that resolves outside it. Each transfer is started
 * and then blocks on m_downloadDone until the FileDownload stop event stores its error code in
 * m_ErrNo and sets the event. The result is true only when every transfer ended with E_OC_OK.
 */
namespace Calleno.OpenCNC
{
    using System;
    using System.IO;
    using System.Threading;
    using static OcApiTCP;
    using Calleno.OpenCNC.BridgeAPI;
    using System.Collections.Generic;
    using static Calleno.MMICommon.Tools.Disk;

    public class PcNcDirDownload
    {
        private TErrorCode m_ErrNo ;                       
        private ManualResetEvent m_downloadDone;            
        private FileDownload m_fileDownload;               

        public PcNcDirDownload()
        {
            this.m_downloadDone = new ManualResetEvent(false);
            this.m_fileDownload = new FileDownload();
            this.m_fileDownload.EventStopped += this.fileDownloadDone;
            this.m_ErrNo = TErrorCode.E_FAIL;
        }

        /// <summary>
        /// copy NC program to CNC directory on PC
        /// </summary>
        public bool Start(string szLocalDirPath, string szCncDirPath)
        {
            string szAllFileList = "";
            if (!CBridgeAPI.TCPGetAllFileList(szCncDirPath, ref szAllFileList))
                return false;

            List<string> files = this.separatePath(szAllFileList);

            string szFileSubPath,szFilePath,szDir;
            bool bAllDone = true;
            foreach (string szSrcFile in files)
            {
                // Each listed path is expected to begin with szCncDirPath, so the rest is the
                // sub-path, e.g. "\\sub\\a.nc" under the CNC root.
                szFileSubPath = szSrcFile.Substring(szCncDirPath.Length);
                szFilePath =  szLocalDirPath + szFileSubPath;
                if (!IsInsideFolder(szLocalDirPath, szFilePath))
                {
                    continue;
                }

                szDir = Path.GetDirectoryName(szFilePath);
                if (!Directory.Exists(szDir))
                {
                    Directory.CreateDirectory(szDir);
                }

                // The event is reset before each start so that the previous file's signal cannot
                // release this wait. The wait has no timeout.
                this.m_downloadDone.Reset();
                this.m_fileDownload.Start(szFilePath, szSrcFile);
                this.m_downloadDone.WaitOne();
                bAllDone &= this.CheckTransferResult();
            }

            // Any failed transfer fails the download, and so does E_FAIL from the constructor if
            // no file was sent.
            return bAllDone && this.CheckTransferResult();
        }

        private static bool IsInsideFolder(string szBaseDir, string szPath)
        {
            // A separator is appended before comparing, so a base of "C:\\Data" does not match
            // "C:\\Data2\\x". GetFullPath resolves ".." parts first, so "C:\\Data\\..\\x" is
            // rejected.
            string szBase = Path.GetFullPath(szBaseDir + Path.DirectorySeparatorChar);
            if (!szBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                szBase += Path.DirectorySeparatorChar;
            }
            string szFull = Path.GetFullPath(szPath);
            return szFull.StartsWith(szBase, StringComparison.OrdinalIgnoreCase);
        }

        private List<string> separatePath(string szAllFilesList)
        {
            List<string> paths = new List<string>();

            while (szAllFilesList.Length > 0)
            {
                // Expects the list to end with ';'; one without a trailing ';' makes IndexOf
                // return -1 and Substring throw. An empty list gives no paths.
                int index = szAllFilesList.IndexOf(';');
                paths.Add(szAllFilesList.Substring(0, index));
                // When ';' is the last character, the loop stops instead of looping on an empty
                // rest. For example, "a;b;" gives "a" and "b".
                if (index + 1 == szAllFilesList.Length)
                    break;

                szAllFilesList = szAllFilesList.Substring(index + 1);                
            }

            return paths;
        }

        /// <summary>
        /// Be invoked while file download done.
        /// </summary>
        /// <param name="ErrorNO"></param>
        private void fileDownloadDone(TErrorCode ErrorNO)
        {
            // The code is stored before Set, so the waiting Start thread reads this file's result
            // after WaitOne returns.
            this.m_ErrNo = ErrorNO;
            this.m_downloadDone.Set();
        }

        /// <summary>
        /// Check the  transfer result.
        /// </summary>
        private bool CheckTransferResult()
        {
            if (this.m_ErrNo != TErrorCode.E_OC_OK) { return false; }

            return true;
        }
    }
}
