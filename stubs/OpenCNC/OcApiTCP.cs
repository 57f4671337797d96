// Stand-in for the CNC's TCP-mode API (Calleno.OpenCNC.OcApiTCP, Calleno.OpenCNC.BridgeAPI) as the
// plug-ins (003) call it. Setting: CNC_TCP_MODE (1: the HMI talks to the CNC in TCP mode).
// File transfer and install with the CNC are not done yet: each transfer stops with E_FAIL, Install
// and the file list answer failure.
using System;

namespace Calleno.OpenCNC
{
    public static class OcApiTCP
    {
        public enum TModifyMethods { Setup }

        public enum TModifyError { Success, Fail }

        public enum TErrorCode { NoError, E_FAIL, E_OC_OK }

        public delegate void FileTransferStoppedEventHandler(TErrorCode nErrorCode);

        public static bool IsTCPMode()
        {
            return Environment.GetEnvironmentVariable("CNC_TCP_MODE") == "1";
        }

        /// <summary>installs what was sent to the CNC's ServerTmp folder</summary>
        public static TModifyError Install(TModifyMethods eMethod)
        {
            return TModifyError.Fail;
        }

        /// <summary>copies one file from the CNC to the PC, then raises EventStopped</summary>
        public class FileDownload
        {
            public event FileTransferStoppedEventHandler EventStopped;

            public void Start(string szPcPath, string szCncPath)
            {
                if (EventStopped != null) { EventStopped(TErrorCode.E_FAIL); }
            }
        }

        /// <summary>copies one file from the PC to the CNC, then raises EventStopped</summary>
        public class FileSend
        {
            public event FileTransferStoppedEventHandler EventStopped;

            public void Start(string szPcPath, string szCncPath)
            {
                if (EventStopped != null) { EventStopped(TErrorCode.E_FAIL); }
            }
        }
    }
}

namespace Calleno.OpenCNC.BridgeAPI
{
    public static class CBridgeAPI
    {
        /// <summary>every file under a CNC folder as "full;full;...;"</summary>
        public static bool TCPGetAllFileList(string szCncDir, ref string szFileList)
        {
            return false;
        }
    }
}
