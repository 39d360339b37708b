/*
 * Stores one string setting in the current user's registry hive. The static HardKeyGUID property
 * reads and writes a single value under a fixed per-user key. Both accessors open that key with
 * write access and create it when it is absent. Any exception during access is swallowed: the
 * getter then returns null, and the setter only closes the hive handle.
 */
using System;
using Microsoft.Win32;

namespace EvreLin
{
    class Configuration
    {
        /// <summary>
        /// Stored as a string value under HKCU\Software\Alririo\EvreLin. Both get and set create
        /// that key when it is missing.
        /// </summary>
        public static String HardKeyGUID
        {
            get
            {
                RegistryKey registry = Registry.CurrentUser;
                try
                {
                    // The key is opened writable (second argument true); a null result means it
                    // does not exist yet.
                    RegistryKey subregistry = registry.OpenSubKey(@"Software\Alririo\EvreLin", true);
                    if (subregistry == null)
                    {
                        subregistry = registry.CreateSubKey(@"Software\Alririo\EvreLin");
                    }
                    string HardKeyGUID = null;
                    // GetValue returns null for an absent value name, so a first run yields null
                    // rather than throwing.
                    if (subregistry.GetValue("HardKeyGUID") != null)
                    {
                        HardKeyGUID = (string)subregistry.GetValue("HardKeyGUID");
                    }
                    return HardKeyGUID;
                }
                catch
                {
                    // Any failure, such as denied access or a non-string value breaking the cast,
                    // is reported as null, so callers cannot tell an error from an unset value.
                    registry.Close();
                    return null;
                }
            }
            set
            {
                RegistryKey registry = Registry.CurrentUser;
                try
                {
                    RegistryKey subregistry = registry.OpenSubKey(@"Software\Alririo\EvreLin", true);
                    if (subregistry == null)
                    {
                        subregistry = registry.CreateSubKey(@"Software\Alririo\EvreLin");
                    }
                    // Assigning null removes the value; the false argument keeps DeleteValue from
                    // throwing when the value is already gone.
                    if (value == null)
                    {
                        subregistry.DeleteValue("HardKeyGUID", false);
                    }
                    else
                    {
                        // Registry value names are case-insensitive, so this writes the same value
                        // the getter reads.
                        subregistry.SetValue("hardKeyGUID", value);
                    }
                    subregistry.Close();
                    registry.Close();
                }
                catch
                {
                    registry.Close();
                }
            }
        }
    }
}
