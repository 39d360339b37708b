// The phone's FTP server, part of the phone stand-in (a device): it serves the phone's storage
// (the folder given, which is the phone's /sdcard) on 127.0.0.1:2121 to the user "evrelin"
// (password "evrelin"), with the commands that FTPLib (034) sends: USER, PASS, CWD, TYPE, PASV,
// LIST, RETR, STOR, REST, DELE, RNFR, RNTO, MKD, RMD, MDTM, QUIT, and the EvreLin app's own:
// INIT and FINISH (a file sync starts and ends), ASS (the storage's free bytes), MTST (the
// storage's mount points) and DELELIST (deletes the files that an uploaded list names; with no
// list it tells that the command is there). Paths are the phone's, from the storage's root or
// from /sdcard, with either slash.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PhoneStandIn
{
    public class Ftp
    {
        public const int Port = 2121;
        private readonly string _Root;

        public Ftp(string root)
        {
            _Root = Path.GetFullPath(root);
        }

        public void Start()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            AndroidPhone.Background(() =>
            {
                while (true)
                {
                    TcpClient pc = listener.AcceptTcpClient();
                    AndroidPhone.Background(() => { using (pc) new Session(this, pc.GetStream()).Run(); });
                }
            });
        }

        /// <summary>The local file of a phone path, seen from the current folder.</summary>
        private string Local(string cwd, string path)
        {
            path = (path ?? string.Empty).Replace('\\', '/');
            string full = path.StartsWith("/") ? path : cwd.TrimEnd('/') + "/" + path;
            string[] parts = full.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Where(p => p != ".").ToArray();
            if (parts.Length > 0 && parts[0] == "sdcard")
            {
                parts = parts.Skip(1).ToArray();
            }
            string local = Path.GetFullPath(Path.Combine(new[] { _Root }.Concat(parts).ToArray()));
            return local.StartsWith(_Root) ? local : _Root;
        }

        private class Session
        {
            private readonly Ftp _Server;
            private readonly Stream _Control;
            private string _Cwd = "/";
            private bool _LoggedIn;
            private TcpListener _Passive;
            private long _Offset;
            private string _RenameFrom;

            public Session(Ftp server, Stream control)
            {
                _Server = server;
                _Control = control;
            }

            private void Reply(string line)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line + "\r\n");
                _Control.Write(bytes, 0, bytes.Length);
            }

            public void Run()
            {
                Reply("220 EvreLin phone");
                for (string line = QUARARO.TcpServer.ReadLine(_Control); line != null; line = QUARARO.TcpServer.ReadLine(_Control))
                {
                    int space = line.IndexOf(' ');
                    string command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                    string arg = space < 0 ? string.Empty : line.Substring(space + 1);
                    if (command != "PASS")
                    {
                        Console.WriteLine("FTP: " + line);
                    }
                    if (!_LoggedIn && command != "USER" && command != "PASS" && command != "QUIT")
                    {
                        Reply("530 Not logged in");
                        continue;
                    }
                    if (!Do(command, arg))
                    {
                        return;
                    }
                }
            }

            /// <summary>One command; false ends the session.</summary>
            private bool Do(string command, string arg)
            {
                string local = _Server.Local(_Cwd, arg);
                switch (command)
                {
                    case "USER":
                        Reply(arg == "evrelin" ? "331 Password" : "530 Unknown user");
                        break;
                    case "PASS":
                        _LoggedIn = arg == "evrelin";
                        Reply(_LoggedIn ? "230 Logged in" : "530 Wrong password");
                        break;
                    case "CWD":
                        if (Directory.Exists(local))
                        {
                            _Cwd = "/" + local.Substring(_Server._Root.Length).Replace('\\', '/').Trim('/');
                            Reply("250 " + _Cwd);
                        }
                        else
                        {
                            Reply("550 No such folder");
                        }
                        break;
                    case "PWD":
                        Reply("257 \"" + _Cwd + "\"");
                        break;
                    case "TYPE":
                    case "NOOP":
                    case "INIT":
                    case "FINISH":
                        Reply("200 OK");
                        break;
                    case "PASV":
                        ClosePassive();
                        _Passive = new TcpListener(IPAddress.Loopback, 0);
                        _Passive.Start();
                        int port = ((IPEndPoint)_Passive.LocalEndpoint).Port;
                        Reply("227 Entering Passive Mode (127,0,0,1," + (port >> 8) + "," + (port & 255) + ")");
                        break;
                    case "REST":
                        _Offset = long.Parse(arg);
                        Reply("350 Restarting at " + _Offset);
                        break;
                    case "LIST":
                        if (!File.Exists(local) && !Directory.Exists(local))
                        {
                            ClosePassive();
                            Reply("550 No such file");
                            break;
                        }
                        string[] entries = File.Exists(local) ? new[] { local } : Directory.GetFileSystemEntries(local);
                        Transfer(data =>
                        {
                            byte[] list = Encoding.UTF8.GetBytes(string.Concat(entries.Select(Line)));
                            data.Write(list, 0, list.Length);
                        });
                        break;
                    case "RETR":
                        if (!File.Exists(local))
                        {
                            ClosePassive();
                            Reply("550 No such file");
                            break;
                        }
                        Transfer(data =>
                        {
                            using (FileStream file = File.OpenRead(local))
                            {
                                file.Seek(_Offset, SeekOrigin.Begin);
                                file.CopyTo(data);
                            }
                        });
                        break;
                    case "STOR":
                        Directory.CreateDirectory(Path.GetDirectoryName(local));
                        Transfer(data =>
                        {
                            using (FileStream file = new FileStream(local, _Offset > 0 ? FileMode.OpenOrCreate : FileMode.Create))
                            {
                                file.Seek(_Offset, SeekOrigin.Begin);
                                data.CopyTo(file);
                            }
                        });
                        break;
                    case "DELE":
                        Reply(Delete(local) ? "250 Deleted" : "550 No such file");
                        break;
                    case "DELELIST":
                        // The uploaded list names a file a line; the list goes too.
                        if (arg.Length > 0 && File.Exists(local))
                        {
                            foreach (string name in File.ReadAllLines(local).Where(l => l.Trim().Length > 0))
                            {
                                Delete(_Server.Local(_Cwd, name.Trim()));
                            }
                            File.Delete(local);
                        }
                        Reply("250 Deleted");
                        break;
                    case "RNFR":
                        _RenameFrom = local;
                        Reply(File.Exists(local) || Directory.Exists(local) ? "350 Ready" : "550 No such file");
                        break;
                    case "RNTO":
                        if (File.Exists(_RenameFrom))
                        {
                            File.Move(_RenameFrom, local);
                        }
                        else
                        {
                            Directory.Move(_RenameFrom, local);
                        }
                        Reply("250 Renamed");
                        break;
                    case "MKD":
                        Directory.CreateDirectory(local);
                        Reply("257 \"" + arg + "\" created");
                        break;
                    case "RMD":
                        if (Directory.Exists(local))
                        {
                            Directory.Delete(local, true);
                        }
                        Reply("250 Removed");
                        break;
                    case "MDTM":
                        Reply(File.Exists(local) ? "213 " + File.GetLastWriteTimeUtc(local).ToString("yyyyMMddHHmmss") : "550 No such file");
                        break;
                    case "ASS":
                        Reply("226 " + new DriveInfo(_Server._Root).AvailableFreeSpace + " bytes free");
                        break;
                    case "MTST":
                        Reply("250 \"/mnt/sdcard\"");
                        break;
                    case "QUIT":
                        Reply("221 Bye");
                        return false;
                    default:
                        Reply("502 Not here");
                        break;
                }
                return true;
            }

            private static bool Delete(string local)
            {
                if (!File.Exists(local))
                {
                    return false;
                }
                File.Delete(local);
                Console.WriteLine("Deleted " + local);
                return true;
            }

            /// <summary>A listing line as Unix lists it: the name follows eight fields.</summary>
            private static string Line(string path)
            {
                bool folder = Directory.Exists(path);
                DateTime time = File.GetLastWriteTime(path);
                return (folder ? "drwxr-xr-x" : "-rw-r--r--") + " 1 phone phone " + (folder ? 0 : new FileInfo(path).Length) + " "
                    + time.ToString("MMM dd HH:mm", CultureInfo.InvariantCulture) + " " + Path.GetFileName(path) + "\r\n";
            }

            /// <summary>Moves the data on the passive connection, which the PC opened before the command.</summary>
            private void Transfer(Action<Stream> move)
            {
                if (_Passive == null)
                {
                    Reply("425 No data connection");
                    return;
                }
                Reply("150 Data connection");
                try
                {
                    using (TcpClient data = _Passive.AcceptTcpClient())
                    {
                        move(data.GetStream());
                    }
                    Reply("226 Done");
                }
                catch (IOException ex)
                {
                    Reply("426 " + ex.Message);
                }
                finally
                {
                    ClosePassive();
                    _Offset = 0;
                }
            }

            private void ClosePassive()
            {
                if (_Passive != null)
                {
                    _Passive.Stop();
                    _Passive = null;
                }
            }
        }
    }
}
