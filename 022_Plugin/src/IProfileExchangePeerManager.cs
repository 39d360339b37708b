/*
 * Peer-manager contract for sending or deleting a profile by GUID, with events for profiles that
 * are received, sent and deleted.
 */
namespace Plugin
{
    using System;

    public interface IProfileExchangePeerManager
    {
        void DeleteProfile(string guid);

        event EventHandler ProfileDeleted;

        event EventHandler ProfileDeleteDone;

        event EventHandler ProfileReceived;

        event EventHandler ProfileSentDone;

        void SendProfile(string guid, byte[] data);
    }
}
