using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using EvreLin;
using Microsoft.Win32;

namespace DevicePrograms.Tests
{
    /// <summary>
    /// A phone of the device edition: a fresh Google store whose one account is the partnership's,
    /// the phone's Pocket Outlook store, the partnership in the registry, and a listener on the
    /// programs' report port that answers each report as the sync manager does ("False": go on).
    /// </summary>
    public sealed class DevicePhone : IDisposable
    {
        public const string Password = "secret";
        private const string Profiles = @"Software\Alririo\EvreLin\ServiceProfile";

        public readonly string Root = Path.Combine(Path.GetTempPath(), "evrelin-device-" + System.Guid.NewGuid().ToString("N"));
        public readonly string Account = "dev" + System.Guid.NewGuid().ToString("N").Substring(0, 12) + "@gmail.com";
        public string Guid { get; private set; }

        private readonly UdpClient m_listener = new UdpClient();
        private readonly List<string> m_reports = new List<string>();
        private readonly Thread m_thread;

        static DevicePhone()
        {
            WebRequest.RegisterPrefix("http://www.google.com", new Google.GData.Client.GoogleHostRequestCreator());
        }

        public DevicePhone()
        {
            Directory.CreateDirectory(Path.Combine(Root, "google"));
            File.WriteAllText(Path.Combine(Root, "google", "accounts.txt"), Account + " " + Password + "\n");
            Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", Path.Combine(Root, "google"));
            Environment.SetEnvironmentVariable("POCKETOUTLOOK_STORE", Path.Combine(Root, "phone"));
            m_listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Client.Bind(new IPEndPoint(IPAddress.Loopback, 5678));
            m_thread = new Thread(Listen) { IsBackground = true };
            m_thread.Start();
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    IPEndPoint sender = null;
                    byte[] report = m_listener.Receive(ref sender);
                    lock (m_reports)
                    {
                        m_reports.Add(Encoding.ASCII.GetString(report));
                    }
                    m_listener.Send(Encoding.ASCII.GetBytes("False"), 5, sender);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>The reports received so far, less the account name, and forgets them.</summary>
        public string[] TakeReports()
        {
            Thread.Sleep(300);
            lock (m_reports)
            {
                string[] reports = m_reports.Select(r => r.Substring(r.IndexOf(':') + 1)).ToArray();
                m_reports.Clear();
                return reports;
            }
        }

        /// <summary>Adds the partnership as the phone's settings do, and returns its GUID.</summary>
        public string AddPartnership(Action<CSyncPartnership> settings)
        {
            CSyncPartnership partnership = new CSyncPartnership();
            partnership.m_strAccountName = Account;
            partnership.m_strPassword = Password;
            settings(partnership);
            RegistryHandle.AddPartnership(partnership);
            using (RegistryKey profiles = Registry.CurrentUser.OpenSubKey(Profiles))
            {
                Guid = profiles.GetSubKeyNames().First(name => Account.Equals(profiles.OpenSubKey(name).GetValue("Account")));
            }
            return Guid;
        }

        public object Setting(string name)
        {
            return Registry.CurrentUser.OpenSubKey(Profiles + "\\" + Guid).GetValue(name);
        }

        /// <summary>Sets the account's password on the Google side, so that the stored one is refused.</summary>
        public void ChangeGooglePassword()
        {
            File.WriteAllText(Path.Combine(Root, "google", "accounts.txt"), Account + " changed\n");
        }

        /// <summary>Runs the program's Main in this process, its static fields new as in a new process.</summary>
        public static void Run(string program, params string[] args)
        {
            Type main = Assembly.Load(program).GetTypes().First(t => t.Name == "Program");
            foreach (FieldInfo field in main.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (field.Name == "syncPartnership" || field.Name == "youtube")
                {
                    field.SetValue(null, null);
                }
            }
            try
            {
                main.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public void Dispose()
        {
            m_listener.Close();
            m_thread.Join();
            if (Guid != null)
            {
                Registry.CurrentUser.DeleteSubKeyTree(Profiles + "\\" + Guid);
                File.Delete(Path.Combine(Path.GetDirectoryName(typeof(DevicePhone).Assembly.Location), Guid + ".sdf"));
            }
            Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", null);
            Directory.Delete(Root, true);
        }
    }
}
