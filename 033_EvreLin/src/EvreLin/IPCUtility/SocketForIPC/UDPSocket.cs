using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;

namespace EvreLin.IPCUtility.SocketForIPC
{
    public partial class UDPSocket
    {
        private const int m_nDefaultRecePort = 5678;
        private const string m_strDefaultHost = "127.0.0.1";

        private IPEndPoint ip = null;
        private Socket server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);


        /// <summary>
        /// Every instance shares this static signal, so each send resets it first; otherwise a
        /// signal left over from an earlier call could end the wait at once.
        /// </summary>
        private static ManualResetEvent TimeoutObject = new ManualResetEvent(false);

        public UDPSocket()
        {
            ip = new IPEndPoint(IPAddress.Parse(m_strDefaultHost), m_nDefaultRecePort);
        }

        public UDPSocket(string strHostIP, int port)
        {
            ip = new IPEndPoint(IPAddress.Parse(strHostIP), port);
        }

        ~UDPSocket()
        {
            server.Close();
        }

        public void Send(string strAccount, int nSyncType, int nStatus, int nNum, ref bool bSuspend)
        {
            // Starting at false means a timeout, an exception or an early return all leave the
            // caller with false.
            bSuspend = false;

            try
            {
                byte[] Data = new byte[1024];

                //UDP傳送封包參數是byte陣列而不是String

                TimeoutObject.Reset();   

                //Send
                string strMsg = strAccount + ":" + nSyncType.ToString() + ":" + nStatus.ToString() + ":" + nNum;
                // For example, account "bob" with values 1, 2 and 3 gives "bob:1:2:3".
                Data = Encoding.ASCII.GetBytes(strMsg);
                server.SendTo(Data, Data.Length, SocketFlags.None, ip);

                //Receive Initialize
                IPEndPoint iep = new IPEndPoint(IPAddress.Any, 0);
                EndPoint ep = (EndPoint)iep;
                Data = new byte[1024];

                //SyncSocket傳送封包後可能會阻塞住造成整個程式卡住
                //故設定 Timeout 如0.5秒後自動解除阻塞        
                IAsyncResult asyncresult = server.BeginReceiveFrom(Data, 0, Data.Length,
                                            SocketFlags.None, ref ep, new AsyncCallback(CallBackMethod), server);

                //Sleep時間
                if (TimeoutObject.WaitOne(500, false))
                {
                    // If the reply's first byte is zero, the socket is closed and replaced. This
                    // includes a buffer left all zero because the receive ended without data.
                    // EndReceiveFrom is skipped in that case.
                    if (Data[0] == 0x00)
                    {
                        server.Close();
                        server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        return;
                    }

                    //Receive
                    int recv = server.EndReceiveFrom(asyncresult, ref ep);

                    //陣列轉型別
                    string strRecv = Encoding.ASCII.GetString(Data, 0, recv);

                    // Only "True" or "False", ignoring case, parse; other text throws into the
                    // empty catch, leaving false.
                    bSuspend = bool.Parse(strRecv);
                }
            }
            catch
            {
            }

        }

        public void Send(string strAccount, int nSyncType, int nStatus, int nNum)
        {


            byte[] Data = new byte[1024];


            //Send
            string strMsg = strAccount + ":" + nSyncType.ToString() + ":" + nStatus.ToString() + ":" + nNum;
            Data = Encoding.ASCII.GetBytes(strMsg);
            server.SendTo(Data, Data.Length, SocketFlags.None, ip);


        }

        //Call Back
        private static void CallBackMethod(IAsyncResult asyncresult)
        {
            Socket handler = asyncresult.AsyncState as Socket;
            try
            {
            }
            finally
            {
                // Setting the event in finally wakes the waiting Send whenever the receive
                // completes.
                TimeoutObject.Set();
            }
        }
    }
}
