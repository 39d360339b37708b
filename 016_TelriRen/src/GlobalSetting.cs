/*
 * Reads and writes one per-user integer setting, EffectiveReminder, kept as a DWORD under a fixed
 * subkey of HKEY_CURRENT_USER. Both accessors create that subkey if it is missing. The getter
 * falls back to 6 when the value is absent or a registry call throws.
 */
using System;
using Microsoft.Win32;

namespace TelriRen
{
	public class GlobalSetting
	{
        public static int EffectiveReminder
        {
            get
            {
                RegistryKey hklm = Registry.CurrentUser;
                RegistryKey key;
                // 6 is the default result, so a profile that has never stored the value reads back
                // 6.
                int ret = 6;
                try
                {
                    key = hklm.OpenSubKey("Software\\Alririo\\EvreLin", true);
                    if (key == null)
                    {
                        key = hklm.CreateSubKey("Software\\Alririo\\EvreLin");
                    }

                    if (key.GetValue("EffectiveReminder") != null)
                    {
                        // The cast expects a DWORD, which is what the setter writes; a value of
                        // another kind makes the cast throw, the catch runs, and 6 is returned.
                        ret = (int)key.GetValue("EffectiveReminder");
                    }
                    return ret;
                }
                catch (Exception ex)
                {
                    hklm.Close();
                    return ret;
                }
            }

            set
            {
                RegistryKey hklm = Registry.CurrentUser;
                try
                {
                    RegistryKey key = hklm.OpenSubKey("Software\\Alririo\\EvreLin", true);
                    if (key == null)
                    {
                        key = hklm.CreateSubKey("Software\\Alririo\\EvreLin");
                    }

                    // Writing it as a DWord keeps the getter's int cast valid.
                    key.SetValue("EffectiveReminder", value, RegistryValueKind.DWord);
                    key.Close();
                    hklm.Close();
                }
                catch (Exception ex)
                {
                    hklm.Close();
                }
            }
        }
		public GlobalSetting()
		{
		}
	}
}
