/*
 * Serves one TCP connection in a loop. Run reads a 12-byte start header, then the number of
 * content bytes that header names, into fixed 2 MB buffers. It passes the content to
 * DispatchPacketByFunctionID, which returns the reply, and sends back a header plus the reply
 * bytes. Each receive is started with BeginReceive; ReceiveCallBack stores the result and signals
 * receieveDone, and the waiting thread then calls EndReceive, so Shutdown can wake the same wait
 * by setting that event. When the loop ends for any reason, the socket is closed and the static
 * RemoveServiceThread event is raised with this instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Threading;
using Calleno.OpenCNC.API;

namespace OCAPIServer
{
    public class TCPService : IService, IDisposable
    {
        public delegate void ServiceThreadStopHandler(TCPService tcpService);
        /// <summary>
        /// Static, so one handler list is shared by every TCPService instance.
        /// </summary>
        private static ServiceThreadStopHandler sm_pServiceThreadStopEvent;
        /// <summary>
        /// Caps both fixed buffers and the largest content length RecvPacketStart accepts.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 2 * 1024 * 1024;//Max buffer size 2MB
        /// <summary>
        /// Both marshalled header structures are assumed to fit in this many bytes.
        /// </summary>
        private const int HEADER_SIZE = 12;
        /// <summary>
        /// Set by Shutdown, possibly from another thread; checked in the Run loop condition and
        /// after every wake-up in the receive loops.
        /// </summary>
        protected bool m_bStoped;
        /// <summary>
        /// Reserved value from the last start header; ProcessPacket copies it into the reply
        /// header.
        /// </summary>
        protected uint m_nRecvReserved;
        /// <summary>
        /// Set by ReceiveCallBack or Shutdown and reset by the receive loops after each wait.
        /// </summary>
        public ManualResetEvent receieveDone = new ManualResetEvent(false);
        protected String m_ServiceName = "";
        /// <summary>
        /// Holds the current request content from offset 0; bytes past the current length still
        /// hold older data.
        /// </summary>
        protected byte[] m_WorkBuffer;

        private bool m_bDisposed;

        /// <summary>
        /// Only allocates buffers; WorkSocket and RemoteIPEndPoint must be assigned before Run,
        /// which uses both without null checks.
        /// </summary>
        public TCPService(int nPortNum)
        {
            m_nPortNum = nPortNum;
            m_WorkBuffer = new byte[MAX_BUFFER_SIZE];
            m_SendBuffer = new byte[MAX_BUFFER_SIZE];
            m_HeaderBuf = new byte[HEADER_SIZE];
        }

        /// <summary>
        /// Called without disposing, so it only marks the object disposed.
        /// </summary>
        ~TCPService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public int Port
        {
            get { return m_nPortNum; }
            set { m_nPortNum = value; }
        }

        /// <summary>
        /// Passed to Socket.Select as m_nTimeOut * 1000 microseconds, so the value is in
        /// milliseconds; zero or negative disables the idle check.
        /// </summary>
        public int TimeOut
        {
            get { return m_nTimeOut; }
            set { m_nTimeOut = value; }
        }

        public virtual String ServiceName
        {
            get { return m_ServiceName; }
            set { m_ServiceName = value; }
        }

        public Socket WorkSocket
        {
            get { return m_WorkSocket; }
            set { m_WorkSocket = value; }
        }

        public IPEndPoint RemoteIPEndPoint
        {
            get { return m_RemoteIPEndPoint; }
            set { m_RemoteIPEndPoint = value; }
        }

        public byte[] WorkBuffer
        {
            get { return m_WorkBuffer; }
        }

        /// <summary>
        /// Synchronized on static accessors locks the type, so instances subscribing at the same
        /// time do not lose handlers.
        /// </summary>
        public static event ServiceThreadStopHandler RemoveServiceThread
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { sm_pServiceThreadStopEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { sm_pServiceThreadStopEvent -= value; }
        }

        public virtual void Run()
        {
            TCPError dwError = TCPError.S_OK;
            try
            {
                while (!m_bStoped)
                {
                    //Check whether the connection is idle
                    if (m_nTimeOut > 0)
                    {
                        // Select removes sockets with nothing to read. With TimeOut 5000 it waits
                        // 5,000,000 microseconds (5 s), and an empty list then ends the connection
                        // as idle.
                        List<Socket> socketList = new List<Socket>();
                        socketList.Add(m_WorkSocket);
                        Socket.Select(socketList, null, null, m_nTimeOut * 1000);
                        if (socketList.Count == 0)
                        {
                            ServerLog.API.LogMsg(string.Format("> {0} - Timeout expired", m_RemoteIPEndPoint.Address.ToString()));
                            break;
                        }
                    }

                    // Any non-OK result, such as a shutdown, a peer close or a bad length, ends
                    // the loop without sending a reply.
                    dwError = ReceivePackets();
                    if (dwError != TCPError.S_OK)
                    {
                        break;
                    }

                    ProcessPacket();
                    SendResponse();
                }
            }
            catch (SocketException ex)
            {
                // Converts the socket error code directly into a TCPError value for the log.
                dwError = (TCPError)ex.ErrorCode;
                ServerLog.API.LogMsg(string.Format("> {0}:{1} - {2} Run SocketError {3} -> {4}",
                    m_RemoteIPEndPoint.Address.ToString(),
                    m_RemoteIPEndPoint.Port.ToString(),
                    m_ServiceName,
                    m_bStoped ? "" : "unexpected",
                    dwError
                    ));
            }
            catch (Exception ex)
            {
                ServerLog.API.LogMsg(string.Format("> {0}:{1} - {2} Run Exception {3} -> message : {4}",
                    m_RemoteIPEndPoint.Address.ToString(),
                    m_RemoteIPEndPoint.Port.ToString(),
                    m_ServiceName,
                    m_bStoped ? "" : "unexpected",
                    ex.Message
                    ));
            }

            // Both catch blocks and every break reach this point, so each exit closes the socket
            // and notifies listeners exactly once.
            CloseSocket();
            ServiceThreadStopEventTrigger();
        }

        /// <summary>
        /// The flag is set before the event, so a receive loop woken this way sees m_bStoped and
        /// returns ShutDown. Because m_bFD_Read stays false, that wake-up does not call EndReceive.
        /// </summary>
        public void Shutdown()
        {
            m_bStoped = true;
            receieveDone.Set();
        }

        public T ByteArrayToStructure<T>(byte[] ary) where T : struct
        {
            // The array is pinned so the GC cannot move it while it is read. It must be at least
            // the marshalled size of T.
            GCHandle gch = GCHandle.Alloc(ary, GCHandleType.Pinned);
            T structobj = (T)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(T));
            gch.Free();
            return structobj;
        }

        public byte[] StructureToByteArray<T>(T structobj, int retSize) where T : struct
        {
            byte[] ret = new byte[retSize];
            // The marshalled size of T must not exceed retSize, because StructureToPtr writes into
            // this block of only retSize bytes.
            IntPtr tmpIntPtr = Marshal.AllocHGlobal(retSize);
            Marshal.StructureToPtr(structobj, tmpIntPtr, false);
            Marshal.Copy(tmpIntPtr, ret, 0, retSize);
            Marshal.FreeHGlobal(tmpIntPtr);
            return ret;
        }

        /// <summary>
        /// Only drops the buffer references and does not close the socket. Calls after the first do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (m_bDisposed)
            {
                return;
            }

            if (bDisposing)
            {
                m_WorkBuffer = null;
                m_SendBuffer = null;
                m_HeaderBuf = null;
            }
            m_bDisposed = true;
        }

        /// <summary>
        /// Reads one whole request: the start header gives the content length, and exactly that
        /// many bytes are then read into m_WorkBuffer.
        /// </summary>
        protected TCPError ReceivePackets()
        {
            TCPError dwError;
            Int32 nContentLength = 0;
            dwError = RecvPacketStart(ref nContentLength);
            if (dwError != TCPError.S_OK)
            {
                return dwError;
            }

            dwError = RecvPacketContent(nContentLength);
            if (dwError != TCPError.S_OK)
            {
                return dwError;
            }

            return dwError;
        }

        protected virtual void ProcessPacket()
        {
            byte[] outputData;
            // The function header is read from the start of the content, not from the 12-byte
            // start header.
            CTCPFunctionCmdSend_Header recvHdrData = ByteArrayToStructure<CTCPFunctionCmdSend_Header>(this.m_WorkBuffer);
            UInt16 nFuncID = recvHdrData.uFuncID;
            UInt32 dwLength = DispatchPacketByFunctionID(nFuncID, out outputData);
            // The reply reuses the request function ID as its command ID.
            PreparePackets(outputData, dwLength, nFuncID, m_nRecvReserved);
        }

        /// <summary>
        /// Fills m_SendBuffer with the header, whose Length field is nDataLength, followed by the
        /// whole Data array, and records the total in m_nSendBufLength.
        /// </summary>
        protected void PreparePackets(Byte[] Data, UInt32 nDataLength, UInt16 nCommandID, UInt32 nReserved)
        {
            int nIndex = 0;
            CTCPCMD_PacketStart initPackage = new CTCPCMD_PacketStart
            {
                Length = nDataLength,
                CmdID = nCommandID,
                Reserved = nReserved
            };
            byte[] header = StructureToByteArray(initPackage, HEADER_SIZE);

            Array.Copy(header, 0, m_SendBuffer, 0, HEADER_SIZE);
            nIndex += HEADER_SIZE;

            // When the length is zero, Data is never touched, so the null output of the base
            // dispatch is accepted.
            if (nDataLength != 0)
            {
                Array.Copy(Data, 0, m_SendBuffer, nIndex, Data.Length);
                nIndex += Data.Length;
            }
            m_nSendBufLength = nIndex;
        }

        protected void SendResponse()
        {
            int nSented = 0;
            // Send may take fewer bytes than offered, so the offset advances until everything is
            // sent. For example, with 112 bytes, a first Send of 60 leaves 52 for the next call.
            while (nSented < m_nSendBufLength)
            {
                int nSend = m_WorkSocket.Send(m_SendBuffer, nSented, m_nSendBufLength - nSented, SocketFlags.None);
                nSented += nSend;
            }
        }

        /// <summary>
        /// The base returns length 0 and null output, which gives a header-only reply; overrides
        /// return the reply bytes and their length.
        /// </summary>
        protected virtual uint DispatchPacketByFunctionID(uint nFuncID, out byte[] output)
        {
            output = null;

            return 0;
        }

        protected void CloseSocket()
        {
            if (m_WorkSocket == null)
            {
                return;
            }
            // A socket that is already disconnected needs no shutdown: it is only closed, and no
            // closed message is logged for it.
            if (!m_WorkSocket.Connected)
            {
                m_WorkSocket.Close();
                m_WorkSocket = null;
                return;
            }

            // Read before the socket is closed because every log line below uses them.
            String IP = m_RemoteIPEndPoint.Address.ToString();
            String Port = m_RemoteIPEndPoint.Port.ToString();

            try
            {
                m_WorkSocket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException ex)
            {
                ServerLog.API.LogMsg(string.Format("> {0} - {1} {2}shutdown exception errorCode: {3}",
                    IP,
                    m_ServiceName,
                    m_bStoped ? "" : "unexpected ",
                    ex.ErrorCode
                    ));
            }
            catch (Exception ex)
            {
                ServerLog.API.LogMsg(string.Format("> {0} - {1} {2}shutdown exception. Message: {3}",
                    IP,
                    m_ServiceName,
                    m_bStoped ? "" : "unexpected ",
                    ex.Message
                    ));
            }

            // A separate try makes Close run even when Shutdown threw.
            try
            {
                m_WorkSocket.Close();
            }
            catch (SocketException ex)
            {
                ServerLog.API.LogMsg(string.Format("> {0} - {1} {2}close exception errorCode: {3}",
                    IP,
                    m_ServiceName,
                    m_bStoped ? "" : "unexpected ",
                    ex.ErrorCode
                    ));
            }
            catch (Exception ex)
            {
                ServerLog.API.LogMsg(string.Format("> {0} - {1} {2}close exception. Message: {3}",
                    IP,
                    m_ServiceName,
                    m_bStoped ? "" : "unexpected ",
                    ex.Message
                    ));
            }

            m_WorkSocket = null;
            ServerLog.API.LogMsg(string.Format("> {0}:{1} - {2} connection closed", IP, Port, m_ServiceName));
        }

        protected void ServiceThreadStopEventTrigger()
        {
            // The event is static, so the instance is passed to let the handler tell which service
            // stopped.
            if (sm_pServiceThreadStopEvent != null)
            {
                sm_pServiceThreadStopEvent(this);
            }
        }

        /// <summary>
        /// Loops until all 12 header bytes have arrived, then decodes them. nContentLength is only
        /// valid when S_OK is returned.
        /// </summary>
        private TCPError RecvPacketStart(ref Int32 nContentLength)
        {
            Int32 nPos = 0;
            Int32 nAmt = 0;
            while (nPos < HEADER_SIZE)
            {
                m_WorkSocket.BeginReceive(m_HeaderBuf, nPos, HEADER_SIZE - nPos, SocketFlags.None, new AsyncCallback(ReceiveCallBack), null);
                receieveDone.WaitOne();
                // The flag is false when the wake-up came from Shutdown and not from a finished
                // receive.
                if (m_bFD_Read)
                {
                    m_bFD_Read = false;
                    try
                    {
                        nAmt = m_WorkSocket.EndReceive(m_AsyncResult);
                    }
                    catch (SocketException ex)
                    {
                        return (TCPError)ex.NativeErrorCode;
                    }
                    catch
                    {
                        return TCPError.UnKnownErr;
                    }
                }
                receieveDone.Reset();
                if (m_bStoped)
                {
                    return TCPError.ShutDown;
                }

                // A receive of zero bytes means the peer closed its side.
                if (nAmt == 0)
                {
                    return TCPError.ReceiveLengthTooShort;
                }
                nPos += nAmt;
            }

            CTCPCMD_PacketStart recvHdrData = ByteArrayToStructure<CTCPCMD_PacketStart>(m_HeaderBuf);
            // A Length above Int32.MaxValue, such as 0x80000000, becomes negative here and fails
            // the check below, and so does a Length of 0.
            nContentLength = (Int32)recvHdrData.Length;
            m_nRecvReserved = recvHdrData.Reserved;
            if (nContentLength <= 0 || nContentLength > MAX_BUFFER_SIZE)
            {
                return TCPError.UnKnownErr;
            }

            return TCPError.S_OK;
        }

        /// <summary>
        /// Uses the same wait-and-check loop as RecvPacketStart, filling m_WorkBuffer from offset
        /// 0.
        /// </summary>
        private TCPError RecvPacketContent(Int32 nContentLength)
        {
            Int32 nPos = 0;
            Int32 nAmt = 0;

            while (nPos < nContentLength)
            {
                m_WorkSocket.BeginReceive(m_WorkBuffer, nPos, nContentLength - nPos, SocketFlags.None, new AsyncCallback(ReceiveCallBack), null);
                receieveDone.WaitOne();
                if (m_bFD_Read)
                {
                    m_bFD_Read = false;

                    try
                    {
                        nAmt = m_WorkSocket.EndReceive(m_AsyncResult);
                    }
                    catch (SocketException ex)
                    {
                        return (TCPError)ex.NativeErrorCode;
                    }
                    catch
                    {
                        return TCPError.UnKnownErr;
                    }
                }
                receieveDone.Reset();
                if (m_bStoped)
                {
                    return TCPError.ShutDown;
                }

                if (nAmt == 0)
                {
                    return TCPError.ReceiveLengthTooShort;
                }
                nPos += nAmt;
            }


            return TCPError.S_OK;
        }

        /// <summary>
        /// Runs on an I/O thread. The result is stored before the flag and the event are set, so
        /// the woken thread finds it ready.
        /// </summary>
        private void ReceiveCallBack(IAsyncResult ar)
        {
            m_AsyncResult = ar;
            m_bFD_Read = true;
            receieveDone.Set();
        }
        private int m_nPortNum;
        private int m_nTimeOut;
        private Socket m_WorkSocket;
        private IPEndPoint m_RemoteIPEndPoint;
        private byte[] m_SendBuffer;
        private Int32 m_nSendBufLength;
        /// <summary>
        /// Tells the receive loops whether the last wake-up carries a completed receive.
        /// </summary>
        private bool m_bFD_Read;
        private byte[] m_HeaderBuf;
        private IAsyncResult m_AsyncResult;

    }

}
