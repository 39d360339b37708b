/*
 * Loads peer-manager plug-ins from assembly files and keeps one instance per path string. On the
 * first request for a path, it creates the first type that implements an interface named
 * PeerManager and caches that instance; later requests return it.
 */
namespace Plugin
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using Utilities;

    public static class PeerManagerLoader
    {
        /// <summary>
        /// Keys are compared as exact strings, so two spellings of one path produce two instances.
        /// </summary>
        private static Dictionary<string, PeerManager> _PathToPeerManager = new Dictionary<string, PeerManager>();
        private static ArrayList _PeerManagers = new ArrayList();

        public static PeerManager GetPeerManagerInstance(string file_name)
        {
            if (_PathToPeerManager.ContainsKey(file_name))
            {
                return _PathToPeerManager[file_name];
            }
            try
            {
                foreach (Type type in Assembly.LoadFile(file_name).GetTypes())
                {
                    if (type.GetInterface("PeerManager") != null)
                    {
                        PeerManager item = (PeerManager) Activator.CreateInstance(type);
                        _PathToPeerManager.Add(file_name, item);
                        _PeerManagers.Add(item);
                        return item;
                    }
                }
            }
            catch (Exception exception)
            {
                // Activator.CreateInstance wraps an exception thrown by a constructor, so the
                // inner message, when present, is the one that names the cause.
                if (exception.InnerException != null)
                {
                    Log.WriteLog("PeerManagerLoader", Level.Error, "file:" + file_name + ", inner exception:" + exception.InnerException.Message);
                }
                else
                {
                    Log.WriteLog("PeerManagerLoader", Level.Error, "file:" + file_name + ", exception:" + exception.Message);
                }
            }
            // Also reached when no type matches. Nothing is cached in that case, so the next call
            // repeats the search.
            return null;
        }

        public static Array PeerManagers
        {
            get
            {
                return _PeerManagers.ToArray(typeof(PeerManager));
            }
        }
    }
}
