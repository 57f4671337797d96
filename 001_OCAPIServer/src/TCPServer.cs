using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.MMICommon.Dipole;

namespace OCAPIServer
{
    /// <summary>
    /// TCPServer is an server creater, DipoleServ is DM in ocapi itself
    /// AlarmServ is for alarmviewer or others to retrieve alarm list
    /// UpdateServ is for HMI to check if there needs udpate
    /// FileServ is for file transfer
    /// </summary>
    public class TCPServer:ServerBase
    {
        #region private constructor, member
        /// <summary>
        /// One static mutex guards both dictionaries. A Mutex is owned by a thread, so each
        /// ReleaseMutex must run on the thread that waited.
        /// </summary>
        private static Mutex m_mutServiceDic = new Mutex();//mutually exclusive access to the service dictionary
        /// <summary>
        /// The limit applies per port: each listener takes 4 live connections.
        /// </summary>
        const int MAX_ACCEPT_NO=4;
        /// <summary>
        /// This counts running Dipole services on both ports and drives Bit99.
        /// </summary>
        private int m_ClientNum = 0;
        /// <summary>
        /// -1 means the config has not been read yet.
        /// </summary>
        private int m_nTimeOut = -1;
        private bool m_bServerCloseState;
        private Dictionary<ListenComponent, Thread> m_ListenRoutineDictionary = new Dictionary<ListenComponent, Thread>();
        private Dictionary<TCPService, Thread> m_ServiceDictionary = new Dictionary<TCPService, Thread>();

        /// <summary>
        /// The ApiHttp option gates only the 55xx ports; the 66xx ports are always added. Both
        /// Dipole services share one timeout.
        /// </summary>
        public TCPServer():base(EInternetProtocol.TCP)
        {
            if (Cnc.OptionProtect.isFunctionEnabled((int)EOptionItemName.ApiHttp) == (int)EOption.Active)
            {
                this.AddService(new ServiceInfo(EServiceName.Dipole, EInternetProtocol.TCP, (int)EPortNo.TCP_DIPOLE, this.GetTimeOut()));
                this.AddService(new ServiceInfo(EServiceName.Alarm, EInternetProtocol.TCP, (int)EPortNo.TCP_ALARM));
                this.AddService(new ServiceInfo(EServiceName.Update, EInternetProtocol.TCP, (int)EPortNo.TCP_UPDATE));
                this.AddService(new ServiceInfo(EServiceName.FileTransfer, EInternetProtocol.TCP, (int)EPortNo.TCP_FILE_TRANSFER));
            }

            //also add MMIServer same Dipoleport
            this.AddService(new ServiceInfo(EServiceName.Dipole, EInternetProtocol.TCP, (int)EPortNo.MMI_TCP_DIPOLE, this.GetTimeOut()));            
            this.AddService(new ServiceInfo(EServiceName.Alarm, EInternetProtocol.TCP, (int)EPortNo.MMI_TCP_ALARM));
            this.AddService(new ServiceInfo(EServiceName.Update, EInternetProtocol.TCP, (int)EPortNo.MMI_TCP_UPDATE));
            this.AddService(new ServiceInfo(EServiceName.FileTransfer, EInternetProtocol.TCP, (int)EPortNo.MMI_TCP_FILE_TRANSFER));

            //Event Registration
            TCPDipoleService.ServiceStartEvent += new EventHandler(TCPServer_ServiceStartEvent);
            TCPDipoleService.ServiceStopEvent += new EventHandler(TCPServer_ServiceStopEvent);
            // These handlers are attached to static events, so this server receives the events of
            // services from every listener.
            ListenComponent.AddServiceThread += new ListenComponent.ServiceThreadStartHandler(TCPServer_AddServiceThread);
            TCPService.RemoveServiceThread += new TCPService.ServiceThreadStopHandler(TCPService_RemoveServiceThread);
        }
        #endregion

        #region TCPAccepter Listener
        /// <summary>
        /// Use TCPAccepter To Listen Respectively(varify by port)
        /// </summary>
        public override bool Start()
        {
            // One listener thread is started per port: 8 with ApiHttp active, 4 without.
            List<ServiceInfo> serviceInfoList = this.GetServiceInfoList();
            for (int i = 0; i < serviceInfoList.Count; ++i )
            {
                ListenComponent listenComponent = new ListenComponent(serviceInfoList[i], MAX_ACCEPT_NO);
                Thread listenRoutine=new Thread(listenComponent.TCPListenRoutine);
                listenRoutine.Start();
                m_ListenRoutineDictionary.Add(listenComponent, listenRoutine);
            }
            return true;
        }
        #endregion

        #region Stop
        /// <summary>
        /// Sockets should be closed correctly in here
        /// </summary>
        public override bool Stop()
        {
            //TCPServer Listen Routine Interrupt
            foreach (KeyValuePair<ListenComponent, Thread> pair in m_ListenRoutineDictionary)
            {
                // RoutineStop closes the socket, so Join returns once that loop sees m_isStop.
                pair.Key.RoutineStop();
                pair.Value.Join();
            }
            m_mutServiceDic.WaitOne();//a service thread that ends now may be enumerating the listen routines
            m_ListenRoutineDictionary.Clear();
            m_mutServiceDic.ReleaseMutex();
            ServerLog.API.LogMsg("all listen routine close done");

            //avoid call back in the closure time
            m_bServerCloseState = true;

            //Services Shut down (on a copy: a service that ended just before the close state was set may still remove itself)
            m_mutServiceDic.WaitOne();
            KeyValuePair<TCPService, Thread>[] services = m_ServiceDictionary.ToArray();
            m_mutServiceDic.ReleaseMutex();
            foreach (KeyValuePair<TCPService, Thread> pair in services)
            {
                // Join waits until Run has returned on that service's thread.
                pair.Key.Shutdown();
                pair.Value.Join();
            }
            m_mutServiceDic.WaitOne();
            // Once the close state is set, removals return early, so the entries are cleared here
            // in one go.
            m_ServiceDictionary.Clear();
            m_mutServiceDic.ReleaseMutex();
            ServerLog.API.LogMsg("all service close done");
            return true;
        }
        #endregion   
     
        #region private method
        private int GetTimeOut()
        {
            // The value is read once. A missing or non-numeric value is cached as 0, while a
            // negative one is read again on the next call.
            if (m_nTimeOut < 0)
            {
                try
                {
                    m_nTimeOut = int.Parse(ConfigFile.GetConfigNodeValue("TimeOut"));
                }
                catch
                {
                    m_nTimeOut = 0;
                }
            }
            return m_nTimeOut;
        }
        #endregion

        #region event handler
        private void TCPServer_ServiceStartEvent(object sender, EventArgs e)
        {
            // Only 0 to 1 turns the bit on and only 1 to 0 turns it off, so start and stop must
            // pair.
            if (Interlocked.Increment(ref m_ClientNum) == 1)
            {
                Cnc.PLC.SBit[(int)ESbit.Bit99_ApiHttpConnect] = (byte)Calleno.OpenCNC.EBit.ON;
            }
        }

        private void TCPServer_ServiceStopEvent(object sender, EventArgs e)
        {
            if (Interlocked.Decrement(ref m_ClientNum) == 0)
            {
                Cnc.PLC.SBit[(int)ESbit.Bit99_ApiHttpConnect] = (byte)Calleno.OpenCNC.EBit.OFF;
            }

            m_mutServiceDic.WaitOne();//protect service dictionary
            TCPService tcpService = (TCPService)sender;
            Dictionary<TCPService, Thread> deletedServiceDic = new Dictionary<TCPService, Thread>();//delete all due to conflict
            //find all pair of services with the same IP
            foreach (KeyValuePair < TCPService , Thread> pair in m_ServiceDictionary)
            {
                string szStoppedIP = tcpService.RemoteIPEndPoint.Address.ToString();
                string szServiceIP = pair.Key.RemoteIPEndPoint.Address.ToString();
                if(szStoppedIP == szServiceIP)
                {
                    deletedServiceDic.Add(pair.Key, pair.Value);
                }
            }
            // Shutdown runs after the mutex is released, so the ending services can take it to
            // remove themselves.
            m_mutServiceDic.ReleaseMutex();

            foreach (KeyValuePair<TCPService, Thread> pair in deletedServiceDic)
            {
                if (pair.Key.Port != (int)EPortNo.TCP_DIPOLE)
                {
                    pair.Key.Shutdown();//send shutdown signal some where in Run method and abort thread
                }
            }
        }

        private void TCPServer_AddServiceThread(TCPService tcpService, Thread ServiceThread)
        {
            // This is called from AcceptCallBack before the service thread starts.
            m_mutServiceDic.WaitOne();
            m_ServiceDictionary.Add(tcpService, ServiceThread);
            m_mutServiceDic.ReleaseMutex();
        }
        #endregion

        #region another event handler
        /// <summary>
        /// It serve 3 purpose 1. when Termination Requested, 2.when exception occurs in accepter 3.when service endpoint by client
        /// </summary>
        private void TCPService_RemoveServiceThread(TCPService tcpService)
        {
            // Once Stop has begun it clears both dictionaries itself, so an ending service changes
            // nothing here.
            if (m_bServerCloseState)
                return;

            //remove all the reference in all TCPListener
            m_mutServiceDic.WaitOne();
            // Every listener is told, and only the one with a matching port lowers its count.
            foreach (KeyValuePair<ListenComponent, Thread> pair in m_ListenRoutineDictionary)
            {
                pair.Key.RemoveServiceEvent(tcpService);
            }

            // The service is disposed under the mutex before its entry is removed.
            tcpService.Dispose();

            m_ServiceDictionary.Remove(tcpService);
            m_mutServiceDic.ReleaseMutex();
        }
        #endregion
    }    
}
