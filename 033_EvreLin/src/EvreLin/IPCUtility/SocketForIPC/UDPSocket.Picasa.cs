namespace EvreLin.IPCUtility.SocketForIPC
{
    /// <summary>
    /// The sync type that PicasaSyncApp reports under (photos, 2).
    /// </summary>
    public enum ENUM_SOCKET_MODULE
    {
        PICASA_MODULE = 2,
    }

    /// <summary>
    /// The report statuses of a photo sync: its start, the photos uploaded so far, its end.
    /// </summary>
    public enum ENUM_PARTNERSHIP_ITEMS_FOR_PICASA
    {
        START = 0,
        UPLOAD_FILE_PICS = 1,
        END = 2,
    }

    public partial class UDPSocket
    {
        public void Send(string strAccount, ENUM_SOCKET_MODULE module, ENUM_PARTNERSHIP_ITEMS_FOR_PICASA status)
        {
            Send(strAccount, (int)module, (int)status, 0);
        }

        public void Send(string strAccount, ENUM_SOCKET_MODULE module, ENUM_PARTNERSHIP_ITEMS_FOR_PICASA status, int nNum)
        {
            Send(strAccount, (int)module, (int)status, nNum);
        }

        public void Send(string strAccount, ENUM_SOCKET_MODULE module, ENUM_PARTNERSHIP_ITEMS_FOR_PICASA status, int nNum, ref bool bSuspend)
        {
            Send(strAccount, (int)module, (int)status, nNum, ref bSuspend);
        }
    }
}
