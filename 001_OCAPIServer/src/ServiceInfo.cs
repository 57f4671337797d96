using System.Net.Sockets;


namespace OCAPIServer
{
    /// <summary>
    /// TCPDipole and TCPDiPA use this struct
    /// </summary>
    public struct tPortSetting
    {
        public int nPortNum;//Port Value
        public int nMode;// 0: Listen mode 1:Connect mode
        public int nTimeOut;//Deipole Manager Timeout value

        public tPortSetting(int port, int mode, int timeout)
        {
            this.nPortNum = port;
            this.nMode = mode;
            this.nTimeOut = timeout;
        }
    }

    public enum EServiceName
    {
          Dipole
        , Alarm
        , Update
        , FileTransfer
        , AutoConnect
    }

    /// <summary>
    /// Define the service infomation during service startup
    /// </summary>
    public struct ServiceInfo
    {
        public EServiceName ServiceName;
        public EInternetProtocol Mode;//0:tcp, 1:udp
        public int PortNum;
        public int TimeOut;

        public ServiceInfo(EServiceName name, EInternetProtocol mode, int port, int timeout)
        {
            this.ServiceName = name;
            this.Mode = mode;
            this.PortNum = port;
            this.TimeOut = timeout;
        }
        /// <summary>
        /// Services without a timeout get 0.
        /// </summary>
        public ServiceInfo(EServiceName name, EInternetProtocol mode, int port)
            : this(name, mode, port, 0)
        {
        }
    }

    /// <summary>
    ///Service Factory Design: [factory method: GetService]
    ///Given service info , produce the correct TCPService
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>
        /// AutoConnect has no case here and yields null. Only Dipole takes TimeOut; the others keep
        /// their own default.
        /// </summary>
        public static TCPService GetService(ServiceInfo serviceInfo)
        {
            TCPService tcp = null;
            switch(serviceInfo.ServiceName)
            {
                case EServiceName.Dipole:
                    tcp = new TCPDipoleService(serviceInfo.PortNum);
                    tcp.TimeOut = serviceInfo.TimeOut;
                    break;
                case EServiceName.Update:
                    tcp = new TCPUpdateService(serviceInfo.PortNum);
                    break;
                case EServiceName.Alarm:
                    tcp = new TCPAlarmService(serviceInfo.PortNum);
                    break;
                case EServiceName.FileTransfer:
                    tcp = new TCPFileTransferService(serviceInfo.PortNum);
                    break;
        }
		 return tcp;
		}
    }
}
