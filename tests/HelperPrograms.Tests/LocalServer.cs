using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// An HTTP server on 127.0.0.1 that serves the bytes put into Files by path and answers 404 for
/// any other path; Requests lists the paths asked, with their queries.
/// </summary>
sealed class LocalServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    public readonly List<string> Requests = new List<string>();
    public readonly string Url;

    public LocalServer()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            byte[] body;
            lock (Requests)
            {
                Requests.Add(context.Request.Url.PathAndQuery);
            }
            if (Files.TryGetValue(context.Request.Url.AbsolutePath, out body))
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Close();
    }
}

static class TestFolders
{
    /// <summary>A new empty folder, made %ProgramData% and %LOCALAPPDATA% of the code under test.</summary>
    public static string Fresh(string name)
    {
        string folder = Path.Combine(Path.GetTempPath(), "evrelin-" + name + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("ProgramData", folder);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", folder);
        return folder;
    }
}
