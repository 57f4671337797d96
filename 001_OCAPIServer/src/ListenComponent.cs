/*
 * Listens on one port per instance and turns what arrives into work. For TCP, a loop posts one
 * asynchronous accept at a time and waits on an event that the accept callback sets; the callback
 * counts live connections, builds a service through ServiceManager, hands the service and its
 * thread to the AddServiceThread subscriber and starts it. For UDP, each datagram names an
 * address, and the serial number is sent to it over a new TCP connection. RoutineStop ends either
 * loop, and RemoveServiceEvent gives a slot back when a service on this port ends.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using Calleno.OpenCNC;

namespace OCAPIServer
{
    /// <summary>
    /// [Diagram]
    /// |<------[ListenSocket]
    /// |           |
    /// *           *
    /// |<--TCP-->[TcpListener]---(AcceptNewClient)--->[CreateTCPService]                                                         
    /// * |<----(Unsafe)--------             
    /// | [=========={ServiceCollection}=========]
    /// |    ^                     ^       
    /// |    |                     |       
    /// *    *                     *       
    /// |<---|-UDP-->[Listener]-(Accept)--->[CreateService]
    /// * |<----(Unsafe)--------             
    /// Create Listener {TCP, UDP} and listen until ServiceCollection is Full
    /// </summary>
    public class ListenComponent
    {
        #region events
        /// <summary>
        /// Raised from the accept callback before the service thread starts, so the subscriber has
        /// recorded the pair before the service's thread runs.
        /// </summary>
        public delegate void ServiceThreadStartHandler(TCPService tcpService, Thread thread);
        private static ServiceThreadStartHandler m_AddServiceThread;
        public static event ServiceThreadStartHandler AddServiceThread
        {
            // Synchronized on a static accessor locks on the ListenComponent type, so concurrent
            // subscribe and unsubscribe calls don't lose a handler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_AddServiceThread += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_AddServiceThread -= value;
            }
        }
        #endregion

        #region private member
        private const int MAX_BACKLOG = 100;
        private ManualResetEvent m_allDone = new ManualResetEvent(false);
        private Socket m_listenSocket;

        private ServiceInfo m_ServiceInfo;
        private bool m_isStop;//is listener stop

        /// <summary>
        /// m_nCurAcceptNum counts accepted connections still in service; it is changed only through
        /// Interlocked because accept callbacks and ending services touch it from different
        /// threads.
        /// </summary>
        private int m_nMaxAcceptNum;
        private int m_nCurAcceptNum;
        #endregion

        #region construct
        public ListenComponent(ServiceInfo service, int nMaxAcceptNum)
        {
            m_ServiceInfo = service;
            m_isStop = false;
            m_nMaxAcceptNum = nMaxAcceptNum;
        }
        #endregion

        #region TCP
        /// <summary>
        /// TCP Listen Task establish a TCPService when client connects, listens to single port
        /// </summary>
        public void TCPListenRoutine()
        {
            //Create Socket
            m_listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, m_ServiceInfo.PortNum);
            ServerLog.API.LogMsg(string.Format("Start listening to port {0}", m_ServiceInfo.PortNum));
            //Bind IP Interface
            m_listenSocket.Bind(localEP);

            m_listenSocket.Listen(MAX_BACKLOG);

            try
            {
                // After RoutineStop closes the socket, the pending accept completes and its
                // callback sets m_allDone; this check then sees m_isStop and the loop ends.
                while (!m_isStop)
                {
                    //await connection
                    m_allDone.Reset();
                    m_listenSocket.BeginAccept(AcceptCallBack, m_listenSocket);
                    //NO spin wait
                    m_allDone.WaitOne();
                }
            }
            catch
            {
                ServerLog.API.LogMsg("TCP listen routine exception");
            }
        }
        #endregion

        #region Brodcast part
        /// <summary>
        /// Listen to UDP egress port defined in EPortNum
        /// Read data sent from HMI, then send serial code to the ip,port of the data
        /// </summary>
        public void UDPListenRoutine()
        {
            //Create Socket
            m_listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, m_ServiceInfo.PortNum);
            
            //Bind IP Interface
            try
            {
                m_listenSocket.Bind(localEP);
            }
            catch (SocketException e)
            {
                ServerLog.API.LogMsg(e.NativeErrorCode.ToString());
            }
            catch (Exception e)
            {
                ServerLog.API.LogMsg(string.Format("bind error, Message:{0}", e.Message));
            }

            // ReceiveFrom fills this with each sender's endpoint, but the reply goes to the
            // address written inside the datagram instead.
            EndPoint ClientEP = new IPEndPoint(IPAddress.Any, 0);
            ServerLog.API.LogMsg(string.Format("Start broadcast listen task to port {0}", m_ServiceInfo.PortNum));//for debug
                                     
            //Receieveing...
            try
            {
                while (!m_isStop)
                {
                    //await connection
                    byte[] recvBytes = new byte[64];
                    // At most 64 bytes are read per datagram, and only the len bytes received are
                    // decoded as UTF-8 into the "ip:port" text.
                    int len = m_listenSocket.ReceiveFrom(recvBytes, ref ClientEP);
                    string szClientAddress = System.Text.Encoding.UTF8.GetString(recvBytes, 0, len);
                    //send serial (a bad or unreachable address ends this answer, not the listener)
                    try
                    {
                        this.SendSerialNumBack(szClientAddress);
                    }
                    catch (Exception e)
                    {
                        ServerLog.API.LogMsg(string.Format("send serial number to {0} failed, Message:{1}", szClientAddress, e.Message));
                    }
                }
            }
            catch
            {
                // Closing the socket in RoutineStop makes the blocking ReceiveFrom throw, so a
                // stop also ends up here.
                ServerLog.API.LogMsg("UDP listen routine exception");
            }
        }
        #endregion        

        #region Interface
        /// <summary>
        /// TCPServer calls this on every listener whenever any service ends; the port test makes
        /// only the listener that accepted that service give its slot back.
        /// </summary>
        public void RemoveServiceEvent(TCPService service)
        {
            //only accept the event from whom I've registered
            if (service.Port == m_ServiceInfo.PortNum)
                Interlocked.Decrement(ref this.m_nCurAcceptNum);
        }

        public void RoutineStop()
        {
            this.m_isStop = true;
            this.m_listenSocket.Close();
        }
        #endregion

        #region private method
        /// <summary>
        /// Setting m_allDone first frees the loop to post the next accept while this connection is
        /// still being handled, so callbacks can overlap.
        /// </summary>
        private void AcceptCallBack(IAsyncResult AsyncResult)
        {
            //dispose handle
            m_allDone.Set();
            //arttempt to count
            Interlocked.Increment(ref this.m_nCurAcceptNum);
            try
            {
                Socket listener = (Socket)AsyncResult.AsyncState;
                Socket handler = listener.EndAccept(AsyncResult);

                //if the number of Service is greater than Maximum number, then return
                if (m_nCurAcceptNum > m_nMaxAcceptNum)
                {
                    // Counting comes before the limit check: with a cap of 4, a fifth live
                    // connection raises the count to 5, is shut and closed here, and the decrement
                    // returns the count to 4.
                    handler.Shutdown(SocketShutdown.Both);
                    handler.Close();
                    //do not add 
                    Interlocked.Decrement(ref this.m_nCurAcceptNum);
                    return;
                }

		        // ServiceManager returns null for a service name it has no case for; the next line
		        // then throws, and the general catch below undoes the count.
		        TCPService service=ServiceManager.GetService(this.m_ServiceInfo);
                service.WorkSocket = handler;
		        service.RemoteIPEndPoint = (IPEndPoint)handler.RemoteEndPoint;
                ServerLog.API.LogMsg(string.Format("IP: {0}:{1} connected, {2} {3} Service starts", service.RemoteIPEndPoint.Address, service.RemoteIPEndPoint.Port, m_ServiceInfo.Mode, m_ServiceInfo.ServiceName));//for debug		

                Thread thread=new Thread(service.Run);
                //Add Service into the management data structure
                if (m_AddServiceThread != null)
                    m_AddServiceThread(service, thread);
                thread.Start();

                //A reentered connection
                if (m_nCurAcceptNum > m_nMaxAcceptNum)
                {
                    // The count is read again after the thread has started; if other callbacks
                    // have pushed it above the cap in the meantime, this service is stopped
                    // through Shutdown, since it is already registered and running.
                    service.Shutdown();
                }
            }
            catch (System.OutOfMemoryException)
            {
                // Forcing a collection and waiting for finalizers tries to recover memory, and the
                // slot taken for this connection is returned.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Interlocked.Decrement(ref this.m_nCurAcceptNum);
            }
            catch (Exception e)
            {
                ServerLog.API.LogMsg(string.Format("{0} listen routine AcceptCallBack stopped, Message:{1}{2}", 
                    m_ServiceInfo.ServiceName, e.Message, e.StackTrace));
                // This path is also reached when RoutineStop closes the listening socket, because
                // completing the pending accept then throws in EndAccept.
                Interlocked.Decrement(ref this.m_nCurAcceptNum);
            }        
            
        }

        /// <summary>
        /// Get client address and send server serial up message back
        /// </summary>
        /// <param name="szClientAddress">client address ex: "192.168.1.2:3300"</param>
        private void SendSerialNumBack(string szClientAddress)
        {
            //Get address
            int index = szClientAddress.IndexOf(":");
            string szIPAddress = szClientAddress.Substring(0, index);
            string szPort = szClientAddress.Substring(index + 1, szClientAddress.Length - index - 1);

            //new a tcp connection
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IPAddress ip = IPAddress.Parse(szIPAddress);
                int port = int.Parse(szPort);
                IPEndPoint point = new IPEndPoint(ip, port);
                ServerLog.API.LogMsg("Connect...");
                socket.Connect(point);

                //Get serial number
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(Cnc.OptionProtect.SerialNo);
                // The serial number goes out as ASCII bytes with no length prefix or terminator,
                // and Shutdown then marks the end of the data before the socket closes.
                socket.Send(bytes);

                ServerLog.API.LogMsg(string.Format("Send serial number to IP: {0}:{1}", ip, port));//for debug

                socket.Shutdown(SocketShutdown.Both); 
            }
            finally
            {
                // Runs on parse, connect and send failures too, so the socket created above is
                // closed before any exception reaches the caller.
                socket.Close();        
            }
        }
        #endregion
    }
}
