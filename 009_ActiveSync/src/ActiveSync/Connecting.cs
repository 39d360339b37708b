/*
 * Declares the state enums for the plug-in. The profile and its panel use ConnectionStatus, where
 * CONNECTED enables the Disconnect button and NO_CONN disables it.
 */
using System.Windows.Forms;
using Utilities;

namespace ActiveSync
{
    public enum SyncState
    {
        INIT,
        CONNECTING,
        CONNECTED,
        INIT_PIM,
        SYNC_PIM,
        INIT_BUSY,
        SYNC_BUSY,
        DONE,
        CANCELLED,
        CONNECT_FAIL,
        INIT_PIM_FAIL,
        INIT_BUSY_FAIL,
        INIT_FINISH
    }

    public enum ConnectionStatus
    {
        NO_CONN,
        CONNECTING,
        CONNECTED
    }

    public enum ConnectionError
    {
        NO_CONN_ERROR,
        CONN_TIMEOUT,
        ALREADY_CONNECTED,
        OS_ERROR
    }
}
