/*
 * Carries the ActiveSyncProfileUI whose Disconnect button was clicked to ClientPipeHelper event
 * handlers.
 */
using System;

namespace ActiveSync
{
    public class ClientPipeHelperEventArgs: EventArgs
    {
        public ActiveSyncProfileUI ActiveSyncProfileUI;
        public ClientPipeHelperEventArgs(ActiveSyncProfileUI activeSyncProfileUI)
        {
            ActiveSyncProfileUI = activeSyncProfileUI;
        }
    }
}
