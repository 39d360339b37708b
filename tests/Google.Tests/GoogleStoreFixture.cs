using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Google.Tests
{
    /// <summary>
    /// A fresh local Google store with two accounts (alice has every service, bob no Picasa or
    /// YouTube), and a web proxy on this machine that answers every request with 200, so that the
    /// libraries' checks of www.google.com find a connection.
    /// </summary>
    public sealed class GoogleStoreFixture : IDisposable
    {
        public const string User = "alice@gmail.com";
        public const string Password = "secret";
        public const string UserWithoutMedia = "bob@gmail.com";

        private readonly TcpListener m_proxy;
        public readonly string Root;

        public GoogleStoreFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "GoogleStore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            File.WriteAllText(Path.Combine(Root, "accounts.txt"),
                User + " " + Password + "\n" + UserWithoutMedia + " pw contacts,calendar\n");
            Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", Root);
            Environment.SetEnvironmentVariable("POCKETOUTLOOK_STORE", Path.Combine(Root, "phone"));

            m_proxy = new TcpListener(IPAddress.Loopback, 0);
            m_proxy.Start();
            new Thread(Answer) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)m_proxy.LocalEndpoint).Port);
        }

        private void Answer()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = m_proxy.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        byte[] buffer = new byte[4096];
                        stream.Read(buffer, 0, buffer.Length);
                        byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (SocketException)
            {
            }
        }

        public void Dispose()
        {
            m_proxy.Stop();
            Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", null);
            Directory.Delete(Root, true);
        }
    }
}
