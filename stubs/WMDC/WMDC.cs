// Stand-in for ActiveSync / Windows Mobile Device Center (a host program), as the ActiveSync
// plug-in meets it; built as bin/WindowsMobile/wmdc.exe, so that %windir%\WindowsMobile\wmdc.exe
// is this program when windir is the bin folder.
//   wmdc.exe /install   installs it: the version values under HKLM\SOFTWARE\Microsoft\Windows CE
//                       Services that tell the plug-in that ActiveSync is there, and the
//                       connectivity service WcesComm (HKLM\SYSTEM\CurrentControlSet\Services\
//                       WcesComm, ImagePath this program), which the BraneVio service restarts.
//   mono-service wmdc.exe   runs that service: it holds the Wi-Fi link's control pipe
//                       \\.\pipe\TCP_CONN_CTRL (the Unix socket TCP_CONN_CTRL in the temporary
//                       folder, as the kernel32 stand-in opens pipes). "StartTcp <ip>" links the
//                       phone at that address, "StopTcp <ip>" drops it (each ends with a NUL and
//                       is answered "OK", or "ERROR" for anything else), and the link's state goes
//                       to %ProgramData%\Alririo\EvreLin\WiFiSync.state: the phone's address, the
//                       status (0 none, 2 connected) and the error (0), one a line. No phone's
//                       data passes: the phone is a device and is not played here.
//   wmdc.exe /show      the device center's window, which shows that state.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WMDC
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "/install")
            {
                Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows CE Services", "MajorVersion", 6);
                Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows CE Services", "MinorVersion", 1);
                Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows CE Services", "BuildNumber", 6965);
                Registry.SetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\WcesComm", "ImagePath", typeof(Program).Assembly.Location);
            }
            else if (args.Length > 0 && args[0] == "/show")
            {
                Application.Run(new DeviceCenterWindow());
            }
            else
            {
                ServiceBase.Run(new ConnectivityService());
            }
        }

        public static string StateFile
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("ProgramData");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
                return Path.Combine(folder, "Alririo", "EvreLin", "WiFiSync.state");
            }
        }
    }

    /// <summary>The connectivity service with the Wi-Fi link's control pipe.</summary>
    public class ConnectivityService : ServiceBase
    {
        private Socket _Listener;
        private string _PipePath;
        private string _LinkedIp = "0.0.0.0";

        public ConnectivityService()
        {
            ServiceName = "WcesComm";
        }

        protected override void OnStart(string[] args)
        {
            _PipePath = Path.Combine(Path.GetTempPath(), "TCP_CONN_CTRL");
            File.Delete(_PipePath);
            _Listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            _Listener.Bind(new PhoneStandIn.UnixEndPoint(_PipePath));
            _Listener.Listen(5);
            new Thread(Listen) { IsBackground = true }.Start();
        }

        protected override void OnStop()
        {
            _Listener.Close();
            File.Delete(_PipePath);
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    Socket client = _Listener.Accept();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The service stopped.
            }
        }

        /// <summary>Answers each NUL-terminated command of the client until it closes its end.</summary>
        private void Serve(Socket client)
        {
            List<byte> command = new List<byte>();
            byte[] buffer = new byte[4096];
            int read;
            using (client)
            {
                while ((read = client.Receive(buffer)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        if (buffer[i] != 0)
                        {
                            command.Add(buffer[i]);
                            continue;
                        }
                        client.Send(Encoding.ASCII.GetBytes(Run(Encoding.ASCII.GetString(command.ToArray())) + "\0"));
                        command.Clear();
                    }
                }
            }
        }

        private string Run(string command)
        {
            string[] words = command.Split(' ');
            lock (this)
            {
                if (words.Length == 2 && words[0] == "StartTcp")
                {
                    _LinkedIp = words[1];
                    WriteState(_LinkedIp, 2);
                    return "OK";
                }
                if (words.Length == 2 && words[0] == "StopTcp")
                {
                    if (words[1] == _LinkedIp)
                    {
                        _LinkedIp = "0.0.0.0";
                        WriteState(_LinkedIp, 0);
                    }
                    return "OK";
                }
            }
            return "ERROR";
        }

        private static void WriteState(string ip, int status)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Program.StateFile));
            File.WriteAllText(Program.StateFile, ip + "\n" + status + "\n0\n");
        }
    }

    /// <summary>The device center's window: the phone linked over Wi-Fi, if any.</summary>
    public class DeviceCenterWindow : Form
    {
        private readonly Label _State = new Label();
        private readonly System.Windows.Forms.Timer _Timer = new System.Windows.Forms.Timer();

        public DeviceCenterWindow()
        {
            Text = "Windows Mobile Device Center";
            ClientSize = new Size(420, 120);
            _State.Dock = DockStyle.Fill;
            _State.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(_State);
            _Timer.Interval = 1000;
            _Timer.Tick += delegate { ShowState(); };
            _Timer.Start();
            ShowState();
        }

        private void ShowState()
        {
            string[] state = File.Exists(Program.StateFile) ? File.ReadAllLines(Program.StateFile) : new string[0];
            _State.Text = state.Length > 1 && state[1] == "2" ? "Connected over Wi-Fi: " + state[0] : "Not connected";
        }
    }
}
