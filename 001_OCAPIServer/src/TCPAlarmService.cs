/*
 * Keeps a TCP client connection open and pushes native CNC events to it as alarm packets. Run
 * registers OnAlarmHappened with NcAdvise, then calls ReceivePackets in a loop until the service
 * is stopped or a receive fails. After the loop it closes the socket, unregisters using the cookie
 * kept in m_nHandle, and signals that the service thread has stopped. Each event that arrives
 * through the callback is serialized and sent from the callback itself, outside the receive loop.
 */
using System;
using System.Runtime.InteropServices;
using Calleno.OpenCNC;


namespace OCAPIServer
{
  public class TCPAlarmService : TCPService
  {
    [DllImport("OCAPI.dll", EntryPoint = "#39")]
    private static extern int NcAdvise(RawCncEventHandler lpfnListener, IntPtr objLink, ref int lpdwCookie);

    [DllImport("OCAPI.dll", EntryPoint = "#40")]
    private static extern int NcUnadvise(int dwCookie);

    private int m_nHandle;
    /// <summary>
    /// Held in a field so the delegate stays reachable for as long as native code holds it as a
    /// callback.
    /// </summary>
    private RawCncEventHandler m_CncEventHadler;

    public TCPAlarmService(int nPortNum)
      : base(nPortNum)
    {
      m_CncEventHadler = new RawCncEventHandler(OnAlarmHappened);
      m_ServiceName = "Alarm(5568)";
    }

    /************************************ Public Methods ***************************************/
    public override void Run()
    {
      NcAdvise(this.m_CncEventHadler, IntPtr.Zero, ref m_nHandle);
      TCPError error = TCPError.S_OK;
      try
      {
        while (!m_bStoped)
        {
          error = ReceivePackets();
          if (error != TCPError.S_OK) { break; }
        }
      }
      catch (System.Net.Sockets.SocketException exp)
      {
        // The message says "unexpected" only when m_bStoped is still false, meaning the socket
        // failed without a stop being requested.
        ServerLog.API.LogMsg(string.Format("> {0}:{1} - {2} {3}Run SocketEeception, ErrorCode:{4}", RemoteIPEndPoint.Address.ToString(), RemoteIPEndPoint.Port, m_ServiceName, m_bStoped ? "" : "unexpected ", exp.ErrorCode));
      }
      catch (Exception exp)
      {
        ServerLog.API.LogMsg(string.Format("> {0}:{1} - {2} {3}Run Exception, Message:{4}", RemoteIPEndPoint.Address.ToString(), RemoteIPEndPoint.Port, m_ServiceName, m_bStoped ? "" : "unexpected ", exp.StackTrace));
      }
      // Runs after a normal exit and after a caught exception; the callback is unregistered only
      // after the socket is closed.
      CloseSocket();
      NcUnadvise(m_nHandle);
      ServiceThreadStopEventTrigger();
    }

    /*************************************** Private Methods ***************************************/
    private void PrepareAlarmPacket(int nEventID, int nParam)
    {
      MMI_Request_OnEventCallParams request_OnEventCall = new MMI_Request_OnEventCallParams();
      request_OnEventCall.nFuncID = (int)AlarmCmd.TCPALARM_OnEventCall;
      request_OnEventCall.nEventID = nEventID;
      request_OnEventCall.nParam = nParam;

      byte[] sendBytes = StructureToByteArray(request_OnEventCall, Marshal.SizeOf(request_OnEventCall));
      PreparePackets(sendBytes, (uint)sendBytes.Length, (ushort)TRANSFER_FORMAT.SERIAL_NUMBER, (uint)TCPPacketFlag.TCP_DATA_COMPLETE);
    }

    private void OnAlarmHappened(IntPtr lpParam, int nEventID, int nParam)
    {
      ServerLog.API.LogMsg(string.Format("> Alarm Happen! ID={0} nParam={1}", nEventID, nParam));
      PrepareAlarmPacket(nEventID, nParam);
      SendResponse();
    }
  }
}
