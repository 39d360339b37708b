// Stand-in for the Windows service control manager as the BraneVio service reaches it
// (System.ServiceProcess.ServiceController, which Mono leaves unimplemented). Built into
// BraneVio.exe only, where it takes the place of the framework's class (warning CS0436). Here a
// service is an assembly that mono-service runs: the service NAME is installed when
// HKLM\SYSTEM\CurrentControlSet\Services\NAME has the assembly's path as ImagePath, and it runs
// while mono-service's lock file, /tmp/<assembly file name>.lock, names a live process. Start
// runs "mono-service <ImagePath>" (removing a lock file that names no live process, which would
// stop it), Stop sends that process SIGTERM, on which mono-service stops the service and removes
// the lock file.
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    internal sealed class ServiceController
    {
        private readonly string _ServiceName;

        public ServiceController(string name)
        {
            _ServiceName = name;
        }

        private string ImagePath
        {
            get
            {
                string path = Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\" + _ServiceName, "ImagePath", null) as string;
                if (path == null)
                {
                    throw new InvalidOperationException("Service " + _ServiceName + " was not found on computer '.'.");
                }
                return path;
            }
        }

        private string LockFile
        {
            get { return "/tmp/" + Path.GetFileName(ImagePath) + ".lock"; }
        }

        /// <summary>The process that runs the service; 0 when it is stopped.</summary>
        private int ProcessId
        {
            get
            {
                int id;
                if (!File.Exists(LockFile) || !int.TryParse(File.ReadAllText(LockFile).Trim(), out id) || !Directory.Exists("/proc/" + id))
                {
                    return 0;
                }
                return id;
            }
        }

        public ServiceControllerStatus Status
        {
            get { return ProcessId == 0 ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running; }
        }

        public void Start()
        {
            if (ProcessId != 0)
            {
                throw new InvalidOperationException("Cannot start service " + _ServiceName + " on computer '.': it is running.");
            }
            // A lock file left by a service that died would keep mono-service from starting it.
            File.Delete(LockFile);
            Run("mono-service", "\"" + ImagePath + "\"");
        }

        public void Stop()
        {
            int id = ProcessId;
            if (id == 0)
            {
                throw new InvalidOperationException("Cannot stop service " + _ServiceName + " on computer '.': it is not started.");
            }
            Run("kill", id.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > end)
                {
                    throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(100);
            }
        }

        private static void Run(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }
    }
}
