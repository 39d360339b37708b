using System;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace SocketForIPC
{
    public class UDPSocket
    {
        private const int m_nDefaultRecePort = 5678;
        private const string m_strDefaultHost = "127.0.0.1";
        //数据交换仓库
        Socket server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        //服务端地址和端口
        IPEndPoint ip;

        //挂起通知端口
        private const int nDefaultReceSuspendPort = 15678;
        //挂起通知命令
        private const string SUSPEND_COMMAND = "AlririoCloudSyncSuspend";
        //timeout object
        private static ManualResetEvent TimeoutObject = new ManualResetEvent(false);
        
        /// <summary>
        /// default socket object  
        /// </summary>
        public UDPSocket()
        {
            ip = new IPEndPoint(IPAddress.Parse(m_strDefaultHost), m_nDefaultRecePort);
        }

        /// <summary>
        /// get socket with special ip and port
        /// </summary>
        /// <param name="strHostIP">Receive command IP</param>
        /// <param name="port">Receive command port</param>
        public UDPSocket(string strHostIP, int port)
        {
            // IPAddress.Parse throws on text that is not an IP address, so the constructor fails.
            ip = new IPEndPoint(IPAddress.Parse(strHostIP), port);
        }

        ~UDPSocket()
        {
            server.Close();
        }
     
        //向设定的通讯乱发送数据信息
        /// <summary>
        /// send syncdata infor to Alririo Cloud App
        /// </summary>
        /// <param name="strAccount">google account email address</param>
        /// <param name="nSyncType">google library type</param>
        /// <param name="nStatus">current sync library status</param>
        /// <param name="nNum">current sync items num</param>
        public void Send(string strAccount, int nSyncType, int nStatus, int nNum, ref bool bSuspend)
        {
            // Every send error is swallowed here, unlike in the overload below.
            try
            {
                byte[] bytes = new byte[1024];
                // For example, Send("user", 1, 2, 10) sends "user:1:2:10". ASCII encoding turns
                // non-ASCII characters in the account into '?', and the byte count equals the
                // string length.
                string strData = strAccount + ":" + nSyncType.ToString() + ":" + nStatus.ToString() + ":" + nNum;
                bytes = Encoding.ASCII.GetBytes(strData);
                server.SendTo(bytes, bytes.Length, SocketFlags.None, ip);    
            }
            catch
            {
            }
        }

        /// <summary>
        /// send syncdata infor to Alririo Cloud App
        /// </summary>
        /// <param name="strAccount">google account email address</param>
        /// <param name="nSyncType">google library type</param>
        /// <param name="nStatus">current sync library status</param>
        /// <param name="nNum">current sync items num</param>
        public void Send(string strAccount, int nSyncType, int nStatus, int nNum)
        {
            byte[] bytes = new byte[1024];
            string strData = strAccount + ":" + nSyncType.ToString() + ":" + nStatus.ToString() + ":" + nNum;
            bytes = Encoding.ASCII.GetBytes(strData);
            // A SocketException from this overload reaches the caller.
            server.SendTo(bytes, bytes.Length, SocketFlags.None, ip);

        }

        public static void SendSuspend()
        {
            byte[] bytes = new byte[1024];
            Socket server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            IPEndPoint ipServer = new IPEndPoint(IPAddress.Parse(m_strDefaultHost), nDefaultReceSuspendPort);


            string strData = SUSPEND_COMMAND;
            bytes = Encoding.ASCII.GetBytes(strData);
            // The same datagram goes out twice. ReceiveSuspend stops at the first match, so the
            // second copy has no further effect.
            server.SendTo(bytes, bytes.Length, SocketFlags.None, ipServer);
            server.SendTo(bytes, bytes.Length, SocketFlags.None, ipServer);
            server.Close();

        }

        public static bool ReceiveSuspend()
        {

            try
            {
                Socket udpServer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                IPEndPoint ipServer = new IPEndPoint(IPAddress.Parse(m_strDefaultHost), nDefaultReceSuspendPort);
                // Bind throws if another socket already holds the port, and the method then
                // returns false.
                udpServer.Bind(ipServer);

                IPEndPoint ipSender = new IPEndPoint(IPAddress.Any, 0);
                EndPoint tmpRemote = (EndPoint)ipSender;
                while (true)
                {
                    byte[] bytes = new byte[1024];
                    //Receive
                    int recvLength  = udpServer.ReceiveFrom(bytes, ref tmpRemote);
                    if (recvLength > 0)
                    {
                        string strRecv = Encoding.ASCII.GetString(bytes, 0, recvLength);

                        // Other datagrams on the port are ignored, and the match ignores case.
                        if (!string.IsNullOrEmpty(strRecv) && strRecv.Equals(SUSPEND_COMMAND, StringComparison.InvariantCultureIgnoreCase))
                        {
                            break;
                        }
                    }

                }
                udpServer.Close();

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Async completion callback. The finally sets the shared static TimeoutObject even if the
        /// try body throws, which releases any waiter on that event.
        /// </summary>
        private static void CallBackMethod(IAsyncResult asyncresult)
        {
            Socket server = asyncresult.AsyncState as Socket;

            try
            {
                
            }
            finally
            {
                TimeoutObject.Set();
            }
        }
    }
}
