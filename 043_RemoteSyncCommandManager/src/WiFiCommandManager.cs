using System;
using System.IO;
using System.Net.Sockets;
using SyncEngine;

namespace RemoteSyncCommandManager
{
    /// <summary>
    /// Sends the PIM commands to a device over TCP. A frame is the opcode and the payload length
    /// (two 32-bit big-endian numbers) followed by the payload; the device answers with a frame
    /// of the same form. With no port given, the device listens on QUARARO_PHONE_PORT (30147).
    /// </summary>
    public class WiFiCommandManager : PIMCommandManager
    {
        private const int TimeoutMs = 60000;
        private readonly string _strIP;
        private readonly int _nPort;
        private TcpClient _client;

        public WiFiCommandManager(string strIP, int nPort)
        {
            _strIP = strIP;
            _nPort = nPort > 0 ? nPort : QUARARO.TcpServer.PortSetting("QUARARO_PHONE_PORT");
        }

        private NetworkStream Stream
        {
            get
            {
                if (_client == null || !_client.Connected)
                {
                    _client = new TcpClient();
                    _client.ReceiveTimeout = TimeoutMs;
                    _client.SendTimeout = TimeoutMs;
                    _client.Connect(_strIP, _nPort);
                }
                return _client.GetStream();
            }
        }

        protected override byte[] HandleCommand(USBServer.USBServer.OPCode opCode, byte[] bytesRequest, ref RemoteDeviceError enumErrorCode)
        {
            enumErrorCode = RemoteDeviceError.ERROR_WCMM_SUCCESS;
            try
            {
                NetworkStream stream = Stream;
                byte[] request = bytesRequest ?? new byte[0];
                WriteInt(stream, (int)opCode);
                WriteInt(stream, request.Length);
                stream.Write(request, 0, request.Length);
                ReadInt(stream);
                return QUARARO.TcpServer.ReadExactly(stream, ReadInt(stream));
            }
            catch (Exception ex)
            {
                TelriRen.Log.WriteLog("WiFiCommandManager", TelriRen.Level.INFO, "HandleCommand " + opCode + ", Exception: " + ex.Message);
                CloseClient();
                enumErrorCode = RemoteDeviceError.E_DEVICE_ERROR_DISCONNECTED;
                return null;
            }
        }

        protected override byte[] HandleCommand(USBServer.USBServer.OPCode opCode, string strRequest, ref RemoteDeviceError enumErrorCode, ref object objData)
        {
            enumErrorCode = RemoteDeviceError.ERROR_WCMM_SUCCESS;
            return ListPayload.Reply(HandleCommand(opCode, ListPayload.Request(strRequest, objData), ref enumErrorCode), ref objData);
        }

        private static void WriteInt(Stream stream, int value)
        {
            byte[] bytes = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(value));
            stream.Write(bytes, 0, 4);
        }

        private static int ReadInt(Stream stream)
        {
            byte[] bytes = QUARARO.TcpServer.ReadExactly(stream, 4);
            return System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(bytes, 0));
        }

        private void CloseClient()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        public override void CleanUpResources()
        {
            CloseClient();
            base.CleanUpResources();
        }

        public override bool IsValid()
        {
            return _client != null && _client.Connected;
        }
    }
}
