/*
 * Peer-manager contract with a single event, ClientTriggerSync, raised by the implementer.
 */
namespace Plugin
{
    using System;

    public interface IClientTriggerSyncPeerManager
    {
        event EventHandler ClientTriggerSync;
    }
}
