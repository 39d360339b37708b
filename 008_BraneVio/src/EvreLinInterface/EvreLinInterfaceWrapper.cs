using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Utilities;

namespace EvreLinInterface
{
    /// <summary>
    /// The ActiveSync plug-in's client of the BraneVio service: each call goes to the service's
    /// SharedFolderFirewall object over the IPC channel that the service registers. A service that
    /// can't be reached is logged; SetActiveSyncRegistry then answers -1.
    /// </summary>
    public class EvreLinInterfaceWrapper
    {
        /// <summary>
        /// The IPC port and the object's URI under which the service publishes SharedFolderFirewall.
        /// </summary>
        public const string PortName = "BraneVio";
        public const string ObjectUri = "SharedFolderFirewall";

        private EvreLinSharedFolderFirewallInterface _SharedFolderFirewall;

        /// <summary>
        /// A client channel of its own name: the program may hold an IPC channel already, whose
        /// name Mono gives to every IPC channel.
        /// </summary>
        static EvreLinInterfaceWrapper()
        {
            Hashtable properties = new Hashtable();
            properties["name"] = "EvreLinInterfaceWrapper";
            ChannelServices.RegisterChannel(new IpcClientChannel(properties, null), false);
        }

        public EvreLinInterfaceWrapper()
        {
            // A proxy: nothing is sent until a method is called.
            _SharedFolderFirewall = (EvreLinSharedFolderFirewallInterface)Activator.GetObject(typeof(EvreLinSharedFolderFirewallInterface), "ipc://" + PortName + "/" + ObjectUri);
        }

        public int SetActiveSyncRegistry()
        {
            try
            {
                return _SharedFolderFirewall.SetActiveSyncRegistry();
            }
            catch (Exception e)
            {
                Log.WriteLog("ActiveSync", Level.Error, "BraneVio service, SetActiveSyncRegistry: " + e.Message);
                return -1;
            }
        }

        public void StopActiveSyncService()
        {
            try
            {
                _SharedFolderFirewall.StopActiveSyncService();
            }
            catch (Exception e)
            {
                Log.WriteLog("ActiveSync", Level.Error, "BraneVio service, StopActiveSyncService: " + e.Message);
            }
        }

        public void StartActiveSyncService()
        {
            try
            {
                _SharedFolderFirewall.StartActiveSyncService();
            }
            catch (Exception e)
            {
                Log.WriteLog("ActiveSync", Level.Error, "BraneVio service, StartActiveSyncService: " + e.Message);
            }
        }
    }
}
