using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace DevicePrograms.Tests
{
    /// <summary>ZalvoVia hands the PC's Google accounts to the phone, whose AddPCAccount records them.</summary>
    public class AccountHandOverTests : IDisposable
    {
        private const string EvreLinKey = @"Software\Alririo\EvreLin";
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "evrelin-handover-" + Guid.NewGuid().ToString("N"));
        private readonly string m_pc = "pc-" + Guid.NewGuid().ToString("N");

        public AccountHandOverTests()
        {
            Directory.CreateDirectory(m_root);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(EvreLinKey + @"\PCEvreLin\" + m_pc, false);
            Directory.Delete(m_root, true);
        }

        [Fact]
        public void AddPCAccountWritesTheFilesAccountsUnderTheComputerAndDeletesTheFile()
        {
            Registry.CurrentUser.CreateSubKey(EvreLinKey).Close();
            string file = Path.Combine(m_root, "accounts.txt");
            File.WriteAllText(file, "Ann.Lee@Gmail.com\n\nbob@gmail.com\n");

            DevicePhone.Run("AddPCAccount", m_pc, file);

            using (RegistryKey pc = Registry.CurrentUser.OpenSubKey(EvreLinKey + @"\PCEvreLin\" + m_pc))
            {
                Assert.Equal(new[] { "ann.lee@gmail.com", "bob@gmail.com" }, pc.GetValueNames().OrderBy(n => n));
            }
            Assert.False(File.Exists(file));

            File.WriteAllText(file, "\n");
            DevicePhone.Run("AddPCAccount", m_pc, file);
            Assert.Null(Registry.CurrentUser.OpenSubKey(EvreLinKey + @"\PCEvreLin\" + m_pc));
        }

        [Fact]
        public void ZalvoViaWritesTheAccountFileAndStartsAddPCAccountOnThePhone()
        {
            string bin = Path.GetDirectoryName(GetType().Assembly.Location);
            string phone = Path.Combine(m_root, "phone");
            string installed = Path.Combine(phone, "Program Files", "EvreLin");
            Directory.CreateDirectory(installed);
            Directory.CreateDirectory(Path.Combine(phone, ".mono", "registry", "CurrentUser", "software", "alririo", "evrelin"));
            foreach (string part in new[] { "AddPCAccount.exe", "EvreLin.IPCUtility.dll", "TelriRen.dll", "libcoredll.so" })
            {
                File.Copy(Path.Combine(bin, part), Path.Combine(installed, part));
            }
            string pair = "pair-" + m_pc;
            using (RegistryKey evrelin = Registry.CurrentUser.CreateSubKey(EvreLinKey))
            {
                evrelin.SetValue("GoogleAccountChanged", "True");
                evrelin.SetValue("GoogleAccount", new[] { "Ann.Lee+work@Gmail.com", "bob@gmail.com" });
                evrelin.SetValue("PAIRUID", pair);
            }
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "ZalvoVia.exe") + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["RAPI_DEVICE_FOLDER"] = phone;
            start.EnvironmentVariables["HomePath"] = m_root;
            try
            {
                using (Process zalvoVia = Process.Start(start))
                {
                    Assert.True(zalvoVia.WaitForExit(60000));
                }
                Assert.Equal("annlee@gmail.com\nbob@gmail.com\n", File.ReadAllText(Path.Combine(m_root, "evrelin_google_account.txt")).Replace("\r", ""));
                string recorded = Path.Combine(phone, ".mono", "registry", "CurrentUser", "software", "alririo", "evrelin", "pcevrelin", pair, "values.xml");
                for (int i = 0; i < 100 && (Directory.GetFiles(phone, "*.txt").Length > 0 || !File.Exists(recorded) || !File.ReadAllText(recorded).Contains("bob@gmail.com")); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Empty(Directory.GetFiles(phone, "*.txt"));
                string values = File.ReadAllText(recorded);
                Assert.Contains("\"annlee@gmail.com\"", values);
                Assert.Contains("\"bob@gmail.com\"", values);
            }
            finally
            {
                using (RegistryKey evrelin = Registry.CurrentUser.OpenSubKey(EvreLinKey, true))
                {
                    foreach (string name in new[] { "GoogleAccountChanged", "GoogleAccount", "PAIRUID" })
                    {
                        evrelin.DeleteValue(name, false);
                    }
                }
            }
        }
    }
}
