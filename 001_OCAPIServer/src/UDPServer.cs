/*
 * Runs the UDP auto-connect listener on its own thread; Stop must follow Start, because the
 * listener and its thread are created there.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace OCAPIServer
{
    /// <summary>
    /// UDPServer is used to send serial-number to HMI, then auto connect
    /// </summary> 
    public class UDPServer : ServerBase
    {
        #region private constructor, members
        const int MAX_ACCEPT_NO = 4;
        private ListenComponent m_listenComponent;
        private Thread m_listenRoutine;
        public UDPServer() : base(EInternetProtocol.UDP)
        {
            this.AddService(new ServiceInfo(EServiceName.AutoConnect, EInternetProtocol.UDP, (int)EPortNo.AUTOCONNECT));
        } 
        #endregion

        #region public method
        public override bool Start()
        {
            List<ServiceInfo> serviceInfoList = this.GetServiceInfoList();
            // Only one ServiceInfo is added, so this loop runs once; with more, the fields would
            // keep only the last listener and thread.
            for (int i = 0; i < serviceInfoList.Count; ++i)
            {
                m_listenComponent = new ListenComponent(serviceInfoList[i], MAX_ACCEPT_NO);
                m_listenRoutine = new Thread(m_listenComponent.UDPListenRoutine);
                m_listenRoutine.Start();
            }
            return true;
        }

        public override bool Stop()
        {
            m_listenComponent.RoutineStop();
            // RoutineStop closes the socket first, which ends the blocking receive; Abort then
            // stops the thread if it has not already left.
            m_listenRoutine.Abort();

            return true;
        }
        #endregion
    }
}
