using System;
using System.Globalization;
using System.Security.Principal;
using Microsoft.Win32;

namespace Utilities
{
    /// <summary>
    /// What the program needs to know about the user and the applications on this computer.
    /// </summary>
    public class ApplicationChecker
    {
        public enum RUNNER_ROLE
        {
            GUEST,
            USER,
            ADMIN,
        }

        public static RUNNER_ROLE GetRunnerRole()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return RUNNER_ROLE.ADMIN;
            }
            if (principal.IsInRole(WindowsBuiltInRole.Guest))
            {
                return RUNNER_ROLE.GUEST;
            }
            return RUNNER_ROLE.USER;
        }

        /// <summary>
        /// The Office version whose Outlook InstallRoot has a path, or null: "11.0" or "12.0", the
        /// Outlook versions that the converters and the sync server's check (SyncServer.IsOutlookInstalled) know.
        /// </summary>
        private static string GetOutlookVersion()
        {
            string baseKey = (IntPtr.Size == 8) ? @"SOFTWARE\Wow6432Node\Microsoft\Office" : @"SOFTWARE\Microsoft\Office";
            using (RegistryKey officeKey = Registry.LocalMachine.OpenSubKey(baseKey, false))
            {
                if (officeKey == null)
                {
                    return null;
                }
                foreach (string name in officeKey.GetSubKeyNames())
                {
                    double version;
                    if (!double.TryParse(name, NumberStyles.Float, CultureInfo.InvariantCulture, out version) || (version != 11.0 && version != 12.0))
                    {
                        continue;
                    }
                    using (RegistryKey installRoot = officeKey.OpenSubKey(name + @"\Outlook\InstallRoot", false))
                    {
                        if (installRoot != null && !string.IsNullOrEmpty(installRoot.GetValue("Path") as string))
                        {
                            return name;
                        }
                    }
                }
            }
            return null;
        }

        public static bool IsOutlookInstalled()
        {
            return GetOutlookVersion() != null;
        }

        /// <summary>
        /// Outlook writes "First-Run" under its Setup key once its first-run wizard is done.
        /// </summary>
        public static bool IsOutlookFirstRunDone()
        {
            string version = GetOutlookVersion();
            if (version == null)
            {
                return false;
            }
            using (RegistryKey setup = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + version + @"\Outlook\Setup", false))
            {
                return setup != null && setup.GetValue("First-Run") != null;
            }
        }

        public static bool IsPIMInstalled()
        {
            using (RegistryKey pim = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Alririo\AlririoPIM", false))
            {
                return pim != null;
            }
        }
    }
}
