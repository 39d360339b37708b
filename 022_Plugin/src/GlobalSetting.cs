/*
 * Reads and writes two flags and a PIM application name as registry values, keeping no copy in
 * memory. Every accessor catches all exceptions: getters then return their default (false or
 * "None"), and setters return without rethrowing. The AutoStartup setter also keeps a matching
 * entry under the current user's Run key, so the stored flag and the launch at logon change
 * together.
 */
namespace Plugin
{
    using Microsoft.Win32;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// User settings stored as values under the current user's EvreLin registry key. Each
    /// accessor creates that key on demand.
    /// </summary>
    public class GlobalSetting
    {
        /// <summary>
        /// The flag is kept as text. SetValue on a bool writes its string form, such as "True", and
        /// the getter turns it back into a bool with bool.Parse.
        /// </summary>
        public static bool AutoStartup
        {
            get
            {
                RegistryKey key = Registry.CurrentUser;
                try
                {
                    RegistryKey key2 = key.OpenSubKey(@"Software\Alririo\EvreLin", true);
                    if (key2 == null)
                    {
                        key2 = key.CreateSubKey(@"Software\Alririo\EvreLin");
                    }
                    bool flag = false;
                    // An absent value keeps the default false. A value that bool.Parse rejects,
                    // such as "1" written by other means, throws FormatException, and the catch
                    // also returns false.
                    if (key2.GetValue("AutoStartup") != null)
                    {
                        flag = bool.Parse(key2.GetValue("AutoStartup").ToString());
                    }
                    return flag;
                }
                catch (Exception)
                {
                    key.Close();
                    return false;
                }
            }
            // Writes the flag first, then adds or removes the Run entry to match it; a true value
            // makes the program start at the user's logon.
            set
            {
                RegistryKey key = Registry.CurrentUser;
                try
                {
                    RegistryKey key2 = key.OpenSubKey(@"Software\Alririo\EvreLin", true);
                    if (key2 == null)
                    {
                        key2 = key.CreateSubKey(@"Software\Alririo\EvreLin");
                    }
                    key2.SetValue("AutoStartup", value);
                    // Commands stored under the current user's Run key are launched when that user
                    // logs on; the key is created if it is missing.
                    RegistryKey key3 = key.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                    if (key3 == null)
                    {
                        key3 = key.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
                    }
                    if (value)
                    {
                        // The path is quoted so that a path containing spaces stays a single
                        // token, and the /autostartup switch is passed on each logon launch.
                        key3.SetValue("Alririo AnySync", "\"" + Application.ExecutablePath + "\" /autostartup");
                    }
                    else
                    {
                        // DeleteValue called with only a name throws when the value is absent, so
                        // the value names are scanned first and the delete runs only on a match.
                        bool flag = false;
                        foreach (string str in key3.GetValueNames())
                        {
                            if (str == "Alririo AnySync")
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (flag)
                        {
                            key3.DeleteValue("Alririo AnySync");
                        }
                    }
                    key2.Close();
                    key.Close();
                }
                catch (Exception)
                {
                    key.Close();
                }
            }
        }

        public static string PIMApplication
        {
            get
            {
                RegistryKey key = Registry.CurrentUser;
                try
                {
                    RegistryKey key2 = key.OpenSubKey(@"Software\Alririo\EvreLin", true);
                    if (key2 == null)
                    {
                        key2 = key.CreateSubKey(@"Software\Alririo\EvreLin");
                    }
                    // The default equals _NoApplication, so an unset value reads as no
                    // application.
                    string str = "None";
                    if (key2.GetValue("PIMApplication") != null)
                    {
                        str = key2.GetValue("PIMApplication").ToString();
                    }
                    return str;
                }
                catch (Exception)
                {
                    key.Close();
                    return "None";
                }
            }
            set
            {
                RegistryKey key = Registry.CurrentUser;
                try
                {
                    RegistryKey key2 = key.OpenSubKey(@"Software\Alririo\EvreLin", true);
                    if (key2 == null)
                    {
                        key2 = key.CreateSubKey(@"Software\Alririo\EvreLin");
                    }
                    // Null clears the choice. The false argument keeps DeleteValue from throwing
                    // when nothing is stored, and later reads return "None".
                    if (value == null)
                    {
                        key2.DeleteValue("PIMApplication", false);
                    }
                    else
                    {
                        key2.SetValue("PIMApplication", value);
                    }
                    key2.Close();
                    key.Close();
                }
                catch
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Follows the same stored-text bool pattern as AutoStartup: an absent or unparsable value
        /// reads as false, and setting it touches no other key.
        /// </summary>
        public static bool ShowPreview
        {
            get
            {
                RegistryKey key = Registry.CurrentUser;
                try
                {
                    RegistryKey key2 = key.OpenSubKey(@"Software\Alririo\EvreLin", true);
                    if (key2 == null)
                    {
                        key2 = key.CreateSubKey(@"Software\Alririo\EvreLin");
                    }
                    bool flag = false;
                    if (key2.GetValue("ShowPreview") != null)
                    {
                        flag = bool.Parse(key2.GetValue("ShowPreview").ToString());
                    }
                    return flag;
                }
                catch (Exception)
                {
                    key.Close();
                    return false;
                }
            }
            set
            {
                RegistryKey key = Registry.CurrentUser;
                try
                {
                    RegistryKey key2 = key.OpenSubKey(@"Software\Alririo\EvreLin", true);
                    if (key2 == null)
                    {
                        key2 = key.CreateSubKey(@"Software\Alririo\EvreLin");
                    }
                    key2.SetValue("ShowPreview", value);
                    key2.Close();
                    key.Close();
                }
                catch
                {
                    key.Close();
                }
            }
        }

        /// <summary>The PIMApplication values of no application and of Outlook.</summary>
        public const string _NoApplication = "None";
        public const string _Outlook = "Outlook";
    }
}
