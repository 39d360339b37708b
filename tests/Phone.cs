using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Plugin;

/// <summary>A phone stand-in's process (stubs/PhoneStandIn): its console is the phone's user.</summary>
public sealed class Phone : IDisposable
{
    public readonly string Store;
    public readonly string Name;
    public readonly string Guid;
    private readonly Process _Process;
    private readonly List<string> _Output = new List<string>();

    /// <summary>An Android phone with the links given.</summary>
    public Phone(string store, string name, string[] links) : this(store, name, "android " + name + " " + string.Join(" ", links))
    {
    }

    /// <summary>The stand-in run with the arguments, such as "windowsmobile Touch"; usbFolder, when given, holds its USB serial port's socket.</summary>
    public Phone(string store, string name, string arguments, string usbFolder = null)
    {
        Store = store;
        Name = name;
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Path.GetDirectoryName(typeof(Phone).Assembly.Location), "PhoneStandIn.exe") + "\" " + arguments);
        start.UseShellExecute = false;
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.EnvironmentVariables["PHONE_STORE"] = store;
        if (usbFolder != null)
        {
            start.EnvironmentVariables["EVRELIN_USB"] = usbFolder;
        }
        _Process = Process.Start(start);
        _Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_Output) _Output.Add(e.Data); };
        _Process.BeginOutputReadLine();
        string ready = WaitForLine("Ready: ");
        Guid = ready.Split(' ').Last();
    }

    /// <summary>The phone's user types a line on it.</summary>
    public void Type(string line)
    {
        _Process.StandardInput.WriteLine(line);
        _Process.StandardInput.Flush();
    }

    public string WaitForLine(string start)
    {
        string line = null;
        PluginHost.WaitFor(() => (line = Lines.FirstOrDefault(l => l.StartsWith(start))) != null, 30);
        return line;
    }

    /// <summary>
    /// Adds the phone over WiFi as the add dialog adds it: found by the peer manager, then paired
    /// with the passkey that the pairing dialog shows. The manager tells of it when paired.
    /// </summary>
    public void AddOverWiFi(PluginHost host, ADDP.ADDPPeerManager wifi)
    {
        ADDP.ADDPPeer peer = null;
        EventHandler found = (s, e) => { ADDP.ADDPPeer p = (ADDP.ADDPPeer)((PeerEventArgs)e).peer; if (p.Guid.ToString() == Guid) peer = p; };
        host.OnUI(() => { wifi.PeerFound += found; wifi.StartDiscover(); return 0; });
        PluginHost.WaitFor(() => peer != null);
        host.OnUI(() => { wifi.StopDiscover(); wifi.PeerFound -= found; return 0; });
        host.Answer("ADDPPairingDialog", form => Type("pin " + ((Label)form.GetType().GetField("_PassKeyLabel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Text));
        host.LaterOnUI(() => wifi.AddPeer(peer));
    }

    public List<string> Lines
    {
        get { lock (_Output) return new List<string>(_Output); }
    }

    /// <summary>A file of the phone's storage (its /sdcard).</summary>
    public string Sdcard(params string[] path)
    {
        return Path.Combine(new[] { Store, "sdcard" }.Concat(path).ToArray());
    }

    public void Dispose()
    {
        Type("quit");
        if (!_Process.WaitForExit(10000))
        {
            _Process.Kill();
        }
    }
}
