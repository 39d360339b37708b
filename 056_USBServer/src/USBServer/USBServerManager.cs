using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Utilities;

namespace USBServer
{
    /// <summary>A request that the phone sends of its own accord, on the port it came from.</summary>
    public class USBRequestEventArgs : EventArgs
    {
        public string ComPort;
        public USBServer.USBResponse Request;
    }

    /// <summary>
    /// Keeps one link per port for all USBServer instances: a COM port is a MyPort, a port named
    /// "ADB_&lt;serial&gt;" is a TCP connection that adb forwards to the phone's sync service.
    /// Write frames an opcode and its payload onto the link; a pump thread sorts what the phone
    /// sends into replies, which Read waits for and keeps as the port's Response, and requests of
    /// the phone's own (a sync it asks for, a profile it deleted), raised as RequestReceived.
    /// </summary>
    public class USBServerManager
    {
        private const string TAG = "USBServerManager";
        private const int READ_TIMEOUT_MS = 30000;
        public const string ADB_PORT_PREFIX = "ADB_";
        /// <summary>The phone's port of the sync service, which adb forwards a local port to.</summary>
        public const int ADB_SERVICE_PORT = 20093;
        private static readonly byte[] ReplyMark = { 0x2B, 0x24, 0x29, 0x2A, 0x3E };
        private static readonly byte[] RequestMark = { 0x2B, 0x24, 0x29, 0x2A, 0x3C };
        private static USBServerManager instance;
        private static readonly object instanceLock = new object();
        private readonly Dictionary<string, Link> links = new Dictionary<string, Link>();
        private readonly Dictionary<string, USBServer.USBResponse> responses = new Dictionary<string, USBServer.USBResponse>();

        public event EventHandler<USBRequestEventArgs> RequestReceived;

        private class Link
        {
            public MyPort Port;
            public TcpClient Adb;
            public bool Closed;
            public readonly Queue<USBServer.USBResponse> Replies = new Queue<USBServer.USBResponse>();
            /// <summary>The thread whose request waits for its reply: the port's next reply is its own.</summary>
            public Thread Asking;
        }

        /// <summary>What the PC sends that the phone does not answer.</summary>
        private static readonly USBServer.OPCode[] Unanswered = { USBServer.OPCode.PairSucc, USBServer.OPCode.ProfCnctSucc, USBServer.OPCode.ProfDelFinish, USBServer.OPCode.OPFailed };

        public static USBServerManager GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new USBServerManager();
                }
                return instance;
            }
        }

        private Link GetLink(string comPort)
        {
            lock (links)
            {
                Link link;
                if (!links.TryGetValue(comPort, out link))
                {
                    link = new Link();
                    links.Add(comPort, link);
                    if (comPort.StartsWith(ADB_PORT_PREFIX))
                    {
                        link.Adb = OpenAdb(comPort.Substring(ADB_PORT_PREFIX.Length));
                    }
                    else
                    {
                        link.Port = new MyPort(comPort, IntPtr.Zero);
                    }
                    Thread pump = new Thread(() => Pump(comPort, link));
                    pump.IsBackground = true;
                    pump.Start();
                }
                return link;
            }
        }

        /// <summary>A connection to the phone's sync service through a local port that adb forwards.</summary>
        private static TcpClient OpenAdb(string serial)
        {
            try
            {
                string localPort = ADBParser.FindLocalPort();
                if (localPort != null && ADBParser.SetADBForward(ADBParser.ADBForwardAction.FORWARD, serial, localPort, ADB_SERVICE_PORT.ToString()))
                {
                    return new TcpClient(IPAddress.Loopback.ToString(), Convert.ToInt32(localPort));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(TAG, Level.INFO, "adb link to " + serial + " failed: " + ex.Message);
            }
            return null;
        }

        /// <summary>Ends the port's link, as when its phone is gone.</summary>
        public void Close(string comPort)
        {
            Link link;
            lock (links)
            {
                if (!links.TryGetValue(comPort, out link))
                {
                    return;
                }
                links.Remove(comPort);
            }
            link.Closed = true;
            if (link.Port != null && link.Port.m_pComHandle != IntPtr.Zero)
            {
                link.Port.Dispose();
            }
            if (link.Adb != null)
            {
                link.Adb.Close();
            }
        }

        public bool Write(string comPort, USBServer.OPCode opCode, byte[] bytesRequest)
        {
            // The header that the port's reader expects: the opcode, then the size, big-endian.
            byte[] request = bytesRequest ?? new byte[0];
            byte[] payload = new byte[request.Length + 5];
            payload[0] = (byte)opCode;
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(request.Length)).CopyTo(payload, 1);
            request.CopyTo(payload, 5);
            Link link = GetLink(comPort);
            if (Array.IndexOf(Unanswered, opCode) < 0)
            {
                // One request at a time waits for its reply on a port, so that replies reach
                // their own callers: a request waits while another thread's is answered.
                lock (link.Replies)
                {
                    DateTime until = DateTime.Now.AddMilliseconds(READ_TIMEOUT_MS);
                    while (link.Asking != null && link.Asking != Thread.CurrentThread && !link.Closed && DateTime.Now < until)
                    {
                        Monitor.Wait(link.Replies, until - DateTime.Now);
                    }
                    link.Asking = Thread.CurrentThread;
                }
            }
            if (link.Adb == null)
            {
                int sizeToRead = 0;
                return link.Port != null && link.Port.Write(payload, payload.Length, ref sizeToRead);
            }
            try
            {
                Stream stream = link.Adb.GetStream();
                stream.Write(RequestMark, 0, RequestMark.Length);
                stream.Write(payload, 0, payload.Length);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog(TAG, Level.INFO, "Write to " + comPort + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>Waits for the next reply on the port; false when none comes in time.</summary>
        public bool Read(string comPort)
        {
            Link link = GetLink(comPort);
            USBServer.USBResponse response;
            lock (link.Replies)
            {
                DateTime until = DateTime.Now.AddMilliseconds(READ_TIMEOUT_MS);
                while (link.Replies.Count == 0)
                {
                    TimeSpan left = until - DateTime.Now;
                    if (link.Closed || left <= TimeSpan.Zero)
                    {
                        Log.WriteLog(TAG, Level.INFO, "Read timeout on " + comPort);
                        Answered(link);
                        return false;
                    }
                    Monitor.Wait(link.Replies, left);
                }
                response = link.Replies.Dequeue();
                Answered(link);
            }
            lock (responses)
            {
                responses[comPort] = response;
            }
            return true;
        }

        /// <summary>The port is free for the next request (the caller holds the replies' lock).</summary>
        private static void Answered(Link link)
        {
            if (link.Asking == Thread.CurrentThread)
            {
                link.Asking = null;
                Monitor.PulseAll(link.Replies);
            }
        }

        /// <summary>The last reply that Read took from the port.</summary>
        public USBServer.USBResponse Response(string comPort)
        {
            lock (responses)
            {
                USBServer.USBResponse response;
                return responses.TryGetValue(comPort, out response) ? response : null;
            }
        }

        /// <summary>Takes what the phone sends on the link until the link ends.</summary>
        private void Pump(string comPort, Link link)
        {
            try
            {
                while (!link.Closed)
                {
                    USBServer.USBResponse message = link.Adb != null ? ReadFrame(link.Adb.GetStream()) : TakeMail(link.Port);
                    if (message == null)
                    {
                        if (link.Adb != null || link.Port == null || !link.Port.m_bDoReading)
                        {
                            break;
                        }
                        Thread.Sleep(50);
                        continue;
                    }
                    if (message.OPCode == USBServer.OPCode.TriggerRemoteSync || message.OPCode == USBServer.OPCode.ProfDel)
                    {
                        EventHandler<USBRequestEventArgs> handler = RequestReceived;
                        if (handler != null)
                        {
                            handler(this, new USBRequestEventArgs { ComPort = comPort, Request = message });
                        }
                        continue;
                    }
                    lock (link.Replies)
                    {
                        link.Replies.Enqueue(message);
                        Monitor.PulseAll(link.Replies);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(TAG, Level.INFO, "link " + comPort + " ended: " + ex.Message);
            }
            lock (link.Replies)
            {
                link.Closed = true;
                Monitor.PulseAll(link.Replies);
            }
        }

        /// <summary>The oldest message that the port's reader thread put in its mailbox, or null.</summary>
        private static USBServer.USBResponse TakeMail(MyPort port)
        {
            if (port == null || port.m_ComRecvBox.Count == 0)
            {
                return null;
            }
            MyPort.COMMailBox box = (MyPort.COMMailBox)port.m_ComRecvBox[0];
            port.m_ComRecvBox.RemoveAt(0);
            string path = box.m_strPath;
            USBServer.USBResponse response = new USBServer.USBResponse();
            response.OPCode = (USBServer.OPCode)box.OPCode;
            response.Response = !string.IsNullOrEmpty(path) && File.Exists(path) ? File.ReadAllBytes(path) : box.Content;
            if (!string.IsNullOrEmpty(path))
            {
                File.Delete(path);
            }
            return response;
        }

        /// <summary>One frame from the adb link: the mark, the opcode, the size (big-endian), the payload.</summary>
        private static USBServer.USBResponse ReadFrame(Stream stream)
        {
            byte[] head = ReadExactly(stream, ReplyMark.Length + 5);
            while (head != null && !StartsWithMark(head))
            {
                // Bytes before a mark are dropped one by one, as the serial reader does.
                byte[] next = ReadExactly(stream, 1);
                if (next == null)
                {
                    return null;
                }
                Array.Copy(head, 1, head, 0, head.Length - 1);
                head[head.Length - 1] = next[0];
            }
            if (head == null)
            {
                return null;
            }
            USBServer.USBResponse response = new USBServer.USBResponse();
            response.OPCode = (USBServer.OPCode)head[ReplyMark.Length];
            response.Response = ReadExactly(stream, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(head, ReplyMark.Length + 1)));
            return response.Response == null ? null : response;
        }

        private static bool StartsWithMark(byte[] head)
        {
            for (int i = 0; i < ReplyMark.Length; i++)
            {
                if (head[i] != ReplyMark[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(bytes, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return bytes;
        }
    }
}
