/*
 * Turns the asynchronous OpenCNC file transfers into blocking calls. Each method starts a download
 * or send, then waits on one ManualResetEvent. The transfer's EventStopped handler stores the
 * error code and sets that event. Only TErrorCode.NoError counts as success. Both directions share
 * the event and the result field.
 */
using static Calleno.OpenCNC.OcApiTCP;
using System.Threading;

namespace CustomBackup
{
    public class PCNCFileSyncer
    {
        /// <summary>
        /// Created unsignaled; each transfer resets it, and the matching stop handler sets it.
        /// </summary>
        private ManualResetEvent m_TransferEvent;
        private TErrorCode m_TransferResult;

        public PCNCFileSyncer()
        {
            m_TransferEvent = new ManualResetEvent(false);
        }

        #region 檔案傳輸區
        public bool CncFileTransferToPC(string szPcAbsolutePath, string szCncAbsolutePath)
        {
            FileDownload download = new FileDownload();
            download.EventStopped += new Calleno.OpenCNC.OcApiTCP.FileTransferStoppedEventHandler(download_EventStopped);
            // Resetting before Start keeps a Set left over from the previous transfer from
            // releasing the wait at once.
            m_TransferEvent.Reset();
            download.Start(szPcAbsolutePath, szCncAbsolutePath);
            // Blocks the calling thread with no timeout until the stop event fires.
            m_TransferEvent.WaitOne();
            return CheckTransferResult();
        }

        public bool PcFileTransferToCnc(string szPcAbsolutePath, string szCncAbsolutePath)
        {
            FileSend send = new FileSend();
            send.EventStopped += new Calleno.OpenCNC.OcApiTCP.FileTransferStoppedEventHandler(send_EventStopped);
            m_TransferEvent.Reset();
            send.Start(szPcAbsolutePath, szCncAbsolutePath);
            m_TransferEvent.WaitOne();
            return CheckTransferResult();
        }

        /// <summary>
        /// Runs on whichever thread raises EventStopped. The result is stored before Set, so the
        /// waiting call reads this transfer's code.
        /// </summary>
        void download_EventStopped(TErrorCode nErrorNum)
        {
            m_TransferResult = nErrorNum;
            m_TransferEvent.Set();
        }
        void send_EventStopped(TErrorCode nErrorNum)
        {
            m_TransferResult = nErrorNum;
            m_TransferEvent.Set();
        }

        /// <summary>
        /// Any code other than NoError maps to false; the specific code is not exposed to callers.
        /// </summary>
        private bool CheckTransferResult()
        {
            if (m_TransferResult != TErrorCode.NoError)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
