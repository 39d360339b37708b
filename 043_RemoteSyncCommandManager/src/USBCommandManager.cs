using System;
using SyncEngine;

namespace RemoteSyncCommandManager
{
    /// <summary>Sends the PIM commands to a device over its USB serial link (056's USBServer).</summary>
    public class USBCommandManager : PIMCommandManager
    {
        private USBServer.USBServer _usbServer;

        /// <summary>The unique key names the device's port.</summary>
        public USBCommandManager(string strUniqueKey)
        {
            _usbServer = new USBServer.USBServer(strUniqueKey);
        }

        protected override byte[] HandleCommand(USBServer.USBServer.OPCode opCode, byte[] bytesRequest, ref RemoteDeviceError enumErrorCode)
        {
            enumErrorCode = RemoteDeviceError.ERROR_WCMM_SUCCESS;
            if (_usbServer == null || !_usbServer.SendData(opCode, bytesRequest ?? new byte[0]))
            {
                enumErrorCode = RemoteDeviceError.E_DEVICE_ERROR_DISCONNECTED;
                return null;
            }
            USBServer.USBServer.OPCode replyCode = USBServer.USBServer.OPCode.UNDEFINED;
            byte[] response = null;
            if (!_usbServer.ReceiveData(ref replyCode, ref response))
            {
                enumErrorCode = RemoteDeviceError.E_DEVICE_ERROR_DISCONNECTED;
                return null;
            }
            return response;
        }

        protected override byte[] HandleCommand(USBServer.USBServer.OPCode opCode, string strRequest, ref RemoteDeviceError enumErrorCode, ref object objData)
        {
            enumErrorCode = RemoteDeviceError.ERROR_WCMM_SUCCESS;
            return ListPayload.Reply(HandleCommand(opCode, ListPayload.Request(strRequest, objData), ref enumErrorCode), ref objData);
        }

        public override void CleanUpResources()
        {
            _usbServer = null;
            base.CleanUpResources();
        }

        public override bool IsValid()
        {
            return _usbServer != null;
        }
    }
}
