// The "android" command of the phone stand-in: an Android phone with the EvreLin app (a device),
// reached as the PC reaches one, on this machine only.
//   android <name> [wifi] [usb[:COMn]] [adb]   (all three links when none is named)
// wifi: the phone announces itself to the PC's ADDP server (UDP to 127.0.0.1:$ADDP_PORT, default
//   20091, once a second) and answers its requests on a TCP port of its own (ADDPSrv.cs in
//   stubs/ADDPSrv tells the lines): pairing, the sync session's CONNECT and INITSYNC steps, the
//   PC's profile deletion. Its PIM data are served on $QUARARO_PHONE_PORT (the serve command).
// usb: the phone's USB serial port is the Unix socket $EVRELIN_USB/COMn (default /tmp/EvreLinUSB,
//   COM7), which the serial stand-in (stubs/native/USBSerial.c) connects to: frames of a mark,
//   an opcode, a big-endian size and a payload (056's USBServer), for the pairing, the session,
//   the profile, the phone's storage, the firmware (FOTA) and the PIM commands. The phone is a USB
//   device there: COMn.usb beside the port holds its instance id and, while it shares its storage
//   with the PC (from SendInit or MountSD to UsbFileFinish or UnmountSD), the storage's folder,
//   which the PC sees as a removable drive of that device (stubs/WMI).
// adb: the phone is a device of the adb server (Debian's adb): its adb daemon listens on
//   127.0.0.1:$PHONE_ADB_PORT (default 5600) and asks the adb server to connect to it; the same
//   frames come through adb's forward to its sync service, port 20093.
// With wifi or adb the phone's FTP server (Ftp.cs) serves its storage, $PHONE_STORE/sdcard, on
// 127.0.0.1:2121 (user and password "evrelin"); its camera files are sdcard/DCIM/Camera.
// The phone's user types on its console: "pin <passkey>" (the passkey that the PC shows while it
// pairs over WiFi), "sync" (the phone asks the PC for a sync), "delete" (the phone deletes the
// PC's profile), "busy" (the phone turns busy or free) and "quit". The phone's id and the PCs it
// is paired with are kept in $PHONE_STORE/android.txt.
//   windowsmobile <name>   plays a Windows Mobile phone over WiFi instead: the same ADDP side (its
//   announcements give that OS), with no EvreLin app's services and no other link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PhoneStandIn
{
    public static class AndroidPhone
    {
        public const string Model = "EvreLinPhone";
        public const int SyncServicePort = 20093;
        private static readonly byte[] FromPC = { 0x2B, 0x24, 0x29, 0x2A, 0x3C };
        private static readonly byte[] ToPC = { 0x2B, 0x24, 0x29, 0x2A, 0x3E };
        private static readonly object Lock = new object();
        private static string name;
        private static string guid;
        /// <summary>The PCs paired with the phone (id, name) and those that have its profile.</summary>
        private static readonly Dictionary<string, string> Paired = new Dictionary<string, string>();
        private static readonly HashSet<string> Profiles = new HashSet<string>();
        private static readonly List<Stream> Links = new List<Stream>();
        private static string pairingPC;
        private static bool busy;
        private static string socketPath;
        private static bool windowsMobile;

        private static string StateFile
        {
            get { return Path.Combine(Store.Root, "android.txt"); }
        }

        public static void Run(string[] args)
        {
            name = args.Length > 1 ? args[1] : "Phone";
            windowsMobile = args[0] == "windowsmobile";
            string[] links = windowsMobile ? new[] { "wifi" } : args.Skip(2).ToArray();
            bool all = links.Length == 0;
            Load();
            Directory.CreateDirectory(Path.Combine(Store.Root, "sdcard", "DCIM", "Camera"));
            if (!windowsMobile && (all || links.Contains("wifi") || links.Contains("adb")))
            {
                new Ftp(Path.Combine(Store.Root, "sdcard")).Start();
                new Thread(Program.Serve) { IsBackground = true }.Start();
            }
            if (all || links.Contains("wifi"))
            {
                StartWiFi();
            }
            string usb = links.FirstOrDefault(l => l.StartsWith("usb"));
            if (all || usb != null)
            {
                StartUsb(usb != null && usb.Contains(":") ? usb.Substring(4) : "COM7");
            }
            if (all || links.Contains("adb"))
            {
                TcpListener service = new TcpListener(IPAddress.Loopback, SyncServicePort);
                service.Start();
                Background(() => { while (true) { TcpClient pc = service.AcceptTcpClient(); Background(() => Frames(pc.GetStream())); } });
                new Adbd().Start();
            }
            Console.WriteLine("Ready: " + name + " " + guid);
            try
            {
                for (string line = Console.ReadLine(); line != null && line != "quit"; line = Console.ReadLine())
                {
                    User(line.Split(' '));
                }
            }
            finally
            {
                if (socketPath != null)
                {
                    File.Delete(socketPath);
                    File.Delete(socketPath + ".usb");
                }
            }
        }

        public static void Background(ThreadStart work)
        {
            new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    Console.WriteLine("Link ended: " + ex.Message);
                }
            }) { IsBackground = true }.Start();
        }

        #region the phone's record

        private static void Load()
        {
            lock (Lock)
            {
                string[] lines = File.Exists(StateFile) ? File.ReadAllLines(StateFile) : new string[0];
                guid = lines.Length > 0 ? lines[0] : Guid.NewGuid().ToString();
                foreach (string[] f in lines.Skip(1).Select(l => l.Split('\t')))
                {
                    Paired[f[0]] = f[1];
                    if (f[2] == "1")
                    {
                        Profiles.Add(f[0]);
                    }
                }
                Save();
            }
        }

        private static void Save()
        {
            Directory.CreateDirectory(Store.Root);
            File.WriteAllLines(StateFile, new[] { guid }.Concat(Paired.Select(p => p.Key + "\t" + p.Value + "\t" + (Profiles.Contains(p.Key) ? "1" : "0"))));
        }

        private static void Pair(string pc, string pcName)
        {
            lock (Lock)
            {
                Paired[pc] = pcName;
                Save();
            }
            Console.WriteLine("Paired with " + pcName);
        }

        /// <summary>The PC's profile is kept, or gone (over WiFi the pairing is the profile's record).</summary>
        private static bool Profile(string pc, bool keep, bool wifi)
        {
            lock (Lock)
            {
                bool known = Paired.ContainsKey(pc);
                if (keep)
                {
                    Profiles.Add(pc);
                }
                else
                {
                    Profiles.Remove(pc);
                    if (wifi)
                    {
                        Paired.Remove(pc);
                    }
                }
                Save();
                Console.WriteLine("Profile of " + pc + (keep ? " kept" : " deleted"));
                return known;
            }
        }

        private static bool IsPaired(string pc)
        {
            lock (Lock)
            {
                return Paired.ContainsKey(pc);
            }
        }

        #endregion

        #region what the phone's user does

        private static void User(string[] words)
        {
            switch (words[0])
            {
                case "pin":
                    string[] answer = (AskPC("PIN " + guid + " " + (words.Length > 1 ? words[1] : "")) ?? "").Split(' ');
                    if (answer[0] == "OK" && answer.Length > 2)
                    {
                        Pair(answer[1], string.Join(" ", answer.Skip(2)));
                    }
                    else
                    {
                        Console.WriteLine("Pairing refused: " + string.Join(" ", answer));
                    }
                    break;
                case "sync":
                    Console.WriteLine("Sync asked: " + (AskPC("SYNC " + guid) ?? "no PC on WiFi"));
                    Send(21, guid);
                    break;
                case "delete":
                    Console.WriteLine("Profile deletion told: " + (AskPC("PROFDEL " + guid) ?? "no PC on WiFi"));
                    Send(34, guid);
                    lock (Lock)
                    {
                        Profiles.Clear();
                        Save();
                    }
                    break;
                case "busy":
                    busy = !busy;
                    Console.WriteLine(busy ? "Busy" : "Free");
                    break;
            }
        }

        /// <summary>A request to the PC's ADDP server, and its answer (null without one).</summary>
        private static string AskPC(string line)
        {
            try
            {
                using (TcpClient pc = new TcpClient("127.0.0.1", AddpPort))
                {
                    Write(pc.GetStream(), line);
                    return ReadLine(pc.GetStream());
                }
            }
            catch (SocketException)
            {
                return null;
            }
        }

        #endregion

        #region WiFi: the ADDP announcements and requests

        private static int AddpPort
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("ADDP_PORT"), out port) ? port : 20091;
            }
        }

        private static void StartWiFi()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Background(() =>
            {
                using (UdpClient udp = new UdpClient())
                {
                    // ADDP, the phone's id and port, OS type (Windows Mobile 2, Android 3), device type (phone 1), OS version, model, name
                    byte[] beacon = Encoding.UTF8.GetBytes(string.Join("\t", "ADDP", guid, port, windowsMobile ? 2 : 3, 1, windowsMobile ? "6.5" : "4.4", Model, name));
                    while (true)
                    {
                        udp.Send(beacon, beacon.Length, "127.0.0.1", AddpPort);
                        Thread.Sleep(1000);
                    }
                }
            });
            Background(() =>
            {
                while (true)
                {
                    TcpClient pc = listener.AcceptTcpClient();
                    Background(() => { using (pc) Addp(pc.GetStream()); });
                }
            });
        }

        /// <summary>The PC's requests on one connection: a CONNECT opens a session of INITSYNC steps.</summary>
        private static void Addp(Stream pc)
        {
            string session = null;
            for (string line = ReadLine(pc); line != null; line = ReadLine(pc))
            {
                string[] w = line.Split(' ');
                string from = w.Length > 1 ? w[1] : session;
                Console.WriteLine("WiFi: " + line);
                switch (w[0])
                {
                    case "PAIR":
                        pairingPC = from;
                        Console.WriteLine(string.Join(" ", w.Skip(2)) + " pairs: type the passkey that it shows (pin <passkey>)");
                        Write(pc, "OK");
                        break;
                    case "CANCELPAIR":
                        pairingPC = null;
                        Write(pc, "OK");
                        break;
                    case "CONNECT":
                        session = IsPaired(from) ? (busy ? null : from) : null;
                        Write(pc, !IsPaired(from) ? "UNPAIRED" : busy ? "BUSY" : "OK");
                        break;
                    case "INITSYNC":
                        Write(pc, session == null ? "ERR 1" : "OK");
                        if (w[1] == "255" || w[1] == "252")
                        {
                            return;
                        }
                        break;
                    case "INTERRUPT":
                        return;
                    case "PROFDEL":
                        Write(pc, Profile(from, false, true) ? "OK" : "NOTFOUND");
                        break;
                    case "UNPAIRED":
                        Console.WriteLine("The PC has no profile of the phone");
                        Write(pc, "OK");
                        break;
                    default:
                        Write(pc, "ERR 2");
                        break;
                }
            }
        }

        private static void Write(Stream stream, string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string ReadLine(Stream stream)
        {
            return QUARARO.TcpServer.ReadLine(stream);
        }

        #endregion

        #region USB: the serial port's socket

        private static void StartUsb(string port)
        {
            string folder = Environment.GetEnvironmentVariable("EVRELIN_USB");
            folder = string.IsNullOrEmpty(folder) ? "/tmp/EvreLinUSB" : folder;
            Directory.CreateDirectory(folder);
            socketPath = Path.Combine(folder, port);
            File.Delete(socketPath);
            ShareStorage(false);
            Socket listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            listener.Bind(new UnixEndPoint(socketPath));
            listener.Listen(1);
            Background(() =>
            {
                while (true)
                {
                    Socket pc = listener.Accept();
                    Background(() => Frames(new NetworkStream(pc, true)));
                }
            });
        }

        /// <summary>The phone's USB device, its storage shared with the PC or not.</summary>
        private static void ShareStorage(bool shared)
        {
            if (socketPath != null)
            {
                string device = @"USB\VID_1D6B&PID_0104\" + guid.Replace("-", "").Substring(0, 16).ToUpperInvariant();
                string storage = Path.GetFullPath(Path.Combine(Store.Root, "sdcard"));
                // Shared over USB the storage is a FAT volume, whose file times carry no fractions of a second.
                foreach (string file in shared && Directory.Exists(storage) ? Directory.GetFiles(storage, "*", SearchOption.AllDirectories) : new string[0])
                {
                    DateTime time = File.GetLastWriteTimeUtc(file);
                    File.SetLastWriteTimeUtc(file, time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond)));
                }
                File.WriteAllLines(socketPath + ".usb", new[] { device, storage }.Take(shared ? 2 : 1));
            }
        }

        #endregion

        #region the frames of the USB serial port and of the sync service through adb

        /// <summary>Answers the PC's frames on one link until it ends.</summary>
        private static void Frames(Stream pc)
        {
            lock (Links)
            {
                Links.Add(pc);
            }
            HashSet<QUARARO.SyncType> touched = new HashSet<QUARARO.SyncType>();
            try
            {
                for (byte[] head = Frame(pc); head != null; head = Frame(pc))
                {
                    int op = head[0];
                    byte[] payload = Exactly(pc, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(head, 1)));
                    string request = Encoding.UTF8.GetString(payload ?? new byte[0]);
                    int replyOp = op;
                    string reply = Answer(op, request, touched, ref replyOp);
                    if (reply != null)
                    {
                        Send(pc, replyOp, reply);
                    }
                }
            }
            finally
            {
                lock (Links)
                {
                    Links.Remove(pc);
                }
            }
        }

        /// <summary>The opcode and size that follow the next mark, or null when the link ended.</summary>
        private static byte[] Frame(Stream pc)
        {
            int matched = 0;
            while (matched < FromPC.Length)
            {
                int b = pc.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                matched = b == FromPC[matched] ? matched + 1 : b == FromPC[0] ? 1 : 0;
            }
            return Exactly(pc, 5);
        }

        private static byte[] Exactly(Stream pc, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = pc.Read(bytes, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return bytes;
        }

        private static void Send(Stream pc, int op, string payload)
        {
            byte[] data = Encoding.UTF8.GetBytes(payload);
            byte[] frame = new byte[ToPC.Length + 5 + data.Length];
            ToPC.CopyTo(frame, 0);
            frame[ToPC.Length] = (byte)op;
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.Length)).CopyTo(frame, ToPC.Length + 1);
            data.CopyTo(frame, ToPC.Length + 5);
            lock (pc)
            {
                pc.Write(frame, 0, frame.Length);
            }
        }

        /// <summary>A request of the phone's own on every USB and adb link.</summary>
        private static void Send(int op, string payload)
        {
            lock (Links)
            {
                foreach (Stream pc in Links)
                {
                    Send(pc, op, payload);
                }
            }
        }

        /// <summary>The answer to one frame (null for none), by USBServer.OPCode's numbers.</summary>
        private static string Answer(int op, string request, HashSet<QUARARO.SyncType> touched, ref int replyOp)
        {
            string[] w = request.Split('\r', '\n')[0].Split(' ');
            Console.WriteLine("USB: " + op + " " + string.Join(" ", w));
            switch (op)
            {
                case 1: // PairReq: the cable is the user's consent
                    Pair(w[0], string.Join(" ", w.Skip(1)).Trim('"'));
                    replyOp = 3;
                    string device = Model + "/" + name;
                    return guid + " " + (device.Contains(" ") ? "\"" + device + "\"" : device) + " 51";
                case 4: // SyncCnctReq
                    replyOp = IsPaired(w[0]) && !busy ? 5 : 8;
                    return !IsPaired(w[0]) ? "ERR_UNPAIRED" : busy ? "ERR_BUSY" : Model + " 51";
                case 6: // SyncInitReq
                    replyOp = 7;
                    return "OK";
                case 32: // ProfCnctReq
                    Profile(w[0], true, false);
                    replyOp = 33;
                    return "OK";
                case 34: // ProfDel
                    Profile(w[0], false, false);
                    replyOp = 35;
                    return "OK";
                case 65: // GetFirmwareVersion: model, IMEI, version, the firmware server
                    return Model + " " + Imei + " " + Setting("PHONE_FIRMWARE", "1.0") + " " + Setting("PHONE_FOTA_URI", "");
                case 47: // SendInit: the storage is open to the PC
                case 70: // MountSD
                    ShareStorage(true);
                    return "OK";
                case 48: // UsbFileFinish: and released
                case 71: // UnmountSD
                    ShareStorage(false);
                    return "OK";
                case 64: // SupportFOTA
                case 66: // UploadFirmwareReq
                case 67: // UpgradeFirmwareReq
                case 68: // LockSyncForFOTA
                case 69: // UnlockSyncForFOTA
                case 72: // UploadFirmwareFail
                    return "OK";
                case 2: // PairSucc
                case 8: // OPFailed: the PC's answer to the phone's own request
                case 35: // ProfDelFinish
                    Console.WriteLine("The PC answers: " + request);
                    return null;
                default: // the PIM commands
                    return Program.Answer(op, request, touched);
            }
        }

        private static string Imei
        {
            get { return "35" + string.Concat(guid.Where(char.IsDigit)).PadRight(13, '0').Substring(0, 13); }
        }

        private static string Setting(string variable, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        #endregion
    }
}
