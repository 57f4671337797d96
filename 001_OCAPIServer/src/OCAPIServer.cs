/*
 * Holds the TCP and UDP servers together so the program starts and stops both with one call each;
 * Open and Close each act on the TCP server first, then on the UDP one.
 */
using Calleno.MMICommon.Dipole;
using Calleno.OpenCNC;

namespace OCAPIServer
{
    /// <summary>
    /// Server Main Class
    /// It owns UDPServer and TCPServer
    /// </summary>
    public class OCAPIServer
    {
        #region private member
	    private TCPServer m_TCPServer;
        private UDPServer m_UDPServer;
        #endregion

        #region constructor
        public OCAPIServer()
        {
            m_TCPServer=new TCPServer();
            m_UDPServer=new UDPServer();
        } 
        #endregion

        #region interface method
        public void Open()
        {
            this.m_TCPServer.Start();
            this.m_UDPServer.Start();
        }

        public void Close()
        {
            this.m_TCPServer.Stop();
            this.m_UDPServer.Stop();
        }
        #endregion
    }
}
