// The phone's adb daemon, part of the phone stand-in (a device): Debian's adb server reaches the
// phone through it as through a phone's adbd over TCP. It listens on 127.0.0.1:$PHONE_ADB_PORT
// (default 5600) and, while no adb server is attached, asks the one on 127.0.0.1:5037 to connect
// to it (as "adb connect" does), so the phone is a device named 127.0.0.1:<port>. It speaks adb's
// transport: messages of six little-endian words (command, two arguments, the data's length and
// byte sum, the command's complement) and their data. Of the services that the PC opens it serves
// "shell:getprop alririo.sync.adb.mode" (ENABLED: the EvreLin app takes syncs over adb) and
// "tcp:<port>", a stream to the phone's own port (its sync service and its FTP server), which an
// adb forward carries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PhoneStandIn
{
    public class Adbd
    {
        private const uint CNXN = 0x4e584e43, OPEN = 0x4e45504f, OKAY = 0x59414b4f, CLSE = 0x45534c43, WRTE = 0x45545257;
        private const int MaxData = 4096;
        private readonly int _Port;
        private Stream _Host;
        private uint _NextId = 1;
        private readonly Dictionary<uint, Stream> _Streams = new Dictionary<uint, Stream>();
        private readonly Dictionary<uint, SemaphoreSlim> _Acks = new Dictionary<uint, SemaphoreSlim>();

        public Adbd()
        {
            int port;
            _Port = int.TryParse(Environment.GetEnvironmentVariable("PHONE_ADB_PORT"), out port) ? port : 5600;
        }

        public void Start()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, _Port);
            listener.Start();
            AndroidPhone.Background(() =>
            {
                while (true)
                {
                    TcpClient host = listener.AcceptTcpClient();
                    AndroidPhone.Background(() => { using (host) Serve(host.GetStream()); });
                }
            });
            AndroidPhone.Background(() =>
            {
                while (true)
                {
                    if (_Host == null)
                    {
                        Plug();
                    }
                    Thread.Sleep(2000);
                }
            });
        }

        /// <summary>Asks the adb server to connect to the phone; nothing when none runs.</summary>
        private void Plug()
        {
            try
            {
                using (TcpClient server = new TcpClient("127.0.0.1", 5037))
                {
                    string request = "host:connect:127.0.0.1:" + _Port;
                    byte[] bytes = Encoding.ASCII.GetBytes(request.Length.ToString("x4") + request);
                    server.GetStream().Write(bytes, 0, bytes.Length);
                    server.GetStream().ReadByte();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(Stream host)
        {
            try
            {
                while (true)
                {
                    byte[] head = Read(host, 24);
                    if (head == null)
                    {
                        return;
                    }
                    uint command = BitConverter.ToUInt32(head, 0), arg0 = BitConverter.ToUInt32(head, 4), arg1 = BitConverter.ToUInt32(head, 8);
                    byte[] data = Read(host, (int)BitConverter.ToUInt32(head, 12)) ?? new byte[0];
                    Handle(host, command, arg0, arg1, data);
                }
            }
            finally
            {
                if (_Host == host)
                {
                    _Host = null;
                    Console.WriteLine("adb: unplugged");
                }
            }
        }

        private void Handle(Stream host, uint command, uint arg0, uint arg1, byte[] data)
        {
            switch (command)
            {
                case CNXN:
                    _Host = host;
                    Console.WriteLine("adb: plugged in");
                    Send(CNXN, 0x01000000, MaxData, Encoding.ASCII.GetBytes("device::ro.product.name=evrelin;ro.product.model=" + AndroidPhone.Model + ";ro.product.device=evrelin;\0"));
                    break;
                case OPEN:
                    Open(arg0, Encoding.ASCII.GetString(data).TrimEnd('\0'));
                    break;
                case OKAY:
                    SemaphoreSlim ack;
                    lock (_Streams)
                    {
                        _Acks.TryGetValue(arg1, out ack);
                    }
                    if (ack != null)
                    {
                        ack.Release();
                    }
                    break;
                case WRTE:
                    Stream stream = Stream(arg1);
                    if (stream != null)
                    {
                        stream.Write(data, 0, data.Length);
                        Send(OKAY, arg1, arg0, null);
                    }
                    break;
                case CLSE:
                    Close(arg1);
                    break;
            }
        }

        private Stream Stream(uint id)
        {
            lock (_Streams)
            {
                Stream stream;
                return _Streams.TryGetValue(id, out stream) ? stream : null;
            }
        }

        /// <summary>A service that the host opens; an unknown one, or a port that nobody serves, is refused.</summary>
        private void Open(uint hostId, string service)
        {
            Console.WriteLine("adb: " + service);
            uint id;
            lock (_Streams)
            {
                id = _NextId++;
            }
            if (service.StartsWith("shell:getprop "))
            {
                Send(OKAY, id, hostId, null);
                string property = service.Substring("shell:getprop ".Length).Trim();
                Send(WRTE, id, hostId, Encoding.ASCII.GetBytes((property == "alririo.sync.adb.mode" ? "ENABLED" : "") + "\n"));
                Send(CLSE, id, hostId, null);
                return;
            }
            TcpClient target = null;
            try
            {
                if (service.StartsWith("tcp:"))
                {
                    target = new TcpClient("127.0.0.1", int.Parse(service.Substring(4).Split(':')[0]));
                }
            }
            catch (SocketException)
            {
            }
            if (target == null)
            {
                Send(CLSE, 0, hostId, null);
                return;
            }
            SemaphoreSlim ack = new SemaphoreSlim(0);
            lock (_Streams)
            {
                _Streams[id] = target.GetStream();
                _Acks[id] = ack;
            }
            Send(OKAY, id, hostId, null);
            AndroidPhone.Background(() =>
            {
                byte[] buffer = new byte[MaxData];
                try
                {
                    for (int n = target.GetStream().Read(buffer, 0, buffer.Length); n > 0 && Stream(id) != null; n = target.GetStream().Read(buffer, 0, buffer.Length))
                    {
                        byte[] chunk = new byte[n];
                        Array.Copy(buffer, chunk, n);
                        Send(WRTE, id, hostId, chunk);
                        // The host takes the next write once it has acknowledged this one.
                        ack.Wait();
                    }
                }
                catch (Exception)
                {
                    // The host closed the stream.
                }
                if (Stream(id) != null)
                {
                    Close(id);
                    Send(CLSE, id, hostId, null);
                }
            });
        }

        private void Close(uint id)
        {
            Stream stream = Stream(id);
            lock (_Streams)
            {
                _Streams.Remove(id);
                _Acks.Remove(id);
            }
            if (stream != null)
            {
                stream.Close();
            }
        }

        private void Send(uint command, uint arg0, uint arg1, byte[] data)
        {
            data = data ?? new byte[0];
            uint sum = 0;
            foreach (byte b in data)
            {
                sum += b;
            }
            byte[] message = new byte[24 + data.Length];
            uint[] words = { command, arg0, arg1, (uint)data.Length, sum, command ^ 0xffffffff };
            for (int i = 0; i < words.Length; i++)
            {
                BitConverter.GetBytes(words[i]).CopyTo(message, i * 4);
            }
            data.CopyTo(message, 24);
            Stream host = _Host;
            if (host != null)
            {
                lock (this)
                {
                    host.Write(message, 0, message.Length);
                }
            }
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(bytes, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return bytes;
        }
    }
}
