// A Unix socket's address, for the stand-ins that listen on one: the phone stand-in's USB serial
// port and ActiveSync's control pipe (stubs/WMDC).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PhoneStandIn
{
    /// <summary>A Unix socket's address, which .NET Framework lacks.</summary>
    public class UnixEndPoint : EndPoint
    {
        private readonly string _Path;

        public UnixEndPoint(string path)
        {
            _Path = path;
        }

        public override AddressFamily AddressFamily
        {
            get { return AddressFamily.Unix; }
        }

        public override SocketAddress Serialize()
        {
            byte[] path = Encoding.UTF8.GetBytes(_Path);
            SocketAddress address = new SocketAddress(AddressFamily.Unix, path.Length + 3);
            for (int i = 0; i < path.Length; i++)
            {
                address[i + 2] = path[i];
            }
            return address;
        }

        public override EndPoint Create(SocketAddress address)
        {
            StringBuilder path = new StringBuilder();
            for (int i = 2; i < address.Size && address[i] != 0; i++)
            {
                path.Append((char)address[i]);
            }
            return new UnixEndPoint(path.ToString());
        }
    }
}
