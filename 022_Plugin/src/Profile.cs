/*
 * A sync profile as plug-ins expose it: its GUID and name, owning manager, connection and type,
 * content descriptions, last sync time, connected and syncing state, and settings panel.
 */
namespace Plugin
{
    using System;

    public interface Profile
    {
        ConnectionInterface GetConnectionInterface();
        ProfileConfigurationPanel GetConfigurationUI();
        string GetGUID();
        DateTime GetLastSyncTime();
        string GetLongContentDescription();
        string GetName();
        ProfileManager GetProfileManager();
        string GetShortContentDescription();
        ProfileType GetProfileType();
        bool IsConnected();
        bool GetSyncing();
        void SetLastSyncTimeByCancel(DateTime dateTime);
        void SetName(string name);
    }
}
