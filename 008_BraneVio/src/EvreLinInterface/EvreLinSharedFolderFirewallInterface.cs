namespace EvreLinInterface
{
    /// <summary>
    /// What the BraneVio service does for the ActiveSync plug-in with the rights that the plug-in
    /// lacks: its SharedFolderFirewall object implements it, and EvreLinInterfaceWrapper reaches that
    /// object through remoting.
    /// </summary>
    public interface EvreLinSharedFolderFirewallInterface
    {
        /// <summary>
        /// Sets ActiveSync's registry for connections over Wi-Fi; -1 when it could not.
        /// </summary>
        int SetActiveSyncRegistry();

        void StopActiveSyncService();

        void StartActiveSyncService();
    }
}
