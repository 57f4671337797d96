using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Calleno.OpenCNC;
using Xunit;

namespace OCAPIServer.Tests
{
    /// <summary>the services over loopback sockets, each test against a TCPServer of its own</summary>
    public class ServiceTests : IDisposable
    {
        private readonly TCPServer m_Server;

        [DllImport("libocapi.so")]
        private static extern int OCAPIListenerCount();

        public ServiceTests()
        {
            Environment.CurrentDirectory = StartTests.NewFolder();
            ServerLog.API.LogFileInit();
            string szConfig = Path.GetTempFileName();
            // a one-second timeout, so the idle connection in the dipole test is closed well
            // within the receive timeout
            File.WriteAllText(szConfig, "<Config><TimeOut>1000</TimeOut></Config>");
            Environment.SetEnvironmentVariable("CNC_CONFIG_FILE", szConfig);
            m_Server = new TCPServer();
            // cleared right after construction so it applies only to this server
            Environment.SetEnvironmentVariable("CNC_CONFIG_FILE", null);
            m_Server.Start();
            // all four ports must listen before any test connects
            Assert.True(StartTests.WaitFor(() => new[] { 6666, 6668, 6670, 6672 }.All(StartTests.Listens)));
        }

        public void Dispose()
        {
            m_Server.Stop();
        }

        private static Socket Connect(int nPort)
        {
            Socket socket = null;
            Assert.True(StartTests.WaitFor(() =>
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // a failed attempt closes its socket so that each retry starts from a fresh one
                try { socket.Connect(IPAddress.Loopback, nPort); return true; }
                catch (SocketException) { socket.Close(); return false; }
            }));
            // a missing reply fails the test after ten seconds instead of hanging it
            socket.ReceiveTimeout = 10000;
            return socket;
        }

        private static byte[] Receive(Socket socket, int nLength)
        {
            byte[] data = new byte[nLength];
            // Receive may return fewer bytes than asked; a return of 0 means the peer closed, and
            // the rest stays zero
            for (int n = 0, nAmt = 1; n < nLength && nAmt > 0; n += nAmt) { nAmt = socket.Receive(data, n, nLength - n, SocketFlags.None); }
            return data;
        }

        private static void Send(Socket socket, uint nLength, byte[] body)
        {
            // header is length at 0, function ID at 4 (zero on send) and the Reserved value 7 at 8
            byte[] header = new byte[12];
            BitConverter.GetBytes(nLength).CopyTo(header, 0);
            BitConverter.GetBytes(7u).CopyTo(header, 8);
            socket.Send(header.Concat(body).ToArray());
        }

        /// <summary>one request; the reply's header carries the function ID and the Reserved value back</summary>
        private static byte[] Request(Socket socket, int nFuncID, params object[] fields)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);
            writer.Write(nFuncID);
            foreach (object field in fields)
            {
                if (field is int) { writer.Write((int)field); }
                else if (field is byte[]) { writer.Write((byte[])field); }
                else { writer.Write(((string)field).Length + 1); writer.Write(Encoding.Unicode.GetBytes(field + "\0")); }
            }
            Send(socket, (uint)body.Length, body.ToArray());
            byte[] header = Receive(socket, 12);
            Assert.Equal(nFuncID, BitConverter.ToUInt16(header, 4));
            Assert.Equal(7u, BitConverter.ToUInt32(header, 8));
            // the header's length says how much body follows
            return Receive(socket, BitConverter.ToInt32(header, 0));
        }

        private static int Answer(Socket socket, int nFuncID, string szPath)
        {
            return BitConverter.ToInt32(Request(socket, nFuncID, szPath), 0);
        }

        [Fact]
        public void FileIsUploadedListedAndDownloadedByteForByte()
        {
            string szDir = StartTests.NewFolder();
            string szFile = Path.Combine(Directory.CreateDirectory(Path.Combine(szDir, "sub")).FullName, "up.bin");
            File.WriteAllText(szFile, "older and longer than nothing");
            byte[] data = new byte[300000];
            new Random(1).NextBytes(data);
            using (Socket socket = Connect(6672))
            {
                Assert.Equal(0, Answer(socket, 1, szFile));
                // an upload in two chunks of 200000 and 100000 bytes answers 0 for each
                Assert.Equal(new byte[4], Request(socket, 2, 200000, data.Take(200000).ToArray()));
                Assert.Equal(new byte[4], Request(socket, 2, 100000, data.Skip(200000).ToArray()));
                // the older, longer content is not left at the end of the file
                Assert.Equal(data, File.ReadAllBytes(szFile));

                // 0, then the size 300000 as little-endian 0x000493E0
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0xE0, 0x93, 0x04, 0 }, Request(socket, 3, szFile));
                Assert.Equal(data.Take(250000), Request(socket, 4, 0, 250000));
                // asking for 100000 bytes at 250000 returns only the 50000 that remain
                Assert.Equal(data.Skip(250000), Request(socket, 4, 250000, 100000));
                Assert.Equal(-1, Answer(socket, 3, Path.Combine(szDir, "missing")));

                byte[] list = Request(socket, 8, szDir);
                // a count of characters: the path, the semicolon and the terminator
                Assert.Equal(szFile.Length + 2, BitConverter.ToInt32(list, 0));
                // a file in a subfolder is listed with its full path
                Assert.Equal(szFile + ";\0", Encoding.Unicode.GetString(list, 4, list.Length - 4));
            }
        }

        [Fact]
        public void FileCommandsAnswerWhetherTheyDidIt()
        {
            string szDir = StartTests.NewFolder();
            string szA = Path.Combine(szDir, "a.txt"), szB = Path.Combine(szDir, "b.txt"), szC = Path.Combine(szDir, "c.txt");
            using (Socket socket = Connect(6672))
            {
                // each command answers 1 only when it changed something, so repeating it answers 0
                Assert.Equal(1, Answer(socket, 13, szA));
                Assert.Equal(0, Answer(socket, 13, szA));
                Assert.Equal(1, Answer(socket, 11, szA));
                Assert.Equal(0, Answer(socket, 11, szB));
                Assert.Equal(1, Answer(socket, 12, szDir));
                Assert.Equal(0, Answer(socket, 12, szA));
                Assert.Equal(0, Answer(socket, 15, szA));
                // two paths in one request are joined by a semicolon
                Assert.Equal(1, Answer(socket, 15, szA + ";" + szB));
                Assert.Equal(1, Answer(socket, 16, szB + ";" + szC));
                // b.txt is gone after the move, so moving it again answers 0
                Assert.Equal(0, Answer(socket, 16, szB + ";" + szA));
                Assert.False(File.Exists(szB));
                Assert.Equal(1, Answer(socket, 14, szC));
                Assert.Equal(0, Answer(socket, 14, szC));
                Assert.Equal(new[] { szA }, Directory.GetFiles(szDir));
            }
        }

        [Fact]
        public unsafe void UpdateReadsTheDeviceValuesOfTheCnc()
        {
            Cnc.PLC.RRegister[5] = 77;
            Cnc.PLC.RRegister.PutString(20, "ABCDE");
            Cnc.GlobalVar[3] = 2.5;
            Cnc.PLC.Timer[2].Elapse = 9;
            byte[] devices = new int[] { 5, 0, 1, 0, 0, 20, 0, 0, 0, 0, 3, 5, 1, 0, 0, 2, 16, 1, 0, 0 }.SelectMany(BitConverter.GetBytes).ToArray();
            using (Socket socket = Connect(6670))
            {
                // the second request reads the text at register 20, which spans two registers, so
                // four requests give five entries
                byte[] output = Request(socket, 165, 4, devices);
                Assert.Equal(new byte[] { 0, 0, 0, 0, 5, 0, 0, 0 }, output.Take(8));
                fixed (byte* pOutput = &output[8])
                {
                    BridgeAPIStruct.TDeviceInfo* pInfo = (BridgeAPIStruct.TDeviceInfo*)pOutput;
                    Assert.Equal(new[] { 5, 20, 21, 3, 2 }, Enumerable.Range(0, 5).Select(i => pInfo[i].tDevice.nNo));
                    Assert.Equal(new[] { 77, Cnc.PLC.RRegister[20], 'E', 0, 9 }, Enumerable.Range(0, 5).Select(i => pInfo[i].ocVal.nLongVal));
                    Assert.Equal(2.5, pInfo[3].ocVal.DoubleVal);
                    // the global variable comes back as a double, not in nLongVal
                    Assert.Equal(EOcVariantType.Double, pInfo[3].ocVal.nValType);
                }
            }
        }

        [Fact]
        public void DipoleCallsKrnlAPIAndHoldsSBit99UntilTheIdleTimeoutClosesIt()
        {
            using (Socket socket = Connect(6666))
            {
                Assert.Equal(new byte[] { 0, 0, 0, 0, 1, 2, 3, 0, 0 }, Request(socket, 200, 5, 3, 5, new byte[] { 1, 2, 3 }));
                Assert.Equal(1, Cnc.PLC.SBit[99]);
                // the server closes the idle connection after the configured timeout
                Assert.Equal(0, socket.Receive(new byte[1]));
            }
            // SBit 99 drops back to 0 only after the connection is gone
            Assert.True(StartTests.WaitFor(() => Cnc.PLC.SBit[99] == 0));
        }

        [Fact]
        public void AlarmEventReachesEveryClientUntilItLeaves()
        {
            using (Socket first = Connect(6668))
            using (Socket second = Connect(6668))
            {
                Assert.True(StartTests.WaitFor(() => OCAPIListenerCount() == 2));
                // RaiseEvent returns the number of clients it reached
                Assert.Equal(2, Cnc.RaiseEvent(42, 7));
                foreach (Socket socket in new[] { first, second })
                {
                    byte[] packet = Receive(socket, 24);
                    Assert.Equal(new uint[] { 12, 1, 1 }, new[] { BitConverter.ToUInt32(packet, 0), BitConverter.ToUInt16(packet, 4), BitConverter.ToUInt32(packet, 8) });
                    Assert.Equal(new byte[] { 1, 0, 0, 0, 42, 0, 0, 0, 7, 0, 0, 0 }, packet.Skip(12));
                }
            }
            // closed clients are removed from the listeners
            Assert.True(StartTests.WaitFor(() => OCAPIListenerCount() == 0));
        }

        [Theory]
        [InlineData(0u)]
        [InlineData(2u * 1024 * 1024 + 1)]
        public void HeaderLengthOfZeroOrOver2MBClosesTheConnection(uint nLength)
        {
            using (Socket socket = Connect(6670))
            {
                Send(socket, nLength, new byte[0]);
                // the server closes without replying; a length above 2 MiB (2097152) is refused as
                // well as 0
                Assert.Equal(0, socket.Receive(new byte[1]));
            }
        }

        [Fact]
        public void FifthClientOfAPortIsRefused()
        {
            Socket[] clients = new Socket[5];
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    clients[i] = Connect(6672);
                    // a completed request proves each of the four has been accepted before the
                    // fifth connects
                    Assert.Equal(1, Answer(clients[i], 12, Path.GetTempPath()));
                }
                clients[4] = Connect(6672);
                // a port takes at most four clients, so the fifth is closed at once
                Assert.Equal(0, clients[4].Receive(new byte[1]));
            }
            finally
            {
                Array.ForEach(clients, socket => socket?.Close());
            }
        }

        [Fact]
        public void UdpDatagramMakesTheServerSendItsSerialNumberBack()
        {
            Environment.SetEnvironmentVariable("CNC_SERIAL_NO", "SN-42");
            UDPServer server = new UDPServer();
            server.Start();
            try
            {
                byte[] noColon = Encoding.UTF8.GetBytes("127.0.0.1");
                using (UdpClient client = new UdpClient())
                {
                    // after a datagram without a colon the listener still answers the next one
                    for (int i = 0; i < 2; ++i)
                    {
                        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                        listener.Start();
                        byte[] address = Encoding.UTF8.GetBytes("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
                        // sends are repeated until the server connects back, since it may not yet
                        // be listening on 8000
                        Assert.True(StartTests.WaitFor(() => client.Send(address, address.Length, "127.0.0.1", 8000) > 0 && listener.Pending()));
                        using (Socket socket = listener.AcceptSocket())
                        {
                            Assert.Equal("SN-42", Encoding.ASCII.GetString(Receive(socket, 5)));
                        }
                        listener.Stop();
                        client.Send(noColon, noColon.Length, "127.0.0.1", 8000);
                    }
                }
            }
            finally
            {
                server.Stop();
                Environment.SetEnvironmentVariable("CNC_SERIAL_NO", null);
            }
        }
    }
}
