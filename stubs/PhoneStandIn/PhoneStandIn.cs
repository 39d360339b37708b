// Stand-in for the phone (a device, which can't be had here): it keeps contacts and calendar items
// as vCard / iCalendar files under $PHONE_STORE (Contacts/<id>.vcf, Calendar/<id>.ics) and plays
// the phone's side of both QUARARO jobs over TCP on 127.0.0.1 only.
//   sync <partner> [Contacts|Calendar] [setting]  drives a sync with the PC's sync server at
//       127.0.0.1:$QUARARO_SERVER_PORT (default 30147) as partner <partner>.
//   serve <partner> [setting]  listens on 127.0.0.1:$QUARARO_PHONE_PORT (default 30147): it answers
//       the PC's PIM commands (frames of a 32-bit big-endian opcode and length, then the payload)
//       and, on a "TriggerRemoteSync <pc> <type>" line, runs that sync with the PC.
//   list  prints the items.
// The setting settles a conflict (an item changed on both sides) that the PC leaves open:
// DeviceWins (the default), LocalWins (the PC's version) or Skip. What was last synced (the
// phone's id, the PC's id and a hash of each item) is kept in $PHONE_STORE: <pair id>.sync for a
// pair whose commands the phone answers, <partner>-<PC application>.sync for the PC's server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using QUARARO;

namespace PhoneStandIn
{
    public static class Program
    {
        private const string Crlf = "\r\n";
        private static readonly SyncType[] Types = { SyncType.Contacts, SyncType.Calendar };
        private static string partner;
        private static SyncConflictResolutionAction setting = SyncConflictResolutionAction.DeviceWins;

        public static int Main(string[] args)
        {
            try
            {
                string command = args.Length > 0 ? args[0] : string.Empty;
                partner = args.Length > 1 ? args[1] : "phone";
                if (command == "list")
                {
                    foreach (SyncType type in Types)
                    {
                        foreach (KeyValuePair<string, string> item in Store.Items(type))
                        {
                            Console.WriteLine(Store.Name(type) + " " + item.Key + " " + Store.Title(item.Value));
                        }
                    }
                    return 0;
                }
                if (command == "android" || command == "windowsmobile")
                {
                    AndroidPhone.Run(args);
                    return 0;
                }
                SyncType only = SyncType.None;
                foreach (string word in args.Skip(2))
                {
                    if (!Enum.TryParse(word, out only))
                    {
                        setting = (SyncConflictResolutionAction)Enum.Parse(typeof(SyncConflictResolutionAction), word);
                    }
                }
                if (command == "sync")
                {
                    Sync(only);
                    return 0;
                }
                if (command == "serve")
                {
                    Serve();
                    return 0;
                }
                Console.WriteLine("usage: PhoneStandIn sync <partner> [Contacts|Calendar] [DeviceWins|LocalWins|Skip]");
                Console.WriteLine("       PhoneStandIn serve <partner> [DeviceWins|LocalWins|Skip]");
                Console.WriteLine("       PhoneStandIn list");
                Console.WriteLine("       PhoneStandIn android <name> [wifi] [usb[:COMn]] [adb]");
                Console.WriteLine("       PhoneStandIn windowsmobile <name>");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed: " + ex.Message);
            }
            return 1;
        }

        #region the phone as the PC's partner: it drives the sync through the PC's server

        /// <summary>Syncs one type, or contacts and then the calendar, with the PC's server.</summary>
        public static void Sync(SyncType only)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", TcpServer.PortSetting("QUARARO_SERVER_PORT")))
            {
                Stream stream = client.GetStream();
                foreach (SyncType type in Types.Where(t => only == SyncType.None || t == only))
                {
                    SyncOne(stream, type);
                }
            }
        }

        private static void SyncOne(Stream pc, SyncType type)
        {
            string args = partner + " " + (int)type;
            string app = Request(pc, "PIMSyncInit " + args, null)[0];
            Dictionary<string, ChangeKind> pcChanges = Request(pc, "GetChangeList " + args, null).Skip(1)
                .Select(l => l.Split(' ')).ToDictionary(w => w[0], w => (ChangeKind)int.Parse(w[1]));
            HashSet<string> pcDeleted = new HashSet<string>(pcChanges.Where(c => c.Value == ChangeKind.Delete).Select(c => c.Key));
            // As the PC does, the phone keeps what it synced with each of the PC's applications apart.
            string key = partner + "-" + app;
            List<Entry> state = Store.State(key).Where(e => e.Type == type).ToList();
            Dictionary<string, ChangeKind> mine = Store.Changes(state, type);

            // An item that changed on both sides is a conflict: the PC may settle it, else the setting does.
            List<ConflictInfo> conflicts = new List<ConflictInfo>();
            foreach (Entry entry in state.Where(e => mine.ContainsKey(e.PhoneId) && pcChanges.ContainsKey(e.PcId)))
            {
                ConflictInfo info = new ConflictInfo();
                info.LocalProvider = app;
                info.RemoteProvider = "Phone";
                info.LocalId = entry.PcId;
                info.RemoteId = entry.PhoneId;
                info.LocalChange = pcChanges[entry.PcId] == ChangeKind.Delete ? SyncChangeKind.Deleted : SyncChangeKind.Update;
                info.RemoteChange = mine[entry.PhoneId] == ChangeKind.Delete ? SyncChangeKind.Deleted : SyncChangeKind.Update;
                info.ObjectType = type == SyncType.Contacts ? TransferObjectType.Contact : TransferObjectType.Calendar;
                info.RemoteChangeTime = DateTime.UtcNow;
                if (info.LocalChange == SyncChangeKind.Update)
                {
                    info.LocalItemInfoList = Lines(RequestBlock(pc, "GetItemData " + args + " " + entry.PcId));
                }
                info.RemoteItemInfoList = Lines(Store.Read(type, entry.PhoneId));
                conflicts.Add(info);
            }
            List<ConflictResolutionSave> answers = new List<ConflictResolutionSave>();
            if (conflicts.Count > 0)
            {
                answers = TcpServer.FromXml<List<ConflictResolutionSave>>(RequestBlock(pc, "ConflictInfo " + partner, TcpServer.ToXml(conflicts)));
            }
            foreach (ConflictInfo info in conflicts)
            {
                ConflictResolutionSave answer = answers.FirstOrDefault(a => a.LocalId == info.LocalId && a.RemoteId == info.RemoteId);
                SyncConflictResolutionAction action = answer != null ? answer.Action : setting;
                Console.WriteLine(Store.Name(type) + ": conflict on " + info.RemoteId + ", " + action);
                if (action != SyncConflictResolutionAction.LocalWins)
                {
                    pcChanges.Remove(info.LocalId);
                }
                if (action != SyncConflictResolutionAction.DeviceWins)
                {
                    mine.Remove(info.RemoteId);
                }
            }

            // The PC's changes come to the phone.
            foreach (KeyValuePair<string, ChangeKind> change in pcChanges)
            {
                Entry entry = state.FirstOrDefault(e => e.PcId == change.Key);
                if (change.Value == ChangeKind.Delete)
                {
                    if (entry != null)
                    {
                        Store.Delete(type, entry.PhoneId);
                        state.Remove(entry);
                    }
                    continue;
                }
                string data = RequestBlock(pc, "GetItemData " + args + " " + change.Key);
                if (entry == null)
                {
                    entry = new Entry(type, null, change.Key);
                    state.Add(entry);
                }
                entry.PhoneId = Store.Write(type, entry.PhoneId, data);
                entry.Hash = null;
            }

            // The phone's changes go to the PC; an item the PC deleted is created again there.
            foreach (KeyValuePair<string, ChangeKind> change in mine)
            {
                Entry entry = state.FirstOrDefault(e => e.PhoneId == change.Key);
                bool gone = entry == null || pcDeleted.Contains(entry.PcId);
                if (change.Value == ChangeKind.Delete)
                {
                    if (!gone)
                    {
                        Request(pc, "DeleteItem " + args + " " + entry.PcId, null);
                    }
                    state.Remove(entry);
                    continue;
                }
                if (entry == null)
                {
                    entry = new Entry(type, change.Key, null);
                    state.Add(entry);
                }
                List<string> reply = gone ? Request(pc, "CreateItemData " + args, Store.Read(type, change.Key))
                    : Request(pc, "UpdateItemData " + args + " " + entry.PcId, Store.Read(type, change.Key));
                entry.PcId = reply.Count > 0 && reply[0].Length > 0 ? reply[0] : entry.PcId;
                entry.Hash = null;
            }

            Request(pc, "ProgressReport " + args + " " + (int)SyncProviderPosition.Source + " " + (int)SyncProgressStage.ChangeApplication + " 1 1", null);
            Request(pc, "Finish " + partner, null);
            Store.SaveState(key, type, state);
            Console.WriteLine(Store.Name(type) + ": synced with " + app + ", " + pcChanges.Count + " from the PC, " + mine.Count + " to the PC");
        }

        /// <summary>Sends a request (and a block) and gives the reply's lines before its OK line.</summary>
        private static List<string> Request(Stream pc, string line, string block)
        {
            Send(pc, line, block);
            List<string> lines = new List<string>();
            for (string reply = Reply(pc); reply != "OK"; reply = Reply(pc))
            {
                lines.Add(reply);
            }
            return lines;
        }

        /// <summary>Sends a request whose reply is a block, and gives the block.</summary>
        private static string RequestBlock(Stream pc, string line, string block = null)
        {
            Send(pc, line, block);
            byte[] data = Read(pc, int.Parse(Reply(pc)), -1);
            if (data == null || Reply(pc) != "OK")
            {
                throw new IOException("The PC's block is cut short.");
            }
            return Encoding.UTF8.GetString(data);
        }

        private static void Send(Stream pc, string line, string block)
        {
            string request = line + Crlf + (block == null ? string.Empty : TcpServer.Block(block) + "OK" + Crlf);
            byte[] bytes = Encoding.UTF8.GetBytes(request);
            pc.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The next reply line; a refusal ("NO code" or "BAD") ends the sync.</summary>
        private static string Reply(Stream pc)
        {
            string line = TcpServer.ReadLine(pc);
            if (line == null)
            {
                throw new IOException("The PC closed the connection.");
            }
            if (line == "BAD" || line.StartsWith("NO "))
            {
                throw new InvalidOperationException("The PC refused: " + line);
            }
            return line;
        }

        private static List<string> Lines(string data)
        {
            return data.Split(TcpServer.SEPARATOR, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        #endregion

        #region the phone as the PC's device: it answers the PC's commands

        public static void Serve()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, TcpServer.PortSetting("QUARARO_PHONE_PORT"));
            listener.Start();
            Console.WriteLine("Listening on " + listener.LocalEndpoint);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Session(client.GetStream());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Session ended: " + ex.Message);
                    }
                }
            }
        }

        private static void Session(Stream pc)
        {
            int first = pc.ReadByte();
            if (first > 0)
            {
                // A QUARARO line: the PC asks the phone to sync with it.
                string[] words = ((char)first + TcpServer.ReadLine(pc)).Split(' ');
                byte[] ok = Encoding.UTF8.GetBytes("OK" + Crlf);
                pc.Write(ok, 0, ok.Length);
                SyncType type = words.Length > 2 ? (SyncType)Enum.Parse(typeof(SyncType), words[2]) : SyncType.None;
                Console.WriteLine("Triggered by " + (words.Length > 1 ? words[1] : "the PC") + " for " + type);
                new Thread(() => { try { Sync(type); } catch (Exception ex) { Console.WriteLine("Failed: " + ex.Message); } }).Start();
                return;
            }
            HashSet<SyncType> touched = new HashSet<SyncType>();
            for (byte[] head = Read(pc, 8, first); head != null; head = Read(pc, 8, -1))
            {
                int opCode = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(head, 0));
                string request = Encoding.UTF8.GetString(Read(pc, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(head, 4)), -1));
                byte[] reply = Encoding.UTF8.GetBytes(Answer(opCode, request, touched));
                pc.Write(head, 0, 4);
                pc.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(reply.Length)), 0, 4);
                pc.Write(reply, 0, reply.Length);
            }
        }

        /// <summary>The answer to one command, by USBServer.OPCode's numbers.</summary>
        internal static string Answer(int opCode, string request, HashSet<SyncType> touched)
        {
            MemoryStream body = new MemoryStream(Encoding.UTF8.GetBytes(request));
            string[] words = (TcpServer.ReadLine(body) ?? string.Empty).Split(' ');
            string pair = words[0];
            SyncType type = words.Length > 1 ? (SyncType)int.Parse(words[1]) : SyncType.None;
            string id = words.Length > 2 ? words[2] : null;
            switch (opCode)
            {
                case 10: // Init
                case 20: // ResetServerStatus
                    return "YES" + Crlf + "OK" + Crlf;
                case 12: // GetChangeList
                    {
                        touched.Add(type);
                        Dictionary<string, ChangeKind> changes = Store.Changes(Store.State(pair).Where(e => e.Type == type).ToList(), type);
                        Console.WriteLine(Store.Name(type) + ": " + changes.Count + " changes for " + pair);
                        return changes.Count + Crlf + string.Concat(changes.Select(c => c.Key + " " + (int)c.Value + Crlf)) + "OK" + Crlf;
                    }
                case 14: // GetItemData
                    return Store.Exists(type, id) ? TcpServer.Block(Store.Read(type, id)) + "OK" + Crlf : "NO 6003" + Crlf;
                case 15: // CreateItemData
                    return Store.Write(type, null, TcpServer.ReadBlock(body)) + Crlf + "OK" + Crlf;
                case 16: // UpdateItemData
                    return Store.Exists(type, id) ? Store.Write(type, id, TcpServer.ReadBlock(body)) + Crlf + "OK" + Crlf : "NO 6003" + Crlf;
                case 17: // DeleteItem
                    Store.Delete(type, id);
                    return "OK" + Crlf;
                case 19: // Finish: what this session synced is the pair's new state
                    foreach (SyncType synced in touched)
                    {
                        Store.SaveState(pair, synced, Store.Items(synced).Keys.Select(i => new Entry(synced, i, "-")).ToList());
                    }
                    touched.Clear();
                    return "OK" + Crlf;
                case 24: // ConflictInfo: every conflict goes the setting's way
                    {
                        List<ConflictResolutionSave> answers = TcpServer.FromXml<List<ConflictInfo>>(TcpServer.ReadBlock(body))
                            .Select(c => new ConflictResolutionSave(c.LocalId, c.RemoteId, setting)).ToList();
                        Console.WriteLine("Conflicts: " + answers.Count + ", " + setting);
                        return TcpServer.Block(TcpServer.ToXml(answers)) + "OK" + Crlf;
                    }
                case 18: // ResetStatus
                case 23: // ProgressReport
                case 29: // ErrorReport
                case 30: // SkippedItemsReport
                    Console.WriteLine(opCode == 29 ? "Error reported: " + request : opCode == 30 ? "Skipped items reported" : request.Trim());
                    return "OK" + Crlf;
                default:
                    return "BAD" + Crlf;
            }
        }

        /// <summary>Exactly count bytes (the first may be given); null when the PC closed first.</summary>
        private static byte[] Read(Stream pc, int count, int first)
        {
            byte[] bytes = new byte[count];
            int read = 0;
            if (first >= 0 && count > 0)
            {
                bytes[read++] = (byte)first;
            }
            while (read < count)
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

        #endregion
    }

    /// <summary>What a partner last synced of one item.</summary>
    public class Entry
    {
        public Entry(SyncType type, string phoneId, string pcId)
        {
            Type = type;
            PhoneId = phoneId;
            PcId = pcId;
        }

        public SyncType Type;
        public string PhoneId;
        public string PcId;
        public string Hash;
    }

    /// <summary>The phone's items, one file each, and each partner's last synced state.</summary>
    public static class Store
    {
        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PHONE_STORE");
                return string.IsNullOrEmpty(root) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Phone") : root;
            }
        }

        public static string Name(SyncType type)
        {
            return type == SyncType.Contacts ? "Contacts" : "Calendar";
        }

        private static string FilePath(SyncType type, string id)
        {
            string folder = Path.Combine(Root, Name(type));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, id + (type == SyncType.Contacts ? ".vcf" : ".ics"));
        }

        public static Dictionary<string, string> Items(SyncType type)
        {
            string folder = Path.GetDirectoryName(FilePath(type, "x"));
            return Directory.GetFiles(folder).ToDictionary(f => Path.GetFileNameWithoutExtension(f), f => File.ReadAllText(f));
        }

        public static bool Exists(SyncType type, string id)
        {
            return id != null && File.Exists(FilePath(type, id));
        }

        public static string Read(SyncType type, string id)
        {
            return File.ReadAllText(FilePath(type, id));
        }

        /// <summary>Writes an item (a new one when id is null) and gives its id.</summary>
        public static string Write(SyncType type, string id, string data)
        {
            id = id ?? Guid.NewGuid().ToString("N");
            File.WriteAllText(FilePath(type, id), data);
            return id;
        }

        public static void Delete(SyncType type, string id)
        {
            File.Delete(FilePath(type, id));
        }

        /// <summary>The item's name (FN) or summary, for people to read.</summary>
        public static string Title(string data)
        {
            string line = data.Split(TcpServer.SEPARATOR, StringSplitOptions.None).FirstOrDefault(l => l.StartsWith("FN") || l.StartsWith("SUMMARY"));
            return line == null ? string.Empty : line.Substring(line.IndexOf(':') + 1);
        }

        private static string Hash(string data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(data))).Replace("-", "");
            }
        }

        public static List<Entry> State(string partner)
        {
            string file = Path.Combine(Root, partner + ".sync");
            return !File.Exists(file) ? new List<Entry>() : File.ReadAllLines(file).Select(l => l.Split('\t'))
                .Select(f => new Entry((SyncType)int.Parse(f[0]), f[1], f[2]) { Hash = f[3] }).ToList();
        }

        /// <summary>
        /// Records the type's entries as synced; an entry without a hash takes its item's current
        /// one (an entry that keeps its hash, as a skipped change does, is seen as changed again).
        /// </summary>
        public static void SaveState(string partner, SyncType type, List<Entry> entries)
        {
            List<Entry> all = State(partner).Where(e => e.Type != type).ToList();
            foreach (Entry entry in entries.Where(e => Exists(type, e.PhoneId)))
            {
                entry.Hash = entry.Hash ?? Hash(Read(type, entry.PhoneId));
                all.Add(entry);
            }
            Directory.CreateDirectory(Root);
            File.WriteAllLines(Path.Combine(Root, partner + ".sync"), all.Select(e => (int)e.Type + "\t" + e.PhoneId + "\t" + e.PcId + "\t" + e.Hash));
        }

        /// <summary>The phone's changes since the state: new, changed and deleted items.</summary>
        public static Dictionary<string, ChangeKind> Changes(List<Entry> state, SyncType type)
        {
            Dictionary<string, ChangeKind> changes = new Dictionary<string, ChangeKind>();
            foreach (KeyValuePair<string, string> item in Items(type))
            {
                Entry entry = state.FirstOrDefault(e => e.PhoneId == item.Key);
                if (entry == null || entry.Hash != Hash(item.Value))
                {
                    changes[item.Key] = entry == null ? ChangeKind.Create : ChangeKind.Update;
                }
            }
            foreach (Entry entry in state.Where(e => !Exists(type, e.PhoneId)))
            {
                changes[entry.PhoneId] = ChangeKind.Delete;
            }
            return changes;
        }
    }
}
