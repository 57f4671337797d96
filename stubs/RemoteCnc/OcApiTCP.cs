// Stand-in for the link layer of the remote CNC API: RemoteOcApi (links to the controller at an IP
// address) and OcApiTCP (the retry callback, file transfer, install, delete, the kernel server's
// version). A link reaches the controller that RemoteCnc holds in memory for its address, so nothing
// goes over the network but GetRemoteKernelServerVersion, which asks whether a Dipole service
// (OCAPIServer's, port 5566 or 6666) answers at that address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace Calleno.OpenCNC
{
    public static class RemoteOcApi
    {
        /// <summary>the address of each link; null while it is disconnected</summary>
        private static readonly Dictionary<IntPtr, string> m_LinkIP = new Dictionary<IntPtr, string>();

        public static int MULTITCPAddLinkEx(string szIP, out IntPtr link, uint nTimeout, string szKey)
        {
            lock (m_LinkIP)
            {
                link = new IntPtr(m_LinkIP.Count + 1);
                m_LinkIP[link] = szIP;
            }
            return 0;
        }

        public static int MultiTCPConnect(IntPtr link, string szIP)
        {
            lock (m_LinkIP)
            {
                if (!m_LinkIP.ContainsKey(link)) { return -1; }
                m_LinkIP[link] = szIP;
            }
            return 0;
        }

        public static int MultiTCPDisconnect(IntPtr link)
        {
            lock (m_LinkIP)
            {
                if (!m_LinkIP.ContainsKey(link)) { return -1; }
                m_LinkIP[link] = null;
            }
            return 0;
        }

        /// <summary>the address a link is connected to, or null</summary>
        internal static string ConnectedIP(IntPtr link)
        {
            lock (m_LinkIP)
            {
                string szIP;
                return m_LinkIP.TryGetValue(link, out szIP) ? szIP : null;
            }
        }
    }

    public static class OcApiTCP
    {
        public enum TErrorCode { NormalTermination = 0, E_FAIL = 1 }

        /// <summary>where MultiTCPInstall puts what was sent</summary>
        public enum TModifyMethods { NC_CODE, SOFTWARE, PARAMETER, PLC }

        public delegate void RetryingEventHandler(TErrorCode uErrorNO, string lpFunctionName, ref bool bCancel);

        public delegate void FileTransferStoppedEventHandler(TErrorCode ErrorNO);

        public delegate void FileTransferUpdateProgress(int nCurrent, int nTotal);

#pragma warning disable 67
        /// <summary>raised when a call on a link is retried; a controller in memory never makes one retry</summary>
        public static event RetryingEventHandler TCPRetrying;
#pragma warning restore 67

        public static uint RetriedTime { get; set; }

        public static void TCPSetRetryingCallback(IntPtr L)
        {
        }

        /// <summary>puts what was sent to C:\ServerTmp\Tmp in place: NcFiles\* into the NC folder; Parameter\*,
        /// Ladder\* and Software.* into Parameter, Ladder and logo of the system folder; 0 when there was some</summary>
        public static int MultiTCPInstall(IntPtr L, TModifyMethods eMethod)
        {
            string szSystem = RemoteCnc.LookupCncDirs(L, "System"), szPrefix = eMethod == TModifyMethods.SOFTWARE ? "Software." : "";
            string szStage = CncFileCopy.LocalPath(@"C:\ServerTmp\Tmp\" + new[] { "NcFiles", "", "Parameter", "Ladder" }[(int)eMethod]);
            string szTarget = new[] { RemoteCnc.LookupCncDirs(L, "NcFiles"), szSystem + @"\logo", szSystem + @"\Parameter", szSystem + @"\Ladder" }[(int)eMethod];
            string[] files = Directory.Exists(szStage) ? Directory.GetFiles(szStage, szPrefix + "*") : new string[0];
            foreach (string szFile in files)
            {
                string szDst = Path.Combine(Directory.CreateDirectory(CncFileCopy.LocalPath(szTarget)).FullName, Path.GetFileName(szFile).Substring(szPrefix.Length));
                File.Delete(szDst);
                File.Move(szFile, szDst);
            }
            return files.Length > 0 ? 0 : -1;
        }

        /// <summary>0 when the kernel server at szIP answers within nTimeout ms: a Dipole service takes a TCP
        /// connection on port 5566 or 6666. nVersion is left as it is.</summary>
        public static int GetRemoteKernelServerVersion(string szIP, uint nTimeout, ref uint nVersion, ref TErrorCode errorCode)
        {
            foreach (int nPort in new int[] { 5566, 6666 })
            {
                using (TcpClient client = new TcpClient())
                {
                    try
                    {
                        if (client.ConnectAsync(szIP, nPort).Wait((int)nTimeout) && client.Connected)
                        {
                            errorCode = TErrorCode.NormalTermination;
                            return 0;
                        }
                    }
                    catch (AggregateException)
                    {
                    }
                }
            }
            errorCode = TErrorCode.E_FAIL;
            return -1;
        }

        /// <summary>true when the file was there and is deleted</summary>
        public static bool TCPFileDelete(IntPtr L, string szCncPath)
        {
            string szPath = CncFileCopy.LocalPath(szCncPath);
            if (!File.Exists(szPath)) { return false; }
            File.Delete(szPath);
            return true;
        }

        /// <summary>a file copied between this PC and the CNC's disks; it raises EventUpdate after each
        /// block and EventStopped at the end</summary>
        public abstract class FileTransfer
        {
            public event FileTransferStoppedEventHandler EventStopped;
            public event FileTransferUpdateProgress EventUpdate;

            protected bool Run(string szSrc, string szDst)
            {
                bool bDone = CncFileCopy.Copy(szSrc, szDst, (nDone, nTotal) => EventUpdate?.Invoke(nDone, nTotal));
                EventStopped?.Invoke(bDone ? TErrorCode.NormalTermination : TErrorCode.E_FAIL);
                return true;
            }
        }

        public class FileSend : FileTransfer
        {
            public FileSend(IntPtr L)
            {
            }

            public bool Start(string szPcPath, string szCncPath)
            {
                return Run(szPcPath, CncFileCopy.LocalPath(szCncPath));
            }
        }

        public class FileDownload : FileTransfer
        {
            public FileDownload(IntPtr L)
            {
            }

            public bool Start(string szPcPath, string szCncPath)
            {
                return Run(CncFileCopy.LocalPath(szCncPath), szPcPath);
            }
        }
    }
}
