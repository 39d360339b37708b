namespace Android
{
    /// <summary>
    /// The link a sync runs over. WiFi and USB are also the connection interface codes of the
    /// device properties (RemoteSyncCommandManager's), where ADB is written as USB.
    /// </summary>
    public enum Connection
    {
        UNDEFINED = 0,
        WiFi = 1,
        USB = 2,
        ADB = 3
    }
}
