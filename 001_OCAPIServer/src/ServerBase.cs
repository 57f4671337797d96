using System.Collections.Generic;

namespace OCAPIServer
{
  public abstract class ServerBase
  {
    private List<ServiceInfo> m_ServiceInfoList = new List<ServiceInfo>();
    private EInternetProtocol m_Protocol;

    public ServerBase(EInternetProtocol protocol)
    {
      m_Protocol = protocol;
    }

    public abstract bool Start();
    public abstract bool Stop();

    /************************Protected**************************/
    protected bool AddService(ServiceInfo service)
    {
      if (m_ServiceInfoList == null) { m_ServiceInfoList = new List<ServiceInfo>(); }
      m_ServiceInfoList.Add(service);
      return true;
    }

    protected List<ServiceInfo> GetServiceInfoList()
    {
      return m_ServiceInfoList;
    }
  }
}
