/*
 * Loads sync provider classes from assembly files by reflection and caches them, so each file name
 * is loaded only once. GetSyncProviderInstance first checks the contact and calendar caches. On a
 * miss it loads the assembly and creates an instance of the first of four known provider types it
 * finds. It records that instance by file name and by SyncProviderType. ClearAll releases every
 * registered provider and empties all three maps. The enums name sync actions, applications and
 * provider kinds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BraraRo;
using QUARARO;
using SyncEngine;

namespace RemoteSyncServer
{
    public enum ActionStatus
    {
        None,
        Init,
        ListChanges,
        GetItem,
        CreateItem,
        UpdateItem,
        DeleteItem,
        Finish,
        /// <summary>
        /// Initial has the same value as Init, so the two names compare equal.
        /// </summary>
        Initial = Init,
    }

    public enum ApplicationType
    {
        None,
        AlririoPIM,
        Outlook,
        /// <summary>
        /// NA has the same value, 0, as None.
        /// </summary>
        NA = None,
    }

    /// <summary>The level at which the server logs (cast to TelriRen.Level).</summary>
    public enum Verbose
    {
        NORMAL = 2
    }

    public enum SyncProviderType
    {
        None,
        AlririoPIMContacts,
        AlririoPIMCalendar,
        AlririoPIMTasks,
        OutlookContacts,
        OutlookCalendar,
        OutlookTasks,
        File,
    };

    public class SyncProviderLoader
    {
        /// <summary>
        /// Each value in SyncProviders is cast to SyncProvider so Release can be called on it. The
        /// two file-name caches hold the same instances, so they are cleared without being released
        /// a second time.
        /// </summary>
        public static void ClearAll()
        {
            foreach (SyncProvider sp in SyncProviders.Values)
                sp.Release();

            _ContactRecordSyncProviders.Clear();
            _CalendarRecordSyncProviders.Clear();
            SyncProviders.Clear();
        }

        /// <summary>
        /// Returns the cached provider for file_name if there is one, otherwise a newly created
        /// one. Returns null when loading fails or no known type is found. The key is the exact
        /// path string, so two spellings of one path load the assembly twice.
        /// </summary>
        public static SyncProvider GetSyncProviderInstance(string file_name)
        {
            if (_ContactRecordSyncProviders.ContainsKey(file_name))
                return _ContactRecordSyncProviders[file_name];

            if (_CalendarRecordSyncProviders.ContainsKey(file_name))
                return _CalendarRecordSyncProviders[file_name];

            try
            {
                Assembly assembly = Assembly.LoadFile(file_name);

                // Walk through each type in the assembly looking 
                // for our class
                foreach (Type type in assembly.GetTypes())
                {
                    // Type names are matched exactly, namespace included, and any type with
                    // another name is skipped.
                    if (type.FullName == "RemoteSyncServer.WindowsContactsProvider")
                    {
                        SyncProvider<BraraRo.ContactRecord> sp =
                            (SyncProvider<BraraRo.ContactRecord>)Activator.CreateInstance(type);

                        _ContactRecordSyncProviders.Add(file_name, sp);
                        // Dictionary.Add throws if this provider type was already registered from
                        // another file. The catch below then prints the message and the method
                        // returns null.
                        SyncProviders.Add(SyncProviderType.AlririoPIMContacts, sp);
                        return sp;
                    }
                    else if (type.FullName == "RemoteSyncServer.OutlookContactProvider")
                    {
                        SyncProvider<BraraRo.ContactRecord> sp =
                            (SyncProvider<BraraRo.ContactRecord>)Activator.CreateInstance(type);

                        _ContactRecordSyncProviders.Add(file_name, sp);
                        SyncProviders.Add(SyncProviderType.OutlookContacts, sp);
                        return sp;
                    }
                    if (type.FullName == "RemoteSyncServer.AlririoPIMCalendarProvider")
                    {
                        SyncProvider<SyncEngine.CalendarRecord> sp =
                            (SyncProvider<SyncEngine.CalendarRecord>)Activator.CreateInstance(type);

                        _CalendarRecordSyncProviders.Add(file_name, sp);
                        SyncProviders.Add(SyncProviderType.AlririoPIMCalendar, sp);
                        return sp;
                    }
                    else if (type.FullName == "RemoteSyncServer.OutlookCalendarProvider")
                    {
                        SyncProvider<SyncEngine.CalendarRecord> sp =
                            (SyncProvider<SyncEngine.CalendarRecord>)Activator.CreateInstance(type);

                        _CalendarRecordSyncProviders.Add(file_name, sp);
                        SyncProviders.Add(SyncProviderType.OutlookCalendar, sp);
                        return sp;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from loading, reflection or the cast are written to the console instead
                // of being thrown.
                Console.WriteLine (ex.Message);
            }

            return null;
        }

        private static Dictionary<string, SyncProvider<BraraRo.ContactRecord>> _ContactRecordSyncProviders
            = new Dictionary<string, SyncProvider<BraraRo.ContactRecord>>();

        private static Dictionary<string, SyncProvider<SyncEngine.CalendarRecord>> _CalendarRecordSyncProviders
            = new Dictionary<string, SyncProvider<SyncEngine.CalendarRecord>>();

        /// <summary>
        /// Values are typed as object because contact and calendar providers have different generic
        /// types. ClearAll casts them back to SyncProvider.
        /// </summary>
        public static Dictionary<SyncProviderType, object> SyncProviders
            = new Dictionary<SyncProviderType, object>();
    }
};
