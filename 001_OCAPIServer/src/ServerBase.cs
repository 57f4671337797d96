using System.Collections.Generic;
using System.Net.Sockets;

namespace OCAPIServer
{
    //ServerProtocolType
    public enum EInternetProtocol { TCP, UDP }

    /// <summary>
    /// General abstract class of an server(trasnport layer) service 
    /// DipoleServ:  TCP/ port5566
    /// AlarmServ:   TCP/ port5568
    /// UpdateServ:  TCP/ port5570
    /// FileServ:    TCP/ port5572
    /// DiPAServ:    UDP/ port5566
    /// DiPAEgress:  UDP/ port5567
    /// </summary>
    public abstract class ServerBase
    {        
        #region private constructor, members
        /// <summary>
        /// GetServiceInfoList hands out this same list, not a copy, so a subclass that adds to or
        /// clears the returned list changes what AddService appends to.
        /// </summary>
        private List<ServiceInfo> m_ServiceInfoList = new List<ServiceInfo>();
        private EInternetProtocol m_Mode;//(0: TCP mode, 1: UDP mode)

        /// <summary>
        /// The protocol is fixed here, because Mode has no setter.
        /// </summary>
        public ServerBase(EInternetProtocol typeServer)
        {
            m_Mode = typeServer;
        } 
        #endregion

        #region interface
        public abstract bool Start();
        public abstract bool Stop();
        public EInternetProtocol Mode
        {
            get { return m_Mode; }
        }        
        #endregion

        /************************Protected**************************/
        protected bool AddService(ServiceInfo service)
        {
            if (m_ServiceInfoList == null) { m_ServiceInfoList = new List<ServiceInfo>(); }
            // Duplicates are not checked, and the result is always true.
            m_ServiceInfoList.Add(service);
            return true;
        }

        protected List<ServiceInfo> GetServiceInfoList()
        {
            return m_ServiceInfoList;
        }
    }
}
