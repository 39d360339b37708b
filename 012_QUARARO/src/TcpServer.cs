using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QUARARO
{
    /// <summary>
    /// The QUARARO server that a partner device drives. A request is one line,
    /// "Command arg1 arg2 ...", UTF-8, ended by CRLF; a command that carries an item or a list
    /// gives its size in bytes as the last argument, and that many bytes follow the line. The
    /// reply is the result lines (an item is sent as its size on one line, then its bytes), then
    /// "OK", "NO &lt;hex code&gt;" (the handler failed) or "BAD" (the request is not understood).
    /// One partner is served at a time; each request raises the event of its CommandType.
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
        private volatile bool running;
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
            running = true;
            thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
            OnStatus(ServerStatus.Start);
        }

        public void Stop()
        {
            running = false;
            ResetTimeout();
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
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
            while (running)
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
                        while (running && (line = ReadLine(stream)) != null)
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
                catch (IOException)
                {
                    // The partner went away: the next one may connect.
                }
                catch (ObjectDisposedException)
                {
                }
                finally
                {
                    client.Close();
                    current = null;
                    OnStatus(ServerStatus.ConnStop);
                }
            }
        }

        private static string ReadLine(Stream stream)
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

        private static string ReadPayload(Stream stream, int size)
        {
            byte[] buffer = new byte[size];
            int read = 0;
            while (read < size)
            {
                int n = stream.Read(buffer, read, size - read);
                if (n <= 0)
                {
                    throw new IOException("The partner closed the connection inside a request.");
                }
                read += n;
            }
            return Encoding.UTF8.GetString(buffer);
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
                        RaiseOk(FileSyncInit, Args(words), ref error);
                        break;
                    case CommandType.IsSupportTimeStamp:
                        RaiseOk(IsSupportTimeStamp, Args(words), ref error);
                        break;
                    case CommandType.GetChangeList:
                    case CommandType.GetChangeListByTimeStamp:
                        {
                            List<ChangeInfo> changes = new List<ChangeInfo>();
                            QUARAROArgs args = Args(words);
                            Raise(command == CommandType.GetChangeList ? GetChangeList : GetChangeListByTimeStamp, h => h(this, args, ref changes, ref error));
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
                            AppendPayload(result, data);
                        }
                        break;
                    case CommandType.CreateItemData:
                        {
                            string id = string.Empty;
                            QUARAROArgs args = Args(words);
                            args.ItemData = ReadPayload(stream, Size(words, 3));
                            Raise(CreateItem, h => h(this, args, ref id, ref error));
                            result.Append(id).Append(Crlf);
                        }
                        break;
                    case CommandType.UpdateItemData:
                        {
                            QUARAROArgs args = Args(words);
                            args.ItemID = Arg(words, 3);
                            args.ItemData = ReadPayload(stream, Size(words, 4));
                            string id = args.ItemID;
                            Raise(UpdateItem, h => h(this, args, ref id, ref error));
                            result.Append(id).Append(Crlf);
                        }
                        break;
                    case CommandType.DeleteItem:
                        {
                            QUARAROArgs args = Args(words);
                            args.ItemID = Arg(words, 3);
                            RaiseOk(DeleteItem, args, ref error);
                        }
                        break;
                    case CommandType.ResetStatus:
                        RaiseOk(ResetStatus, Args(words), ref error);
                        break;
                    case CommandType.Finish:
                        RaiseOk(Finish, Args(words), ref error);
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
                        RaiseOk(ResetServerStatus, new QUARAROArgs(partner ?? string.Empty, SyncType.None), ref error);
                        break;
                    case CommandType.TriggerRemoteSync:
                        {
                            SyncType type = Type(words);
                            Raise(TriggerRemoteSync, h => h(this, partner, type, ref error));
                        }
                        break;
                    case CommandType.ConflictInfo:
                        {
                            List<ConflictInfo> conflicts = Lines(ReadPayload(stream, Size(words, 2))).Select(ParseConflict).ToList();
                            List<ConflictResolutionSave> resolutions = new List<ConflictResolutionSave>();
                            Raise(Conflict, h => h(this, partner, conflicts, ref resolutions, ref error));
                            foreach (ConflictResolutionSave resolution in resolutions)
                            {
                                result.Append(resolution.LocalId).Append('\t').Append(resolution.RemoteId).Append('\t').Append((int)resolution.Action).Append(Crlf);
                            }
                        }
                        break;
                    case CommandType.ErrorReport:
                        {
                            int code = int.Parse(Arg(words, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            Raise(MErrorReport, h => h(this, partner, code, ref error));
                        }
                        break;
                    case CommandType.SkippedItemsReport:
                        {
                            List<SkippedItem> skipped = Lines(ReadPayload(stream, Size(words, 2))).Select(l => l.Split('\t'))
                                .Select(f => new SkippedItem(f[0], f.Length > 1 ? f[1] : string.Empty, f.Length > 2 ? int.Parse(f[2], CultureInfo.InvariantCulture) : 0)).ToList();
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

        private void RaiseOk(IsOkHandler handler, QUARAROArgs args, ref ErrorCode error)
        {
            if (handler == null)
            {
                throw new NotSupportedException("No handler");
            }
            handler(this, args, ref error);
        }

        private static string Arg(string[] words, int index)
        {
            if (index >= words.Length)
            {
                throw new ArgumentException("Missing argument " + index);
            }
            return words[index];
        }

        private static int Size(string[] words, int index)
        {
            return int.Parse(Arg(words, index), CultureInfo.InvariantCulture);
        }

        private static SyncType Type(string[] words)
        {
            return (SyncType)Enum.Parse(typeof(SyncType), Arg(words, 2), true);
        }

        private static QUARAROArgs Args(string[] words)
        {
            return new QUARAROArgs(Arg(words, 1), words.Length > 2 ? Type(words) : SyncType.None);
        }

        private static IEnumerable<string> Lines(string payload)
        {
            return payload.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
        }

        private static void AppendPayload(StringBuilder result, string data)
        {
            data = data ?? string.Empty;
            result.Append(Encoding.UTF8.GetByteCount(data)).Append(Crlf).Append(data);
        }

        private static void AppendInfos(StringBuilder result, List<ServerInfo> infos)
        {
            foreach (ServerInfo info in infos)
            {
                result.Append(info.SyncType).Append(' ').Append(info.SyncMethod).Append(' ').Append(info.IP).Append(' ').Append(info.Port).Append(Crlf);
            }
        }

        /// <summary>LocalId, RemoteId, LocalChange, RemoteChange, ObjectType, the two change times (UTC ticks), LocalUri and RemoteUri, tab-separated.</summary>
        private static ConflictInfo ParseConflict(string line)
        {
            string[] f = line.Split('\t');
            ConflictInfo info = new ConflictInfo();
            info.LocalId = f[0];
            info.RemoteId = f[1];
            info.LocalChange = (SyncChangeKind)int.Parse(f[2], CultureInfo.InvariantCulture);
            info.RemoteChange = (SyncChangeKind)int.Parse(f[3], CultureInfo.InvariantCulture);
            info.ObjectType = (TransferObjectType)int.Parse(f[4], CultureInfo.InvariantCulture);
            info.LocalChangeTime = new DateTime(long.Parse(f[5], CultureInfo.InvariantCulture), DateTimeKind.Utc);
            info.RemoteChangeTime = new DateTime(long.Parse(f[6], CultureInfo.InvariantCulture), DateTimeKind.Utc);
            info.LocalUri = f.Length > 7 ? f[7] : string.Empty;
            info.RemoteUri = f.Length > 8 ? f[8] : string.Empty;
            return info;
        }
    }
}
