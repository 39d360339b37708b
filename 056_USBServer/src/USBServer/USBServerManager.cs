using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Utilities;

namespace USBServer
{
    /// <summary>
    /// Keeps one open MyPort per COM port for all USBServer instances: Write frames an opcode and
    /// its payload onto the port, Read waits for the next reply that the port's reader thread put
    /// in its mailbox and keeps it as the port's Response.
    /// </summary>
    public class USBServerManager
    {
        private const string TAG = "USBServerManager";
        private const int READ_TIMEOUT_MS = 30000;
        private static USBServerManager instance;
        private static readonly object instanceLock = new object();
        private readonly Dictionary<string, MyPort> ports = new Dictionary<string, MyPort>();
        private readonly Dictionary<string, USBServer.USBResponse> responses = new Dictionary<string, USBServer.USBResponse>();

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

        private MyPort GetPort(string comPort)
        {
            lock (ports)
            {
                MyPort port;
                if (!ports.TryGetValue(comPort, out port))
                {
                    port = new MyPort(comPort, IntPtr.Zero);
                    ports.Add(comPort, port);
                }
                return port;
            }
        }

        public bool Write(string comPort, USBServer.OPCode opCode, byte[] bytesRequest)
        {
            // The header that the port's reader expects: the opcode, then the size, big-endian.
            byte[] request = bytesRequest ?? new byte[0];
            byte[] payload = new byte[request.Length + 5];
            payload[0] = (byte)opCode;
            BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(request.Length)).CopyTo(payload, 1);
            request.CopyTo(payload, 5);
            int sizeToRead = 0;
            return GetPort(comPort).Write(payload, payload.Length, ref sizeToRead);
        }

        /// <summary>Waits for the next reply on the port; false when none comes in time.</summary>
        public bool Read(string comPort)
        {
            MyPort port = GetPort(comPort);
            DateTime until = DateTime.Now.AddMilliseconds(READ_TIMEOUT_MS);
            while (port.m_ComRecvBox.Count == 0)
            {
                if (DateTime.Now > until)
                {
                    Log.WriteLog(TAG, Level.INFO, "Read timeout on " + comPort);
                    return false;
                }
                Thread.Sleep(50);
            }
            object box = port.m_ComRecvBox[0];
            Type type = box.GetType();
            byte opCode = (byte)type.GetField("OPCode").GetValue(box);
            string path = (string)type.GetField("m_strPath").GetValue(box);
            byte[] content = (byte[])type.GetField("Content").GetValue(box);
            port.m_ComRecvBox.RemoveAt(0);
            USBServer.USBResponse response = new USBServer.USBResponse();
            response.OPCode = (USBServer.OPCode)opCode;
            response.Response = !string.IsNullOrEmpty(path) && File.Exists(path) ? File.ReadAllBytes(path) : content;
            lock (responses)
            {
                responses[comPort] = response;
            }
            return true;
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
    }
}
