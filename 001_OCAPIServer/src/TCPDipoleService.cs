/*
 * A TCP service that forwards TCP_KrnlAPI requests to the CNC library's KrnlAPI and returns the
 * result code along with the output bytes. Run wraps the base receive loop between a static start
 * event and a stop event. TCPServer counts these events to drive a PLC bit, and on a stop it shuts
 * down that client's other services, except those on port TCP_DIPOLE.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Reflection.Emit;


namespace OCAPIServer
{
    /// <summary>
    /// Dipole Dynamic Library Access
    /// </summary>
    public class TCPDipoleService : TCPService
    {
        #region private EventHandler
        private static EventHandler m_ServiceStartEvent;
        private static EventHandler m_ServiceStopEvent;
        public static event EventHandler ServiceStartEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_ServiceStartEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_ServiceStartEvent -= value;
            }
        }
        public static event EventHandler ServiceStopEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_ServiceStopEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_ServiceStopEvent -= value;
            }
        }
        #endregion

        #region OpenCNC dynamic library import

        /// <summary>
        /// KrnlAPI
        /// </summary>
        [DllImport("OCAPI.dll", EntryPoint = "#91")]
        private unsafe static extern int KrnlAPI(int dwCode, byte* pBufferIn, int dwSizeIn, byte* pBufferOut, int dwSizeOut);    
	
        
        #endregion
    
        #region constructor
        public TCPDipoleService(int nPortNum): base(nPortNum) 
        {
            m_ServiceName = "Dipole(5566)";
        }
        #endregion

        #region services
        public override void Run()
        {            
            if (m_ServiceStartEvent != null)
                m_ServiceStartEvent(null, null);

            base.Run();
            
            // The stop event passes this as sender because the TCPServer handler casts sender to
            // TCPService to read its remote address; the start handler ignores its arguments.
            if (m_ServiceStopEvent != null)
                m_ServiceStopEvent(this, null);
        }

        /// <summary>
        /// TCP_KrnlAPI: the input travels in place of pBufferIn, and the reply is
        /// Krnl_Response_KrnlAPI: hr, then dwSizeOut bytes of output in place of pBufferOut
        /// </summary>
        protected override unsafe uint DispatchPacketByFunctionID(uint nFuncID, out byte[] output)
        {
            output = null;
            // Any other function ID leaves output null, and the method then returns 0.
            if (nFuncID == (uint)EFunctionID.TCP_KrnlAPI)
            {
                fixed (byte* pBuffer = m_WorkBuffer)
                {
                    // The request is read in place over m_WorkBuffer; the address of its pBufferIn
                    // field, not the pointer's value, is passed as the input, so the input bytes
                    // sit in the buffer where that field lies.
                    MMI_Request_KrnlAPI* pRequest = (MMI_Request_KrnlAPI*)pBuffer;
                    // The reply is four bytes for hr plus dwSizeOut; with dwSizeOut 16 the array
                    // is 20 bytes, KrnlAPI writes bytes 4 to 19, and hr lands in bytes 0 to 3.
                    output = new byte[sizeof(int) + pRequest->dwSizeOut];
                    fixed (byte* pOutput = output)
                    {
                        ((Krnl_Response_KrnlAPI*)pOutput)->hr = KrnlAPI(pRequest->dwCode, (byte*)&pRequest->pBufferIn, pRequest->dwSizeIn, pOutput + sizeof(int), pRequest->dwSizeOut);
                    }
                }
            }
            return (output == null) ? 0 : (uint)output.Length;
        }
        #endregion        
    }
}
