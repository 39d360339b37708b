/*
 * Contract for a plug-in that owns profiles. It lists and deletes them, syncs one with progress,
 * conflict and error callbacks, cancels a sync, and reports profile changes through events.
 */
namespace Plugin
{
    using System;

    public interface ProfileManager
    {
        void CancelSync(Profile profile);
        void Delete(Plugin.Profile profile);
        string[] GetConnectionInterfaces();
        Array GetProfiles();
        bool Sync(Plugin.Profile profile, ProfileOptions option, ProgressReport progress_report_func, ConflictHandle conflict_handle_func, ErrorReport error_report_func);
        bool SupportSync();

        event EventHandler NotifyProfileChanged;

        event EventHandler ProfileAdded;

        event EventHandler ProfileRemoved;
    }
}
