using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace QUARARO
{
    /// <summary>
    /// The QUARARO server that a partner device drives. A request is one line,
    /// "Command partner [type] [id]", UTF-8, ended by CRLF; a command that carries an item or a
    /// list follows it with a block: the size in bytes on a line, that many bytes, then an "OK"
    /// line (as the PIM command managers send them). The reply is the result lines, then "OK",
    /// "NO &lt;hex code&gt;" (the handler failed) or "BAD" (the request is not understood); a
    /// change list starts with its count, an item or a list comes back as a block. Lists of
    /// conflicts, resolutions and skipped items travel as XML. One partner is served at a time;
    /// each request raises the event of its CommandType.
    /// </summary>
    public class TcpServer
    {
        public static readonly string[] SEPARATOR = { "\r\n" };
        private const string Crlf = "\r\n";
        private const int IdleTimeoutMs = 120000;

        public delegate void ServerStatusChange(object sender, ServerStatus status);

        public event ServerStatusChange StatusChange;
        public event ServerInfoHandler GetSupportedList;
        public event InitSyncHandler InitSync;
        public event StringWithErrorHandler PIMSyncInit;
        public event IsOkHandler FileSyncInit;
        public event IsOkHandler IsSupportTimeStamp;
        public event GetChangesHandler GetChangeList;
        public event GetChangesHandler GetChangeListByTimeStamp;
        public event GetItemHandler GetItem;
        public event CreateItemHandler CreateItem;
        public event StringWithErrorHandler UpdateItem;
        public event IsOkHandler DeleteItem;
        public event IsOkHandler ResetStatus;
        public event IsOkHandler Finish;
        public event ProgressReportHandler ProgressReport;
        public event IsOkHandler ResetServerStatus;
        public event TriggerSyncHandler TriggerRemoteSync;
        public event ConflictHandler Conflict;
        public event ErrorReportHandler MErrorReport;
        public event SkippedItemsHandler SkippedItemsReport;

        private TcpListener listener;
        private Thread thread;
        private Timer idleTimer;
        private TcpClient current;

        public TcpServer(int port)
        {
            Port = port;
        }

        public int Port { get; private set; }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
            OnStatus(ServerStatus.Start);
        }

        /// <summary>
        /// Ends the partner's session: its connection is dropped and the server goes on listening
        /// for the next one.
        /// </summary>
        public void Stop()
        {
            ResetTimeout();
            TcpClient client = current;
            if (client != null)
            {
                client.Close();
            }
            OnStatus(ServerStatus.Stop);
        }

        /// <summary>Starts the idle timer of a sync session: a partner silent that long is dropped.</summary>
        public void SetTimeout()
        {
            ResetTimeout();
            idleTimer = new Timer(_ =>
            {
                TcpClient client = current;
                if (client != null)
                {
                    client.Close();
                }
                OnStatus(ServerStatus.Timeout);
            }, null, IdleTimeoutMs, Timeout.Infinite);
        }

        public void ResetTimeout()
        {
            Timer timer = idleTimer;
            idleTimer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        private void OnStatus(ServerStatus status)
        {
            if (StatusChange != null)
            {
                StatusChange(this, status);
            }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    break;
                }
                current = client;
                OnStatus(ServerStatus.ConnStart);
                try
                {
                    using (NetworkStream stream = client.GetStream())
                    {
                        string line;
                        while ((line = ReadLine(stream)) != null)
                        {
                            if (idleTimer != null)
                            {
                                SetTimeout();
                            }
                            byte[] reply = Encoding.UTF8.GetBytes(Handle(line, stream));
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The partner went away or its session was stopped: the next one may connect.
                }
                finally
                {
                    client.Close();
                    current = null;
                    OnStatus(ServerStatus.ConnStop);
                }
            }
        }

        /// <summary>One line without its CRLF; null when the stream ends first.</summary>
        public static string ReadLine(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
                }
                bytes.Add((byte)b);
            }
            return bytes.Count > 0 ? Encoding.UTF8.GetString(bytes.ToArray()) : null;
        }

        /// <summary>Exactly size bytes; the other side closing before they came is an IOException.</summary>
        public static byte[] ReadExactly(Stream stream, int size)
        {
            byte[] buffer = new byte[size];
            int read = 0;
            while (read < size)
            {
                int n = stream.Read(buffer, read, size - read);
                if (n <= 0)
                {
                    throw new IOException("The other side closed the connection.");
                }
                read += n;
            }
            return buffer;
        }

        /// <summary>A block: the size line, the bytes, then the "OK" line.</summary>
        public static string ReadBlock(Stream stream)
        {
            int size = int.Parse(ReadLine(stream) ?? string.Empty, CultureInfo.InvariantCulture);
            byte[] buffer = ReadExactly(stream, size);
            if (ReadLine(stream) != "OK")
            {
                throw new FormatException("A block must end with an OK line.");
            }
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>The size line and the data, which ends with CRLF; the caller adds the "OK" line.</summary>
        public static string Block(string data)
        {
            data = data ?? string.Empty;
            if (!data.EndsWith(Crlf))
            {
                data += Crlf;
            }
            return Encoding.UTF8.GetByteCount(data).ToString(CultureInfo.InvariantCulture) + Crlf + data;
        }

        public static string ToXml(object value)
        {
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T FromXml<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>The port in the environment variable, else the QUARARO port, 30147.</summary>
        public static int PortSetting(string variable)
        {
            int port;
            return int.TryParse(Environment.GetEnvironmentVariable(variable), out port) && port > 0 ? port : 30147;
        }

        /// <summary>Runs one request and gives the whole reply.</summary>
        private string Handle(string line, Stream stream)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            CommandType command;
            if (words.Length == 0 || !Enum.TryParse(words[0], out command) || command == CommandType.None)
            {
                return "BAD" + Crlf;
            }
            StringBuilder result = new StringBuilder();
            ErrorCode error = ErrorCode.None;
            try
            {
                string partner = Arg(words, 1);
                switch (command)
                {
                    case CommandType.GetSyncSupportList:
                        {
                            List<ServerInfo> infos = new List<ServerInfo>();
                            Raise(GetSupportedList, h => h(this, ref infos, ref error));
                            AppendInfos(result, infos);
                        }
                        break;
                    case CommandType.InitSyncPIM:
                    case CommandType.InitSyncFile:
                        {
                            List<ServerInfo> infos = new List<ServerInfo>();
                            SupportedSyncType type = command == CommandType.InitSyncPIM ? SupportedSyncType.PIMSync : SupportedSyncType.FileSync;
                            Raise(InitSync, h => h(this, partner, type, ref infos, ref error));
                            AppendInfos(result, infos);
                        }
                        break;
                    case CommandType.PIMSyncInit:
                        {
                            string application = string.Empty;
                            QUARAROArgs args = Args(words);
                            Raise(PIMSyncInit, h => h(this, args, ref application, ref error));
                            result.Append(application).Append(Crlf);
                        }
                        break;
                    case CommandType.FileSyncInit:
                        Raise(FileSyncInit, h => h(this, Args(words), ref error));
                        break;
                    case CommandType.IsSupportTimeStamp:
                        Raise(IsSupportTimeStamp, h => h(this, Args(words), ref error));
                        break;
                    case CommandType.GetChangeList:
                    case CommandType.GetChangeListByTimeStamp:
                        {
                            List<ChangeInfo> changes = new List<ChangeInfo>();
                            QUARAROArgs args = Args(words);
                            Raise(command == CommandType.GetChangeList ? GetChangeList : GetChangeListByTimeStamp, h => h(this, args, ref changes, ref error));
                            result.Append(changes.Count).Append(Crlf);
                            foreach (ChangeInfo change in changes)
                            {
                                result.Append(change.ID).Append(' ').Append((int)change.Kind).Append(Crlf);
                            }
                        }
                        break;
                    case CommandType.GetItemData:
                        {
                            int size = 0;
                            string data = string.Empty;
                            QUARAROArgs args = Args(words);
                            args.ItemID = Arg(words, 3);
                            Raise(GetItem, h => h(this, args, ref size, ref data, ref error));
                            result.Append(Block(data));
                        }
                        break;
                    case CommandType.CreateItemData:
                        {
                            string id = string.Empty;
                            QUARAROArgs args = Args(words);
                            args.ItemData = ReadBlock(stream);
                            Raise(CreateItem, h => h(this, args, ref id, ref error));
                            result.Append(id).Append(Crlf);
                        }
                        break;
                    case CommandType.UpdateItemData:
                        {
                            QUARAROArgs args = Args(words);
                            args.ItemID = Arg(words, 3);
                            args.ItemData = ReadBlock(stream);
                            string id = args.ItemID;
                            Raise(UpdateItem, h => h(this, args, ref id, ref error));
                            result.Append(id).Append(Crlf);
                        }
                        break;
                    case CommandType.DeleteItem:
                        {
                            QUARAROArgs args = Args(words);
                            args.ItemID = Arg(words, 3);
                            Raise(DeleteItem, h => h(this, args, ref error));
                        }
                        break;
                    case CommandType.ResetStatus:
                        Raise(ResetStatus, h => h(this, Args(words), ref error));
                        break;
                    case CommandType.Finish:
                        Raise(Finish, h => h(this, Args(words), ref error));
                        break;
                    case CommandType.ProgressReport:
                        {
                            SyncType type = Type(words);
                            SyncProviderPosition position = (SyncProviderPosition)Enum.Parse(typeof(SyncProviderPosition), Arg(words, 3), true);
                            SyncProgressStage stage = (SyncProgressStage)Enum.Parse(typeof(SyncProgressStage), Arg(words, 4), true);
                            int completed = int.Parse(Arg(words, 5), CultureInfo.InvariantCulture);
                            int total = int.Parse(Arg(words, 6), CultureInfo.InvariantCulture);
                            Raise(ProgressReport, h => h(this, partner, type, position, stage, completed, total, ref error));
                        }
                        break;
                    case CommandType.ResetServerStatus:
                        Raise(ResetServerStatus, h => h(this, new QUARAROArgs(partner, SyncType.None), ref error));
                        result.Append("YES").Append(Crlf);
                        break;
                    case CommandType.TriggerRemoteSync:
                        {
                            SyncType type = Type(words);
                            Raise(TriggerRemoteSync, h => h(this, partner, type, ref error));
                        }
                        break;
                    case CommandType.ConflictInfo:
                        {
                            List<ConflictInfo> conflicts = FromXml<List<ConflictInfo>>(ReadBlock(stream));
                            List<ConflictResolutionSave> resolutions = new List<ConflictResolutionSave>();
                            Raise(Conflict, h => h(this, partner, conflicts, ref resolutions, ref error));
                            result.Append(Block(ToXml(resolutions)));
                        }
                        break;
                    case CommandType.ErrorReport:
                        {
                            int code = int.Parse(Arg(words, 2), CultureInfo.InvariantCulture);
                            Raise(MErrorReport, h => h(this, partner, code, ref error));
                        }
                        break;
                    case CommandType.SkippedItemsReport:
                        {
                            List<SkippedItem> skipped = FromXml<List<SkippedItem>>(ReadBlock(stream));
                            Raise(SkippedItemsReport, h => h(this, partner, skipped, ref error));
                        }
                        break;
                }
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception)
            {
                return "BAD" + Crlf;
            }
            if (error == ErrorCode.Bad)
            {
                return "BAD" + Crlf;
            }
            if (error != ErrorCode.None)
            {
                return "NO " + ((int)error).ToString("X4", CultureInfo.InvariantCulture) + Crlf;
            }
            return result.Append("OK").Append(Crlf).ToString();
        }

        private delegate void Call<T>(T handler);

        private static void Raise<T>(T handler, Call<T> call) where T : class
        {
            if (handler == null)
            {
                throw new NotSupportedException("No handler");
            }
            call(handler);
        }

        private static string Arg(string[] words, int index)
        {
            if (index >= words.Length)
            {
                throw new ArgumentException("Missing argument " + index);
            }
            return words[index];
        }

        private static SyncType Type(string[] words)
        {
            return (SyncType)Enum.Parse(typeof(SyncType), Arg(words, 2), true);
        }

        private static QUARAROArgs Args(string[] words)
        {
            return new QUARAROArgs(Arg(words, 1), words.Length > 2 ? Type(words) : SyncType.None);
        }

        private static void AppendInfos(StringBuilder result, List<ServerInfo> infos)
        {
            foreach (ServerInfo info in infos)
            {
                result.Append(info.SyncType).Append(' ').Append(info.SyncMethod).Append(' ').Append(info.IP).Append(' ').Append(info.Port).Append(Crlf);
            }
        }
    }
}
