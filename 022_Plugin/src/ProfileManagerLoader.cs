/*
 * Loads profile-manager plug-ins from assemblies and keeps one instance per path string. A first
 * request creates the first type that implements an interface named ProfileManager, stores it in
 * both the map and the list, and returns it.
 */
namespace Plugin
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using Utilities;

    public class ProfileManagerLoader
    {
        /// <summary>
        /// Keys are compared as exact strings, so a path written with different case gets a second
        /// instance.
        /// </summary>
        private static Dictionary<string, ProfileManager> _PathToProfileManager = new Dictionary<string, ProfileManager>();
        private static ArrayList _ProfileManagers = new ArrayList();

        public static ProfileManager GetProfileManagerInstance(string file_name)
        {
            if (_PathToProfileManager.ContainsKey(file_name))
            {
                return _PathToProfileManager[file_name];
            }
            try
            {
                foreach (Type type in Assembly.LoadFile(file_name).GetTypes())
                {
                    if (type.GetInterface("ProfileManager") != null)
                    {
                        ProfileManager item = (ProfileManager) Activator.CreateInstance(type);
                        _PathToProfileManager.Add(file_name, item);
                        _ProfileManagers.Add(item);
                        return item;
                    }
                }
            }
            catch (Exception exception)
            {
                // A constructor that throws inside Activator.CreateInstance arrives wrapped, so
                // the inner message is logged when it is present.
                if (exception.InnerException != null)
                {
                    Log.WriteLog("ProfileManagerLoader", Level.Error, "file:" + file_name + ", inner exception:" + exception.InnerException.Message);
                }
                else
                {
                    Log.WriteLog("ProfileManagerLoader", Level.Error, "file:" + file_name + ", exception:" + exception.Message);
                }
            }
            // Also returned when no type matches; nothing is cached, so the next request repeats
            // the search.
            return null;
        }

        public static Array ProfileManagers
        {
            get
            {
                return _ProfileManagers.ToArray(typeof(ProfileManager));
            }
        }
    }
}
