namespace EvreLin
{
    /// <summary>
    /// The kinds of data a partnership syncs, numbered as the sync programs report them over UDP
    /// (googlepimsync sends 0 and 1, PicasaSyncApp 2, YoutubeSyncApp 3).
    /// </summary>
    public enum SyncDataType
    {
        Contact = 0,
        Calendar = 1,
        Photos = 2,
        Videos = 3,
    }
}
