/*
 * Talks to a local adb server and to its command-line tool for the rest of the program.
 * StartMonitorDevice starts a background thread that keeps a track-devices connection open on
 * loopback port 5037. That thread rebuilds the static device table from each length-prefixed list
 * it receives and raises AdbDeviceChanged when the count of online devices changes. GetDevices
 * reads that same table. SetADBForward and IsADBSupported each open their own short connection for
 * a single exchange. RunCommand runs shell commands through cmd.exe, and FindLocalPort uses it
 * with netstat to test ports, reading the reply from the response file whose path RunCommand
 * leaves in a shared field.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Forms;
using Utilities;

namespace USBServer
{
    public class ADBParser
    {
        /// <summary>
        /// Only these two states are recorded; list entries with any other state text are not added
        /// to the table.
        /// </summary>
        private enum DeviceStates
        {
            device,
            offline
        }

        /// <summary>
        /// FORWARD and REMOVE share the values of Create and Kill, so either spelling selects the
        /// same branch in SetADBForward.
        /// </summary>
        public enum ADBForwardAction
        {
            Create,
            Kill,
            FORWARD = Create,
            REMOVE = Kill
        }        

        private const string LOG_FILE_NAME = "ADBParser";
        /// <summary>
        /// Upper bound on the start-server attempts made by TryStartServer.
        /// </summary>
        private const int MAXTRYTIMES = 10;
        /// <summary>
        /// Folders for redirected command output; RunCommand picks the first on Windows versions
        /// with major number 5 or lower and the second on 6 or higher.
        /// </summary>
        private static string RECV_XP_PATH = Environment.ExpandEnvironmentVariables("%APPDATA%") + @"\Alririo\EvreLin\ADBParser";
        private static string RECV_NT_PATH = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + @"\Alririo\EvreLin\ADBParser";
        /// <summary>
        /// Path of the response file most recently chosen by RunCommand; FindPort and FindLocalPort
        /// open it right after their RunCommand call, so the two steps have to stay paired.
        /// </summary>
        private static string fileName;
        private static string recvPath;
        private static OperatingSystem osver = Environment.OSVersion;
        /// <summary>
        /// Ports already handed out by FindPort; later scans skip them, and FindLocalPort retests
        /// them only after both ranges are exhausted.
        /// </summary>
        private static List<int> usedPorts = new List<int>() ;
        /// <summary>
        /// Number of table entries whose state is device, rebuilt by the monitor thread on each
        /// list; GetDevices sizes its result array from it.
        /// </summary>
        private static int onlineDeviceNumber = 0;
        private static Dictionary<String, DeviceStates> devices = new Dictionary<String, DeviceStates>();
        /// <summary>
        /// True while a monitor thread is meant to be running; StartMonitorDevice refuses to start
        /// another while it is set, and the thread clears it when its connection ends.
        /// </summary>
        private static bool isMonitoring = false;
        /// <summary>
        /// Set by OnSessionEnding on logoff or system shutdown; it stops the monitor thread from
        /// restarting itself.
        /// </summary>
        private static bool isShuttingDown = false;

        /// <summary>
        /// Raised on the monitor thread with a null sender and null arguments, so handlers run on
        /// that thread and have to call GetDevices to learn the new state.
        /// </summary>
        public static event EventHandler AdbDeviceChanged = null;

        /// <summary>
        /// Runs command through cmd.exe /c in the program's startup folder and blocks until it
        /// exits. With writeFile set, the shell redirects the command's standard output into the
        /// response file and leaves its path in fileName for the caller; otherwise the window is
        /// hidden and the output is not captured.
        /// </summary>
        public static void RunCommand(string command, bool writeFile)
        {
            myWriteLog(LOG_FILE_NAME, MethodBase.GetCurrentMethod().Name + ": " + command);

            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.WorkingDirectory = Application.StartupPath;

            if (writeFile)
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                // Picks the per-user folder by OS major version; the two tests between them cover
                // every version number.
                if (osver.Version.Major <= 5)
                {
                    recvPath = RECV_XP_PATH;
                }
                else if (osver.Version.Major >= 6)
                {
                    recvPath = RECV_NT_PATH;
                }

                if (!Directory.Exists(recvPath))
                {
                    Directory.CreateDirectory(recvPath);
                }

                fileName = recvPath + @"\response";

                try
                {
                    // Opening the file for reading shows whether another process holds it, and
                    // OpenOrCreate also creates it on first use.
                    FileStream testFile = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read);
                    testFile.Close();
                }
                catch(Exception e)
                {
                    myWriteLog(LOG_FILE_NAME, "exception: " + fileName + " " + e.ToString()); 
                    myWriteLog(LOG_FILE_NAME, "by thread " + Thread.CurrentThread.ManagedThreadId);

                    // the file has been locked by another process
                    fileName += DateTime.Now.Ticks;
                }                
                myWriteLog(LOG_FILE_NAME, "response will write to " + fileName + " by thread " + Thread.CurrentThread.ManagedThreadId);
                // The shell performs the redirection, so the command may contain pipes. For
                // example, "netstat -aon | findstr :60000" becomes /c netstat -aon | findstr
                // :60000 > "<folder>\response", with the path quoted in case it contains spaces.
                p.StartInfo.Arguments = @"/c " + command + @" > """ + fileName + @"""";
            }
            else
            {
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.Arguments = "/c " + command;
            }
            
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            // Waiting makes the call synchronous, so the response file is complete by the time the
            // caller opens it.
            p.WaitForExit();
            p.Close();            
        }

        /// <summary>
        /// Looks for a running process named adb. While none is found, it runs adb start-server, up
        /// to MAXTRYTIMES times, and checks again after each run. It returns true whenever at least
        /// one adb process exists, including when one was already running and no command was run.
        /// </summary>
        public static bool TryStartServer()
        {
            myWriteLog(LOG_FILE_NAME, MethodBase.GetCurrentMethod().Name + " start");

            Process[] prs;
            int i = 0;

            prs = Process.GetProcessesByName("adb");
            while (prs.Length == 0 && i < MAXTRYTIMES)
            {
                i++;
                myWriteLog(LOG_FILE_NAME, "adb is not running and try times is " + i);
                // RunCommand waits for start-server to exit before the process list is read again.
                RunCommand("adb start-server", false);
                prs = Process.GetProcessesByName("adb");
            }

            if (prs.Length != 0)
            {
                myWriteLog(LOG_FILE_NAME, MethodBase.GetCurrentMethod().Name + " finish, adb is running");
                return true;
            }
            else
            {
                myWriteLog(LOG_FILE_NAME, MethodBase.GetCurrentMethod().Name + " finish, adb start-server failed");
                return false;
            }
        }

        /// <summary>
        /// Stops the adb server and starts it again in a single shell invocation; with &amp;&amp;,
        /// start-server runs only if kill-server exited successfully.
        /// </summary>
        public static void KillServer()
        {
            ADBParser.RunCommand("adb kill-server && adb start-server", false);
        }

        /// <summary>
        /// Body of the monitor thread. It sends host:track-devices, prefixed with its length as
        /// four hex digits, and after OKAY loops forever reading messages. Each message is a
        /// four-hex-digit length followed by that many bytes of device list, and each one replaces
        /// the device table. The loop ends only when a length read returns nothing. The thread then
        /// starts a new monitor unless the session is ending.
        /// </summary>
        private static void MonitorDevices()
        {
            byte[] receiveBuffer = new byte[1024];
            // Each new thread adds another subscription; the handler only sets a flag, so running
            // it several times has the same effect as running it once.
            SystemEvents.SessionEnding += new SessionEndingEventHandler(OnSessionEnding);

            // request APDS service
            StringBuilder request = new StringBuilder();
            // The prefix counts only the payload: "host:track-devices" has 18 characters, which is
            // 0x12, so the bytes sent are 0012host:track-devices.
            request.AppendFormat("{0:x4}", "host:track-devices".Length);
            request.Append("host:track-devices");
            myWriteLog(LOG_FILE_NAME, "request: " + request.ToString());

            // 5037 is the adb server's default port, reached over loopback.
            IPEndPoint ipAddress = new IPEndPoint(IPAddress.Loopback, 5037);
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // Connect to the remote endpoint.
                client.Connect(ipAddress);

                // encode from ASCII string to Byte array
                byte[] cmd = Encoding.ASCII.GetBytes(request.ToString());

                // send cmd
                int result = client.Send(cmd);
                if (0 >= result)
                {
                    myWriteLog(LOG_FILE_NAME, "Could not send request");
                }
                else
                {
                    // check the response
                    // + if it is a failure, adb send 'FAIL' + the 4-byte length + the failure reason
                    // + if it is a success, adb send 'OKAY'
                    int receive = client.Receive(receiveBuffer, 4, SocketFlags.None);
                    if (4 != receive)
                    {
                        myWriteLog(LOG_FILE_NAME, "Could not read request");
                    }
                    else
                    {
                        String response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);
                        myWriteLog(LOG_FILE_NAME, "server answer: " + response);

                        if ("OKAY" == response.Trim())
                        {
                            int origin;

                            while (true)
                            {
                                // Keeps the previous message's count so that a change can be
                                // detected once the table has been rebuilt.
                                origin = onlineDeviceNumber;
                                
                                // get the length of device list
                                receive = client.Receive(receiveBuffer, 4, SocketFlags.None);
                                // A zero-byte read means the server closed the connection.
                                if(0 >= receive)
                                {
                                    myWriteLog(LOG_FILE_NAME, "could not read length");
                                    isMonitoring = false;
                                    // The server has ended, and its devices are gone with it. A
                                    // restarted server that lists as many devices again is then
                                    // still seen as a change.
                                    devices.Clear();
                                    onlineDeviceNumber = 0;
                                    // The event fires here only if devices were online before the
                                    // server went away.
                                    if (origin != onlineDeviceNumber && null != AdbDeviceChanged)
                                    {
                                        myWriteLog(LOG_FILE_NAME, "fire AdbDeviceChanged event");
                                        AdbDeviceChanged(null, null);
                                    }
                                    break;
                                }
                                response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);

                                // this is a 4-byte hexadecimal string, with the length of the device list, one device entry per line
                                int length = Convert.ToInt32(response, 16);
                                myWriteLog(LOG_FILE_NAME, "length (hex): " + response + ", length (decimal): " + length);

                                // no cable connected, there would be nothing to receive
                                devices.Clear();
                                onlineDeviceNumber = 0;
                                if (0 < length)
                                {
                                    // get the device lost, i.e. [serial number][TAB][device status][LF], e.g. "327402394175736F94D3   offline\n04cbe050064d33f2   device\n"
                                    receive = client.Receive(receiveBuffer, length, SocketFlags.None);
                                    response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);
                                    // The trailing LF leaves an empty last piece, which the
                                    // two-field test below skips.
                                    string[] devicePair = response.Split(new char[] { '\n' });
                                    foreach (string pair in devicePair)
                                    {
                                        myWriteLog(LOG_FILE_NAME, pair.Trim());
                                        string[] p = pair.Split(new char[] { '\t' });
                                        // Only lines with exactly one TAB, giving a serial and a
                                        // state, are used; any other line is logged and ignored.
                                        if (2 == p.Length)
                                        {
                                            DeviceStates state;

                                            // first time to get this device
                                            if (!devices.TryGetValue(p[0], out state))
                                            {
                                                // Only the device state counts as online; offline
                                                // entries are stored without being counted.
                                                if ("device" == p[1])
                                                {
                                                    devices.Add(p[0], DeviceStates.device);
                                                    onlineDeviceNumber++;
                                                }
                                                else if ("offline" == p[1])
                                                {
                                                    devices.Add(p[0], DeviceStates.offline);
                                                }

                                                myWriteLog(LOG_FILE_NAME, "Add " + p[0] + " to devices, the state is " + p[1] + " " + origin + " -> " + onlineDeviceNumber);
                                            }
                                            // USB is not connected or reconnected
                                            else if(("device" == p[1] && DeviceStates.offline == state) || ("offline" == p[1] && DeviceStates.device == state))
                                            {
                                                // A serial whose state flipped between device and
                                                // offline triggers a full server restart, which also
                                                // ends the connection this loop reads from.
                                                myWriteLog(LOG_FILE_NAME, p[0] + " has different states");

                                                // Restart adb server!!
                                                KillServer();
                                            }
                                        }
                                    }
                                }

                                // Example: if the previous list held nothing and the new one holds
                                // one device line and one offline line, the count moves from 0 to
                                // 1 and the event fires. A list in which only offline entries
                                // change leaves the count alone and fires nothing.
                                if(origin != onlineDeviceNumber)
                                {
                                    myWriteLog(LOG_FILE_NAME, "online device number: " + origin + " -> " + onlineDeviceNumber);

                                    // raise event
                                    if (null != AdbDeviceChanged)
                                    {
                                        myWriteLog(LOG_FILE_NAME, "fire AdbDeviceChanged event");
                                        AdbDeviceChanged(null, null);
                                    }
                                }
                            }
                        }
                        else if ("FAIL" == response.Trim())
                        {
                            // The length and failure-reason values are encoded as hex, 4-byte long strings
                            receive = client.Receive(receiveBuffer, 4, SocketFlags.None);
                            if (0 >= receive)
                            {
                                myWriteLog(LOG_FILE_NAME, "could not read length");
                            }
                            else
                            {
                                response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);

                                // The failure reason is read up to the stated length and only
                                // logged.
                                int length = Convert.ToInt32(response, 16);
                                myWriteLog(LOG_FILE_NAME, "length (hex): " + response + ", length (decimal): " + length);

                                receive = client.Receive(receiveBuffer, length, SocketFlags.None);
                                response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);
                                myWriteLog(LOG_FILE_NAME, response);
                            }
                        }
                    }
                }

                client.Shutdown(SocketShutdown.Both);
                client.Close();

                // The list could not be read, as when adb ends: monitoring starts again, as after
                // a socket error.
                if (!isMonitoring)
                {
                    // Waits one second, pumping Windows messages, before trying again, and skips
                    // the restart once the session is ending.
                    mysleep(1000);
                    if (!isShuttingDown)
                    {
                        // StartMonitorDevice now sees isMonitoring false, starts the server if
                        // needed and launches a new thread; this thread then returns.
                        StartMonitorDevice();
                    }
                }
            }
            catch (ArgumentNullException ArgNullExp)
            {
                myWriteLog(LOG_FILE_NAME, "ArgumentNullException : " + ArgNullExp.ToString());
            }
            catch (SocketException SktExp)
            {
                // Cleared before the restart call, since StartMonitorDevice refuses to start while
                // the flag is set.
                isMonitoring = false;
                mysleep(1000);

                if (!isShuttingDown)
                {
                    myWriteLog(LOG_FILE_NAME, "SocketException : " + SktExp.ToString());

                    // If the USB is disconnected, adb kills himself
                    StartMonitorDevice();
                }
            }
            catch (Exception e)
            {
                myWriteLog(LOG_FILE_NAME, "Unexpected exception : " + e.ToString());
            }
        }

        /// <summary>
        /// Starts one background monitor thread, but only if none is marked running and the adb
        /// server can be started. As a background thread, it does not keep the process alive when
        /// the program exits.
        /// </summary>
        public static void StartMonitorDevice()
        {
            if (!isMonitoring)
            {
                if (TryStartServer())
                {
                    myWriteLog(LOG_FILE_NAME, "MonitorDevices() is going to start");
                    // The flag is set only after the server is running, and before the thread
                    // starts: a thread that fails at once clears it again, so that its own restart
                    // is not refused. If the server fails to start, a later call can try again.
                    isMonitoring = true;
                    // start the thread to receive APDS events
                    Thread thread = new Thread(new ThreadStart(MonitorDevices));
                    thread.IsBackground = true;
                    thread.Start();
                }                
            }
            else
            {
                myWriteLog(LOG_FILE_NAME, "monitoring has already started");
            }
        }

        /// <summary>
        /// Returns the serials whose recorded state is device, in the dictionary's enumeration
        /// order, in an array sized from onlineDeviceNumber. With no online devices it returns an
        /// empty array rather than null.
        /// </summary>
        public static string[] GetDevices()
        {
            int index = 0;
            string[] result = new string[onlineDeviceNumber];

            foreach (KeyValuePair<String, DeviceStates> d in devices)
            {
                if (DeviceStates.device == d.Value)
                {
                    result[index++] = d.Key;
                }
            }

            myWriteLog(LOG_FILE_NAME, MethodBase.GetCurrentMethod().Name + " done, number of devices: " + result.Length);
            return result;
        }

        /// <summary>
        /// Sends one host-serial forward or killforward request for serialNumber over a new adb
        /// connection and returns true only if the first reply is OKAY. Example: serial ABC with
        /// ports 60000 and 8080 gives host-serial:ABC:forward:tcp:60000;tcp:8080, which is 42
        /// characters and so is sent as 002a followed by that text. Exceptions are logged and
        /// return false.
        /// </summary>
        public static bool SetADBForward(ADBForwardAction action, string serialNumber, string localPort, string remotePort)
        {
            bool forwardStatus = false;

            byte[] receiveBuffer = new byte[1024];
            // An empty port string returns false before any connection is opened.
            if ("" == localPort  || "" == remotePort)
            {
                myWriteLog(LOG_FILE_NAME, "Error!! localPort/remotePort is null");
                return false;
            }
            
            // request APDS service
            string adbCmd = "";
            if(ADBForwardAction.Create == action)
            {
                adbCmd = "host-serial:" + serialNumber + ":forward:tcp:" + localPort + ";tcp:" + remotePort;
            }
            else if(ADBForwardAction.Kill == action)
            {
                adbCmd = "host-serial:" + serialNumber + ":killforward:tcp:" + localPort + ";tcp:" + remotePort;
            }
            else
            {
                // Reached only for a cast value other than the enum's two defined values.
                myWriteLog(LOG_FILE_NAME, "Error!! Unknow action.");
                return false;
            }

            StringBuilder request = new StringBuilder();
            request.AppendFormat("{0:x4}", adbCmd.Length);
            request.Append(adbCmd);
            myWriteLog(LOG_FILE_NAME, MethodBase.GetCurrentMethod().Name + ", request: " + request.ToString());

            IPEndPoint ipAddress = new IPEndPoint(IPAddress.Loopback, 5037);
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {                    
                // Connect to the remote endpoint.
                client.Connect(ipAddress);

                // encode from ASCII string to Byte array
                byte[] cmd = Encoding.ASCII.GetBytes(request.ToString());

                // send cmd
                int result = client.Send(cmd);
                if (0 >= result)
                {
                    myWriteLog(LOG_FILE_NAME, "Could not send request: " + adbCmd);
                    return false;
                }

                // check the response
                // + if it is a failure, adb send 'FAIL' + the 4-byte length + the failure-reason string
                // + if it is a success, adb send 'OKAY'
                int receive = client.Receive(receiveBuffer, 4, SocketFlags.None);
                if (4 != receive)
                {
                    myWriteLog(LOG_FILE_NAME, "Could not read request");
                    return false;
                }
                String response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);
                myWriteLog(LOG_FILE_NAME, "server answer: " + response);

                if ("OKAY" == response.Trim())
                {
                    forwardStatus = true;
                }
                else
                {
                    forwardStatus = false;
                }

                // check the response from port forwarding
                response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);
                // Reads whatever else the server sent, such as the length and reason after FAIL,
                // only to log it; if nothing arrives, the first four bytes remain the logged text.
                receive = client.Receive(receiveBuffer);
                if(0 < receive)
                {
                    response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);
                }
                myWriteLog(LOG_FILE_NAME, "response: " + response);

                client.Shutdown(SocketShutdown.Both);
                client.Close();

                // The socket is closed on this path; the exception paths fall through to return
                // false.
                return forwardStatus;                
            } 
            catch (ArgumentNullException ArgNullExp)
            {
                myWriteLog(LOG_FILE_NAME, "ArgumentNullException : " + ArgNullExp.ToString());
            }
            catch (SocketException SktExp)
            {
                myWriteLog(LOG_FILE_NAME, "SocketException : " + SktExp.ToString());
            }
            catch (Exception e)
            {
                myWriteLog(LOG_FILE_NAME, "Unexpected exception : " + e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Asks the device itself, over one adb connection. host:transport: first binds the
        /// connection to the device with serialNumber. A shell getprop request is then sent on the
        /// same connection, and the result is true only if the property output contains ENABLED. A
        /// failed send or read, a non-OKAY reply or an exception gives false.
        /// </summary>
        public static bool IsADBSupported(string serialNumber)
        {
            byte[] receiveBuffer = new byte[1024];
            String response = null;
            String adbCmd = null;

            IPEndPoint ipAddress = new IPEndPoint(IPAddress.Loopback, 5037);
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // Connect to the remote endpoint.
                client.Connect(ipAddress);

                // request Alririo Sync proprietary function status
                adbCmd = "host:transport:" + serialNumber;

                // request APDS service
                StringBuilder request = new StringBuilder();
                request.AppendFormat("{0:x4}", adbCmd.Length);
                request.Append(adbCmd);
                myWriteLog(LOG_FILE_NAME, "request: " + request.ToString());

                // encode from ASCII string to Byte array
                byte[] cmd = Encoding.ASCII.GetBytes(request.ToString());

                // send cmd
                int result = client.Send(cmd);
                if (0 >= result)
                {
                    myWriteLog(LOG_FILE_NAME, "Could not send request: " + adbCmd);
                    return false;
                }

                // check the response
                // + if it is a failure, adb send 'FAIL' + the 4-byte length + the failure-reason string
                // + if it is a success, adb send 'OKAY'
                int receive = client.Receive(receiveBuffer, 4, SocketFlags.None);
                if (4 != receive)
                {
                    myWriteLog(LOG_FILE_NAME, "Could not read request");
                    return false;
                }
                response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);
                myWriteLog(LOG_FILE_NAME, "server answer: " + response);

                // After OKAY the connection is bound to the device, so the next request goes to
                // the device rather than to the server.
                if ("OKAY" == response.Trim())
                {
                    // request
                    adbCmd = "shell:getprop alririo.sync.adb.mode";
                    // Empties the builder so the shell request gets its own length prefix.
                    request.Remove(0, request.Length);
                    request.AppendFormat("{0:x4}", adbCmd.Length);
                    request.Append(adbCmd);
                    myWriteLog(LOG_FILE_NAME, "IsADBSupported: " + request.ToString());

                    // encode from ASCII string to Byte array
                    cmd = Encoding.ASCII.GetBytes(request.ToString());

                    // send command
                    result = client.Send(cmd);
                    if (0 >= result)
                    {
                        myWriteLog(LOG_FILE_NAME, "Could not send request: " + adbCmd);
                        return false;
                    }

                    receive = client.Receive(receiveBuffer, 4, SocketFlags.None);
                    if (4 != receive)
                    {
                        myWriteLog(LOG_FILE_NAME, "Could not read request");
                        return false;
                    }
                    response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);
                    myWriteLog(LOG_FILE_NAME, "server answer: " + response);

                    if ("OKAY" == response.Trim())
                    {
                        // A single Receive takes whatever has arrived, up to 1024 bytes. The test
                        // uses Contains, so surrounding whitespace and line endings do not affect
                        // it.
                        receive = client.Receive(receiveBuffer);
                        response = Encoding.ASCII.GetString(receiveBuffer, 0, receive);
                        myWriteLog(LOG_FILE_NAME, "server answer: " + response.Trim());

                        client.Shutdown(SocketShutdown.Both);
                        client.Close();
                        return response.Contains("ENABLED");
                    }                    
                }
            }            
            catch (ArgumentNullException ArgNullExp)
            {
                myWriteLog(LOG_FILE_NAME, "ArgumentNullException : " + ArgNullExp.ToString());
            }
            catch (SocketException SktExp)
            {
                myWriteLog(LOG_FILE_NAME, "SocketException : " + SktExp.ToString());
            }
            catch (Exception e)
            {
                myWriteLog(LOG_FILE_NAME, "Unexpected exception : " + e.ToString());
            }
            // Reached on every path that has not already returned, including a non-OKAY reply.
            // Shutdown is called only on a connected socket, since it throws on one that is not
            // connected.
            if (client.Connected)
            {
                client.Shutdown(SocketShutdown.Both);
            }
            client.Close();
            return false;
        }

        /// <summary>
        /// Scans ports from start_number to end_number inclusive, skipping those in usedPorts, and
        /// runs netstat filtered by findstr for each one. An empty response means no line matched,
        /// so the port is added to usedPorts and returned as a string; null means none in the range
        /// qualified. findstr matches substrings, so :6000 also matches :60000, which can only make
        /// a port look busy, never free.
        /// </summary>
        private static string FindPort(int start_number, int end_number)
        {
            myWriteLog(LOG_FILE_NAME, "FindPort() by thread " + Thread.CurrentThread.ManagedThreadId);
            int i;
            string s, result = "";
            for (i = start_number; i <= end_number; i++)
            {
                if (!usedPorts.Contains(i))
                {
                    ADBParser.RunCommand("netstat -aon | findstr :" + i, true);
                    try
                    {
                        // fileName is the path RunCommand just chose; it may end in a tick count
                        // if the usual file was locked.
                        FileStream F = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                        StreamReader SR = new StreamReader(F);
                        s = SR.ReadToEnd();
                        if (s == "")
                        {
                            SR.Close();
                            F.Close();
                            myWriteLog(LOG_FILE_NAME, "find an available local port: " + i);
                            usedPorts.Add(i); // ADB could use this port soon.. but cannot need to wati so long.
                            result = i.ToString();
                            return result;
                        }
                        else
                        {
                            myWriteLog(LOG_FILE_NAME, "response: " + s.Trim());
                            SR.Close();
                            F.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed read skips this port, and the scan moves on to the next.
                        myWriteLog(LOG_FILE_NAME, e.ToString());
                    }
                }
                else
                {
                    myWriteLog(LOG_FILE_NAME, "FindLocalPort: " + i + " is already used by adb.");
                }
            }
            return null;
        }
        
        /// <summary>
        /// Looks for a free local port first in 60000–65535, then in 49152–59999, and only after
        /// that retests ports already handed out. Each candidate costs one cmd.exe and netstat
        /// launch, so a crowded range takes one process per port tried.
        /// </summary>
        public static string FindLocalPort()
        {
            myWriteLog(LOG_FILE_NAME, "FindLocalPort()");
            string s, result = FindPort(60000, 65535);
            if (result == null)
            {
                result = FindPort(49152, 59999);
                if (result == null)
                {
                    // Ports handed out earlier may have been released since, so each one is
                    // checked again with the same netstat test.
                    foreach (int p in usedPorts)
                    {
                        ADBParser.RunCommand("netstat -aon | findstr :" + p, true);
                        try
                        {
                            FileStream F = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                            StreamReader SR = new StreamReader(F);
                            result = SR.ReadToEnd();
                            if (result == "")
                            {
                                SR.Close();
                                F.Close();
                                myWriteLog(LOG_FILE_NAME, "find an available local port: " + p);
                                s = p.ToString();
                                return s;
                            }
                            else
                            {
                                myWriteLog(LOG_FILE_NAME, "response: " + result.Trim());
                                SR.Close();
                                F.Close();
                            }
                        }
                        catch (Exception e)
                        {
                            myWriteLog(LOG_FILE_NAME, MethodBase.GetCurrentMethod().Name + "exception: " + e.ToString());
                        }
                    }
                    myWriteLog(LOG_FILE_NAME, "cannot find any available local port");
                }
            }
            return result;
        }

        /// <summary>
        /// Only logoff and system shutdown set the flag, and nothing here clears it, so for the
        /// rest of the process the monitor no longer restarts itself.
        /// </summary>
        public static void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (e.Reason.Equals(SessionEndReasons.Logoff) || e.Reason.Equals(SessionEndReasons.SystemShutdown))
            {
                isShuttingDown = true;
                myWriteLog(LOG_FILE_NAME, MethodBase.GetCurrentMethod().Name + ", the PC is shutting down, isShuttingDown is " + isShuttingDown);
            }
        }

        /// <summary>
        /// Waits by polling the clock and calling Application.DoEvents on each pass, which keeps
        /// the CPU busy for the whole wait.
        /// </summary>
        private static void mysleep(int milliseconds)
        {
            DateTime start = DateTime.Now;
            while ((DateTime.Now - start).TotalMilliseconds < milliseconds)
            {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Every message goes to the log at DEBUG level; the fileName parameter names the log and
        /// is unrelated to the static response-file path.
        /// </summary>
        private static void myWriteLog(string fileName, string content)
        {
            Log.WriteLog(fileName, Level.DEBUG, content);
        }        
    }
}
