/*
 * Peer-manager contract for asking a peer to start an initial sync, with events for the start,
 * busy and timeout outcomes.
 */
namespace Plugin
{
    using System;

    public interface IClientPeerManager
    {
        event EventHandler InitSync;

        event EventHandler TriggerInitSyncBusy;

        event EventHandler TriggerInitSyncTimeout;

        bool TriggerInitSync(Plugin.Peer peer);
    }
}
