using System;

namespace ActiveSync
{
    /// <summary>
    /// NO_CONN is zero, so an unassigned ConnectionStatus value reads as NO_CONN.
    /// </summary>
    public enum ConnectionStatus
    {
        NO_CONN = 0,
        CONNECTING,
        CONNECTED,
    }

    public class ClientPipeHelperEventArgs: EventArgs
    {
        public ActiveSyncProfileUI ActiveSyncProfileUI;
        public ClientPipeHelperEventArgs(ActiveSyncProfileUI activeSyncProfileUI)
        {
            ActiveSyncProfileUI = activeSyncProfileUI;
        }
    }
}
