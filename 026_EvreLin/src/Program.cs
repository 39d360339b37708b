using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

using Utilities;

namespace EvreLin
{
  /// <summary>
  /// Deriving from MarshalByRefObject gives the client a proxy, so ShowMainWindow runs inside the
  /// first copy's process.
  /// </summary>
  public class RemoteObject : MarshalByRefObject
  {
    public void ShowMainWindow(object sender, EventArgs e)
    {
      // Calls that arrive before the main window finishes initializing are dropped without notice.
      if (!MainWindow.IsInitDone)
      {
        return;
      }

      // When called on a thread that does not own the window handle, BeginInvoke runs this method
      // again on the UI thread without making the remote caller wait.
      if (MainWindow.GetInstance().InvokeRequired)
        MainWindow.GetInstance().BeginInvoke(new EventHandler(ShowMainWindow), new object[] { sender, e });
      else
      {
        
        MainWindow.GetInstance().ShowTarget.Visible = true;
        MainWindow.GetInstance().ShowTarget.Show();
        // Setting TopMost true and then false lifts the window above the others without leaving it
        // always on top.
        MainWindow.GetInstance().ShowTarget.TopMost = true;
        MainWindow.GetInstance().ShowTarget.BringToFront();
        MainWindow.GetInstance().ShowTarget.TopMost = false;
        MainWindow.GetInstance().ShowTarget.WindowState = FormWindowState.Normal;
        MainWindow.GetInstance().ShowTarget.FormBorderStyle = FormBorderStyle.FixedSingle;
      }
    }
   }

  static class Program
  {
    const int SW_RESTORE = 9;
    [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "IsIconic")]
    public static extern bool IsIconic(System.IntPtr hWnd);
    [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
    public static extern bool ShowWindowAsync(System.IntPtr hWnd, int nCmdShow);
    [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
    public static extern bool SetForegroundWindow(System.IntPtr hWnd);

    /// <summary>
    /// Kept in a static field so the mutex stays referenced, and owned, for the life of the
    /// process.
    /// </summary>
    static Mutex s_Mutex;



    
    [STAThread]
    static void Main(string[] argv)
    {
      try
      {
        Program.MainUnSafe(argv);
      }

      catch (Exception ex)
      {
        // Logged at INFO level with the message, the stack trace and the inner exception. The
        // exception is not rethrown.
        Log.WriteLog("MainWindow",
          Level.INFO,
          MethodInfo.GetCurrentMethod().Name +
          ", Exception: " + ex.Message +
          "\r\nStackTrace: " + ex.StackTrace +
          "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") +
          "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
      }

      
    }
    
    static void MainUnSafe(string[] argv)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      // Guest runners get a warning dialog and the program stops.
      if(ApplicationChecker.RUNNER_ROLE.GUEST == ApplicationChecker.GetRunnerRole())
      {
        string title = string.Format(StringTable.EvreLin_EvreLin_RoleNotSupportIsGuest, StringTable.EvreLin_MainWindow_ApplicationName);
        UIControls.ErrorDialog.ShowDialog(title, StringTable.EvreLin_MainWindow_ApplicationName, UIControls.ErrorIcon.Warning);
        return;
      }

      OperatingSystem os = Environment.OSVersion;
      // On OS version 5.1, only an admin runner may continue.
      if ( os.Version.Major == 5 && os.Version.Minor == 1 && 
           ApplicationChecker.RUNNER_ROLE.ADMIN != ApplicationChecker.GetRunnerRole())
      {
        string title = string.Format(StringTable.EvreLin_EvreLin_RoleNotSupportIsNotAdmin, StringTable.EvreLin_MainWindow_ApplicationName);
        UIControls.ErrorDialog.ShowDialog(title, StringTable.EvreLin_MainWindow_ApplicationName, UIControls.ErrorIcon.Warning);
        return;
      }
      
      // initiallyOwned is granted only if no other process holds the mutex. The owning thread then
      // passes WaitOne(0) recursively, while a second copy gets false at once.
      s_Mutex = new System.Threading.Mutex(true, "EvreLinMutex");
      // Under Mono a named mutex is private to its process, so every copy takes it: there each
      // copy asks over IPC, and the one that no copy answers goes on as the first.
      bool isMono = Type.GetType("Mono.Runtime") != null;
      if (!s_Mutex.WaitOne(0, false) || isMono)
      {
        
        IpcClientChannel clientChannel = new IpcClientChannel();
        ChannelServices.RegisterChannel(clientChannel, false);
 
        // Activator.GetObject builds a proxy without contacting the server, so the null check does
        // not show whether a first copy is running.
        RemoteObject Obj = (RemoteObject)Activator.GetObject(typeof(EvreLin.RemoteObject), "ipc://EvreLin/RemoteObject");
        if (Obj == null)
        {
          System.Console.WriteLine("could not locate server");
          return;
        }
 
        // A failed connection shows up only here and is ignored. The second copy exits either way,
        // except under Mono, where no answer means that there is no first copy.
        try
        {
          Obj.ShowMainWindow(null, null);
        }catch(Exception )
        {
          // Mono names the client and the server channel alike: the client leaves first.
          if (isMono) { ChannelServices.UnregisterChannel(clientChannel); goto FirstCopy; }
        }
        
        return;
      } 
      
      // Under Mono, the catch above jumps here after dropping the client channel.
      FirstCopy:
      try{
      Hashtable channelProperties = new Hashtable();
      channelProperties["portName"] = "EvreLin";
      channelProperties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
      channelProperties["exclusiveAddressUse"] = true;
      IpcServerChannel serverChannel = new IpcServerChannel(channelProperties, null);
      ChannelServices.RegisterChannel(serverChannel, false);
      // SingleCall creates a new RemoteObject for each incoming call, so the object holds no state
      // between calls.
      RemotingConfiguration.RegisterWellKnownServiceType
               (typeof(RemoteObject),
               "RemoteObject", WellKnownObjectMode.SingleCall);
      }
      catch (Exception)
      {
        // Any failure while creating or registering the server shows a warning and ends startup.
        System.Windows.Forms.MessageBox.Show(StringTable.EvreLin_EvreLin_SingleUserWarning);
        return;
      }

      bool bIsAutoStartup = false;
      foreach (string arg in argv)
      {
        // Only the exact, case-sensitive "/autostartup" is recognized; other arguments are
        // ignored.
        switch (arg)     
        {                 
          case "/autostartup":            
            bIsAutoStartup = true;         
            break;         
        }     
      }

      try
      {
        string sProdName = "EvreLin";
        string sLiveUpdateLauncherName = sProdName + "LiveUpdateLauncher.exe";
        var processes = System.Diagnostics.Process.GetProcessesByName(sLiveUpdateLauncherName.Replace(".exe", ""));
        if (processes.Length > 0)
        {
          // If a launcher is running, this waits 2 seconds and checks again. A launcher still
          // running ends startup so the update can finish.
          System.Threading.Thread.Sleep(2000);
          processes = System.Diagnostics.Process.GetProcessesByName(sLiveUpdateLauncherName.Replace(".exe", ""));
          if (processes.Length > 0)
          {
            Log.WriteLog("MainWindow", Level.INFO, sLiveUpdateLauncherName + " is running.Please wait update install complete...");
            return;
          }
        }

        //檢查是否有需要安裝的更新檔
        Log.WriteLog("MainWindow", Level.INFO, "Check update...");
        string sPath = ObroLor.InstallUpdate.CheckUpdateReadyFilePath(sProdName);
        // The result is split on commas with empty parts removed: part 0 is the zip path and part
        // 1 the product path. With fewer than two parts, indexing throws, the outer catch logs it,
        // and startup goes on.
        string sZipPath = sPath.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)[0];
        string sProdPath = sPath.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)[1];

        if (sZipPath != "" && sProdPath != "")
        { 
          Log.WriteLog("MainWindow",
            Level.INFO,
            "Prepare to install update");

          try
          {
            File.Copy(Application.StartupPath + "\\" + sProdName + "LiveUpdate.exe", Path.GetDirectoryName(sProdPath) + "\\" + sLiveUpdateLauncherName, true);
            // CurrentCulture.Parent is the neutral culture, for example en for en-US, so the
            // resources go into a folder of that name beside the product path.
            Directory.CreateDirectory(Path.GetDirectoryName(sProdPath) + "\\" + Application.CurrentCulture.Parent.Name);
            File.Copy(Application.StartupPath + "\\" + Application.CurrentCulture.Parent.Name + "\\" + sProdName + "LiveUpdate.resources.dll", Path.GetDirectoryName(sProdPath) + "\\" + Application.CurrentCulture.Parent.Name + "\\" + sProdName + "LiveUpdate.resources.dll", true);
          }
          catch 
          {
            // A failed copy is only logged; the launcher is still started from the product folder.
            Log.WriteLog("MainWindow",
              Level.INFO,
              "Copy file fail.CurrentCulture = " + Application.CurrentCulture.Parent.Name);
          }

          System.Diagnostics.Process oProcess = new System.Diagnostics.Process();
          oProcess.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(sProdPath), sLiveUpdateLauncherName);
          // Arguments: product name, -install, quoted zip path, quoted product path, quoted path of
          // this executable.
          oProcess.StartInfo.Arguments = sProdName + " -install \"" + sZipPath + "\" \"" + sProdPath + "\" \"" + Application.ExecutablePath + "\"";
          oProcess.Start();

          // This process exits after starting the launcher, which receives this executable's path
          // as its last argument.
          return;

        }
        else
        {
          Log.WriteLog("MainWindow",
            Level.INFO,
            "No update to install");
        }
      }
      catch (Exception ex )
      {
        Log.WriteLog("MainWindow",
            Level.INFO,
            "Check update ready file path fail" + ex.Message);
      }

      // The splash screen is shown only for a manual start.
      if (!bIsAutoStartup)
      {
        SplashScreen.ShowSplashScreen();
        Application.DoEvents();
      }
      TaskScheduler.EvreLinTaskHandler taskHandler = TaskScheduler.EvreLinTaskHandler.GetInstance();
      taskHandler.EnsureTaskAdded(false, "EvreLin");
      taskHandler.EnsureTaskAdded(false, "FOTA");
      
      MainWindow mainWindow = MainWindow.GetInstance(bIsAutoStartup);

      if (bIsAutoStartup)
      {
        Log.WriteLog("MainWindow",
          Level.INFO,
          "Application.Run with no arguments");

        if (!mainWindow.IsHandleCreated)
        {
          // Reading Handle creates the window handle without showing the form. RemoteObject's
          // InvokeRequired and BeginInvoke depend on that handle when no form is shown.
          IntPtr handle = mainWindow.Handle;
        }

        if (!mainWindow.ShowTarget.IsHandleCreated)
        {
          IntPtr handle = mainWindow.ShowTarget.Handle;
        }

        // With no form, the message loop keeps running with nothing visible until Application.Exit
        // is called.
        Application.Run();
      }
      else
      {
        Log.WriteLog("MainWindow",
          Level.INFO,
          "Application.Run with form: " + mainWindow.ShowTarget.ToString());
        // The message loop ends when ShowTarget closes.
        Application.Run(mainWindow.ShowTarget);
      }
    }
  }
}
