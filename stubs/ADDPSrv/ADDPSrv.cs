// Stand-in for the native ADDP server (ADDPSrv, the Windows DLL that ADDPSrvWrapper reaches through
// UnsafeNativeMethods), built into ADDP.dll. It finds the devices of this machine only: a device
// announces itself by a UDP datagram to 127.0.0.1:$ADDP_PORT (default 20091) once a second,
//   ADDP <tab> guid <tab> port <tab> OS type <tab> device type <tab> OS version <tab> device name <tab> user name
// and the server reaches it on 127.0.0.1:<port> with text lines (CONNECT pc-guid pc-name, INITSYNC n,
// INTERRUPT, PROFDEL pc-guid, PAIR pc-guid pc-name, CANCELPAIR pc-guid, UNPAIRED pc-guid), each
// answered by OK, BUSY, UNPAIRED, NOTFOUND or ERR code. A device sends its own requests to the TCP
// port of the same number: PIN guid passkey (the passkey its user typed while the PC pairs),
// SYNC guid (its user starts a sync), PROFDEL guid (it deleted the PC's profile), CANCELPAIR guid.
// What the server finds it posts, as the native server does, as window messages (ADDPServerDef's
// EV_* numbers) to the window given to Init, with an RDInfo in unmanaged memory as lParam. The PC's
// GUID and the paired devices are kept under HKCU\Software\Alririo\EvreLin\ADDP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ADDP;
using Microsoft.Win32;

namespace ADDPServerWrapperNS
{
    /// <summary>The native server object: only its address is used.</summary>
    public struct ADDPServer
    {
        private int _Unused;
    }

    /// <summary>A native window handle.</summary>
    public struct HWND__
    {
        private int _Unused;
    }

    /// <summary>A remote device as the native server reports it.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct RDInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string PCName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string UserName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string IPAddr;
        public Guid DeviceGuid;
        public uint DevType;
        public byte DevInfo;
        public double OSVer;
        public int State;
        [MarshalAs(UnmanagedType.Bool)] public bool bKeepAlive;
    }

    internal static unsafe class UnsafeNativeMethods
    {
        private static readonly Dictionary<IntPtr, Server> _Servers = new Dictionary<IntPtr, Server>();

        private static Server Of(ADDPServer* p)
        {
            lock (_Servers)
            {
                Server server;
                return p != null && _Servers.TryGetValue((IntPtr)p, out server) ? server : null;
            }
        }

        private static string Text(char* s)
        {
            return s == null ? null : new string(s);
        }

        public static ADDPServer* NewADDPServer()
        {
            IntPtr p = Marshal.AllocHGlobal(sizeof(ADDPServer));
            lock (_Servers)
            {
                _Servers.Add(p, new Server());
            }
            return (ADDPServer*)p;
        }

        public static void DeleteADDPServer(ADDPServer* p, uint flags)
        {
            Server server = Of(p);
            if (server != null)
            {
                server.Stop();
                lock (_Servers)
                {
                    _Servers.Remove((IntPtr)p);
                }
                Marshal.FreeHGlobal((IntPtr)p);
            }
        }

        public static int Init(ADDPServer* p, HWND__* hwnd) { Of(p).Window = (IntPtr)hwnd; return 0; }
        public static char* GetSelfGUID(ADDPServer* p) { return (char*)Of(p).SelfGuid; }
        public static char* GetGUIDProfileSendFrom(ADDPServer* p) { return (char*)Of(p).ProfileSendFrom; }
        public static bool Server_start(ADDPServer* p) { return Of(p).Start(); }
        public static bool Server_stop(ADDPServer* p) { Of(p).Stop(); return true; }
        public static int Start_Pairing(ADDPServer* p, char* guid, char* pin, uint timeout) { return Of(p).StartPairing(Text(guid), Text(pin), timeout); }
        public static int Cancel_Pairing(ADDPServer* p) { return Of(p).CancelPairing(); }
        public static void UnknownClientTriggerSync(ADDPServer* p) { Of(p).UnknownClientTriggerSync(); }
        public static int ProfileDelete(ADDPServer* p, char* guid) { return Of(p).ProfileDelete(Text(guid)); }
        public static int ReplyProfileDeleted(ADDPServer* p) { return Of(p).ReplyProfileDelete("OK"); }
        public static int ReplyProfileSendFail(ADDPServer* p, uint error) { return ADDPServerDef.ERROR_STATE; }
        public static int ReplyProfileDelFail(ADDPServer* p, uint error) { return Of(p).ReplyProfileDelete("ERR " + error); }
        public static int SyncCancel(ADDPServer* p, char* guid) { return Of(p).Interrupt(Text(guid)); }
        public static int SyncCancelReply(ADDPServer* p, uint result) { return 0; }
        public static int Start_Connect(ADDPServer* p, char* guid) { return Of(p).Connect(Text(guid)); }
        public static int Init_Sync(ADDPServer* p, char* guid, int type) { return Of(p).InitSync(Text(guid), type); }
        public static int Interrupt_InitSync(ADDPServer* p) { return Of(p).Interrupt(null); }
        public static bool isExist(ADDPServer* p, char* guid, bool paired) { return Of(p).Find(Text(guid), null, paired) != null; }
        public static bool isExistByIP(ADDPServer* p, char* ip, bool paired) { return Of(p).Find(null, Text(ip), paired) != null; }
        public static bool InsertRD(ADDPServer* p, char* guid, char* name, bool paired) { return Of(p).Insert(new RDInfo { DeviceGuid = new Guid(Text(guid)), PCName = Text(name) }, paired, false); }
        public static bool InsertRD(ADDPServer* p, RDInfo rd, bool paired) { return Of(p).Insert(rd, paired, false); }
        public static bool UpdateRD(ADDPServer* p, RDInfo rd, bool paired) { return Of(p).Insert(rd, paired, true); }
        public static bool DeleteRD(ADDPServer* p, char* guid, bool paired) { return Of(p).Delete(Text(guid), paired); }
        public static bool CleanPairedList(ADDPServer* p) { return Of(p).CleanPaired(); }
    }

    /// <summary>One server: its sockets, the devices it heard and those paired with this PC.</summary>
    internal class Server
    {
        private const string KEY = @"Software\Alririo\EvreLin\ADDP";
        private const int LOST_AFTER_MS = 5000;
        private const int PAIRING_MS = 60000;
        private const int REPLY_MS = 30000;

        public IntPtr Window;
        public IntPtr SelfGuid;
        public IntPtr ProfileSendFrom;
        private readonly Dictionary<Guid, Device> _Found = new Dictionary<Guid, Device>();
        private readonly Dictionary<Guid, RDInfo> _Paired = new Dictionary<Guid, RDInfo>();
        private readonly Queue<IntPtr> _Posted = new Queue<IntPtr>();
        private UdpClient _Udp;
        private TcpListener _Tcp;
        private Timer _Timer;
        private Guid _PairingGuid;
        private string _Pin;
        private DateTime _PairingUntil;
        private Guid _LastTrigger;
        private TcpClient _Session;
        private Device _SessionDevice;
        private TcpClient _DeleteRequest;

        public class Device
        {
            public RDInfo Info;
            public int Port;
            public DateTime Seen;
            public bool Alive;
        }

        public Server()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
            {
                string guid = key.GetValue("GUID") as string;
                if (string.IsNullOrEmpty(guid))
                {
                    guid = Guid.NewGuid().ToString();
                    key.SetValue("GUID", guid);
                }
                SelfGuid = Marshal.StringToHGlobalUni(guid);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY + @"\Paired"))
            {
                foreach (string name in key.GetValueNames())
                {
                    _Paired[new Guid(name)] = new RDInfo { DeviceGuid = new Guid(name), PCName = key.GetValue(name) as string };
                }
            }
        }

        private string Guid_ { get { return Marshal.PtrToStringUni(SelfGuid); } }

        public static int Port
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("ADDP_PORT"), out port) ? port : (int)ADDPServerDef.Port_UPD_rcv;
            }
        }

        public bool Start()
        {
            try
            {
                _Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
                _Tcp = new TcpListener(IPAddress.Loopback, Port);
                _Tcp.Start();
            }
            catch (SocketException)
            {
                Stop();
                return false;
            }
            new Thread(Hear) { IsBackground = true }.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            _Timer = new Timer(Tick, null, 1000, 1000);
            return true;
        }

        public void Stop()
        {
            if (_Timer != null) _Timer.Dispose();
            if (_Udp != null) _Udp.Close();
            if (_Tcp != null) _Tcp.Stop();
            _Udp = null;
            _Tcp = null;
            _Timer = null;
        }

        #region messages to the window

        private void Post(int message, int wParam, RDInfo? info, int lParam = 0)
        {
            IntPtr l = new IntPtr(lParam);
            if (info.HasValue)
            {
                l = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RDInfo)));
                Marshal.StructureToPtr(info.Value, l, false);
                lock (_Posted)
                {
                    // The window copies the record when it takes the message: the oldest are freed.
                    _Posted.Enqueue(l);
                    if (_Posted.Count > 64)
                    {
                        Marshal.FreeHGlobal(_Posted.Dequeue());
                    }
                }
            }
            // Mono's Windows Forms keep their window messages in XplatUI, which PostMessage fills.
            Type xplat = typeof(System.Windows.Forms.Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            System.Reflection.MethodInfo post = xplat.GetMethod("PostMessage", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public,
                null, new Type[] { typeof(IntPtr), typeof(System.Windows.Forms.Control).Assembly.GetType("System.Windows.Forms.Msg"), typeof(IntPtr), typeof(IntPtr) }, null);
            post.Invoke(null, new object[] { Window, Enum.ToObject(post.GetParameters()[1].ParameterType, message), new IntPtr(wParam), l });
        }

        private RDInfo Info(Device device)
        {
            RDInfo info = device.Info;
            info.State = _Paired.ContainsKey(info.DeviceGuid) ? 1 : 0;
            info.bKeepAlive = device.Alive;
            return info;
        }

        #endregion

        #region what the devices send

        /// <summary>Takes the devices' announcements.</summary>
        private void Hear()
        {
            try
            {
                while (_Udp != null)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    string[] f = Encoding.UTF8.GetString(_Udp.Receive(ref from)).Split('\t');
                    if (f.Length < 8 || f[0] != "ADDP")
                    {
                        continue;
                    }
                    RDInfo info = new RDInfo { DeviceGuid = new Guid(f[1]), OSVer = double.Parse(f[5], System.Globalization.CultureInfo.InvariantCulture), PCName = f[6], UserName = f[7], IPAddr = from.Address.ToString() };
                    info.DevType = uint.Parse(f[4]);
                    info.DevInfo = byte.Parse(f[3]);
                    Device device;
                    bool isNew, back;
                    lock (_Found)
                    {
                        isNew = !_Found.TryGetValue(info.DeviceGuid, out device);
                        if (isNew)
                        {
                            device = new Device();
                            _Found.Add(info.DeviceGuid, device);
                        }
                        back = !isNew && !device.Alive;
                        device.Info = info;
                        device.Port = int.Parse(f[2]);
                        device.Seen = DateTime.Now;
                        device.Alive = true;
                    }
                    if (isNew || back)
                    {
                        Post(ADDPServerDef.EV_ADDP, isNew ? ADDPServerDef.EV_NEWRD : ADDPServerDef.EV_RDALIVE, Info(device));
                    }
                }
            }
            catch (Exception)
            {
                // The socket was closed by Stop.
            }
        }

        /// <summary>A device that is silent for five seconds is gone; a pairing ends after a minute.</summary>
        private void Tick(object state)
        {
            List<Device> lost = new List<Device>();
            lock (_Found)
            {
                foreach (Device device in _Found.Values)
                {
                    if (device.Alive && (DateTime.Now - device.Seen).TotalMilliseconds > LOST_AFTER_MS)
                    {
                        device.Alive = false;
                        lost.Add(device);
                    }
                }
            }
            foreach (Device device in lost)
            {
                Post(ADDPServerDef.EV_ADDP, ADDPServerDef.EV_RDALIVE, Info(device));
            }
            if (_Pin != null && DateTime.Now > _PairingUntil)
            {
                EndPairing(ADDPServerDef.EV_TIMEOUT);
            }
        }

        private void Accept()
        {
            try
            {
                while (_Tcp != null)
                {
                    TcpClient client = _Tcp.AcceptTcpClient();
                    new Thread(() => Request(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        /// <summary>One request of a device.</summary>
        private void Request(TcpClient client)
        {
            try
            {
                string[] words = (ReadLine(client) ?? string.Empty).Split(' ');
                Device device = words.Length > 1 ? Find(words[1], null, false) : null;
                if (device == null)
                {
                    Write(client, "NOTFOUND");
                    client.Close();
                    return;
                }
                switch (words[0])
                {
                    case "PIN":
                        if (_Pin == null || device.Info.DeviceGuid != _PairingGuid)
                        {
                            Write(client, "BUSY");
                        }
                        else if (words.Length > 2 && words[2] == _Pin)
                        {
                            Insert(device.Info, true, true);
                            Write(client, "OK " + Guid_ + " " + Environment.MachineName);
                            EndPairing(ADDPServerDef.EV_PAIRSUCC);
                        }
                        else
                        {
                            Write(client, "ERR " + ADDPServerDef.ERR_PIN);
                            EndPairing(ADDPServerDef.EV_PAIRFAIL);
                        }
                        break;
                    case "CANCELPAIR":
                        Write(client, "OK");
                        if (_Pin != null && device.Info.DeviceGuid == _PairingGuid)
                        {
                            EndPairing(ADDPServerDef.EV_PAIRCANCEL);
                        }
                        break;
                    case "SYNC":
                        _LastTrigger = device.Info.DeviceGuid;
                        Write(client, "OK");
                        Post(ADDPServerDef.EV_ADDP, ADDPServerDef.EV_CLIENTSYNC, Info(device));
                        break;
                    case "PROFDEL":
                        // The answer waits for ReplyProfileDeleted or ReplyProfileDelFail.
                        lock (this)
                        {
                            _DeleteRequest = client;
                            Marshal.FreeHGlobal(ProfileSendFrom);
                            ProfileSendFrom = Marshal.StringToHGlobalUni(device.Info.DeviceGuid.ToString());
                        }
                        Post(ADDPServerDef.EV_PROFDEL, 0, Info(device));
                        return;
                    default:
                        Write(client, "ERR " + ADDPServerDef.ERROR_STATE);
                        break;
                }
            }
            catch (IOException)
            {
            }
            client.Close();
        }

        public int ReplyProfileDelete(string answer)
        {
            TcpClient client;
            lock (this)
            {
                client = _DeleteRequest;
                _DeleteRequest = null;
            }
            if (client == null)
            {
                return ADDPServerDef.ERROR_STATE;
            }
            try
            {
                Write(client, answer);
            }
            catch (IOException)
            {
            }
            client.Close();
            return 0;
        }

        #endregion

        #region pairing

        public int StartPairing(string guid, string pin, uint timeout)
        {
            Device device = Find(guid, null, false);
            if (device == null)
            {
                return ADDPServerDef.ERROR_NOTEXIST;
            }
            if (_Pin != null || string.IsNullOrEmpty(pin))
            {
                return ADDPServerDef.ERROR_STATE;
            }
            _PairingGuid = device.Info.DeviceGuid;
            _PairingUntil = DateTime.Now.AddMilliseconds(timeout > 0 ? timeout : PAIRING_MS);
            _Pin = pin;
            // The device asks its user for the passkey that the PC shows.
            Tell(device, "PAIR " + Guid_ + " " + Environment.MachineName);
            return 0;
        }

        public int CancelPairing()
        {
            Device device = _Pin == null ? null : Find(_PairingGuid.ToString(), null, false);
            if (device == null)
            {
                return ADDPServerDef.ERROR_STATE;
            }
            _Pin = null;
            Tell(device, "CANCELPAIR " + Guid_);
            return 0;
        }

        private void EndPairing(int status)
        {
            Device device = Find(_PairingGuid.ToString(), null, false);
            _Pin = null;
            if (device != null)
            {
                Post(ADDPServerDef.EV_ADDP, status, Info(device));
            }
        }

        #endregion

        #region requests to a device

        /// <summary>Sends one line to a device on a connection of its own; its answer, or null.</summary>
        private string Tell(Device device, string line)
        {
            try
            {
                using (TcpClient client = new TcpClient(device.Info.IPAddr, device.Port))
                {
                    Write(client, line);
                    return ReadLine(client);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void UnknownClientTriggerSync()
        {
            Device device = Find(_LastTrigger.ToString(), null, false);
            if (device != null)
            {
                Tell(device, "UNPAIRED " + Guid_);
            }
        }

        public int ProfileDelete(string guid)
        {
            Device device = Find(guid, null, false);
            if (device == null)
            {
                return ADDPServerDef.ERROR_NOTEXIST;
            }
            new Thread(() =>
            {
                string answer = Tell(device, "PROFDEL " + Guid_);
                if (answer == "OK")
                {
                    Post(ADDPServerDef.EV_PROFDELCOMPLETE, 0, Info(device));
                }
                else
                {
                    int error = answer == null ? ADDPServerDef.EV_PROF_CONNECT : answer == "NOTFOUND" ? ADDPServerDef.ERROR_NOTEXIST
                        : answer == "UNPAIRED" ? ADDPServerDef.EV_PROF_UNPAIRED : ADDPServerDef.EV_PROF_BUSY;
                    Post(ADDPServerDef.EV_PROFERROR, ADDPServerDef.EV_PROF_DEL, null, error);
                }
            }) { IsBackground = true }.Start();
            return 0;
        }

        /// <summary>Opens the sync session with a device; its answer comes as a message.</summary>
        public int Connect(string guid)
        {
            Device device = Find(guid, null, false);
            if (device == null || !device.Alive)
            {
                return ADDPServerDef.ERROR_NOTEXIST;
            }
            lock (this)
            {
                if (_Session != null)
                {
                    return ADDPServerDef.ERROR_STATE;
                }
                _Session = new TcpClient();
                _SessionDevice = device;
            }
            TcpClient session = _Session;
            new Thread(() =>
            {
                try
                {
                    session.Connect(device.Info.IPAddr, device.Port);
                    Write(session, "CONNECT " + Guid_ + " " + Environment.MachineName);
                    string answer = ReadLine(session);
                    if (answer == "OK")
                    {
                        Post(ADDPServerDef.EV_ADDP, ADDPServerDef.EV_CONNECTSUCC, Info(device));
                        return;
                    }
                    if (answer == "UNPAIRED")
                    {
                        Delete(guid, true);
                    }
                    EndSession(session);
                    Post(ADDPServerDef.EV_ADDP, ADDPServerDef.EV_CNCT_BUSY, null, answer == "UNPAIRED" ? (int)ADDPServerDef.ERR_UNPAIRED : 0);
                }
                catch (Exception)
                {
                    Broken(session);
                }
            }) { IsBackground = true }.Start();
            return 0;
        }

        /// <summary>One InitSync request in the open session; FINISH and FINISH_WITH_RESET close it.</summary>
        public int InitSync(string guid, int type)
        {
            TcpClient session = _Session;
            if (session == null || _SessionDevice.Info.DeviceGuid.ToString() != new Guid(guid).ToString())
            {
                return ADDPServerDef.ERROR_STATE;
            }
            new Thread(() =>
            {
                try
                {
                    Write(session, "INITSYNC " + type);
                    string answer = ReadLine(session);
                    if (type == (int)ADDPInitSyncContentType.FINISH || type == (int)ADDPInitSyncContentType.FINISH_WITH_RESET)
                    {
                        EndSession(session);
                    }
                    if (answer == "OK")
                    {
                        Post(ADDPServerDef.EV_ADDP, ADDPServerDef.EV_INITSYNCSUCC, null);
                    }
                    else
                    {
                        int code;
                        Post(ADDPServerDef.EV_ADDP, ADDPServerDef.EV_INITSYNCFAIL, null, answer != null && answer.StartsWith("ERR ") && int.TryParse(answer.Substring(4), out code) ? code : 0);
                    }
                }
                catch (Exception)
                {
                    Broken(session);
                }
            }) { IsBackground = true }.Start();
            return 0;
        }

        /// <summary>Ends the open session (of the device, when one is named).</summary>
        public int Interrupt(string guid)
        {
            TcpClient session = _Session;
            if (session == null || (guid != null && _SessionDevice.Info.DeviceGuid != new Guid(guid)))
            {
                return ADDPServerDef.ERROR_STATE;
            }
            try
            {
                Write(session, "INTERRUPT");
            }
            catch (Exception)
            {
            }
            EndSession(session);
            Post(ADDPServerDef.EV_ERROR, (int)ADDPServerDef.ERR_CANCEL, null);
            return 0;
        }

        private void EndSession(TcpClient session)
        {
            lock (this)
            {
                if (_Session == session)
                {
                    _Session = null;
                    _SessionDevice = null;
                }
            }
            session.Close();
        }

        /// <summary>A session that broke without being ended here is reported as interrupted.</summary>
        private void Broken(TcpClient session)
        {
            bool mine = _Session == session;
            EndSession(session);
            if (mine)
            {
                Post(ADDPServerDef.EV_ERROR, (int)ADDPServerDef.ERR_INTERRUPT, null);
            }
        }

        #endregion

        #region the lists

        /// <summary>A device heard (or, when paired is set, a paired one) by GUID or address.</summary>
        public Device Find(string guid, string ip, bool paired)
        {
            Guid id;
            if (guid != null && !Guid.TryParse(guid, out id))
            {
                return null;
            }
            lock (_Found)
            {
                foreach (Device device in _Found.Values)
                {
                    if ((guid == null || device.Info.DeviceGuid == new Guid(guid)) && (ip == null || device.Info.IPAddr == ip))
                    {
                        return !paired || _Paired.ContainsKey(device.Info.DeviceGuid) ? device : null;
                    }
                }
                if (paired && guid != null && _Paired.ContainsKey(new Guid(guid)))
                {
                    return new Device { Info = _Paired[new Guid(guid)] };
                }
            }
            return null;
        }

        public bool Insert(RDInfo info, bool paired, bool update)
        {
            lock (_Found)
            {
                if (!paired)
                {
                    Device device;
                    if (_Found.TryGetValue(info.DeviceGuid, out device) != update)
                    {
                        return false;
                    }
                    _Found[info.DeviceGuid] = new Device { Info = info, Port = update ? device.Port : 0, Seen = DateTime.Now, Alive = update && device.Alive };
                    return true;
                }
                if (_Paired.ContainsKey(info.DeviceGuid) != update && !update)
                {
                    return false;
                }
                _Paired[info.DeviceGuid] = info;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY + @"\Paired"))
            {
                key.SetValue(info.DeviceGuid.ToString(), info.PCName ?? string.Empty);
            }
            return true;
        }

        public bool Delete(string guid, bool paired)
        {
            Guid id;
            if (!Guid.TryParse(guid, out id))
            {
                return false;
            }
            lock (_Found)
            {
                if (!paired)
                {
                    return _Found.Remove(id);
                }
                if (!_Paired.Remove(id))
                {
                    return false;
                }
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY + @"\Paired"))
            {
                key.DeleteValue(id.ToString(), false);
            }
            return true;
        }

        public bool CleanPaired()
        {
            lock (_Found)
            {
                _Paired.Clear();
            }
            Registry.CurrentUser.DeleteSubKeyTree(KEY + @"\Paired", false);
            return true;
        }

        #endregion

        private static void Write(TcpClient client, string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\r\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>One line from the other side, or null when it closed or took too long.</summary>
        private static string ReadLine(TcpClient client)
        {
            client.ReceiveTimeout = REPLY_MS;
            StringBuilder line = new StringBuilder();
            NetworkStream stream = client.GetStream();
            for (int b = stream.ReadByte(); b >= 0; b = stream.ReadByte())
            {
                if (b == '\n')
                {
                    return line.ToString().TrimEnd('\r');
                }
                line.Append((char)b);
            }
            return line.Length > 0 ? line.ToString() : null;
        }
    }
}
