/*
 * Asks the native export RunAppWithAdminPrivilege_ to launch TaskScheduler.exe from the
 * application's startup folder, with command-line options that add or run a named task. Each
 * public entry point either does the work on the calling thread (blockMode true) or passes the
 * task type to a new BackgroundWorker, whose DoWork handler calls the same blocking method. The
 * blocking methods build the exe path and the argument string, call the native wrapper, log its
 * result and return true. Callers reach the class through the lazily created instance from
 * GetInstance.
 */
namespace TaskScheduler
{
    using ObroLor;
    using Utilities;
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using TaskScheduler.Properties;

    public class EvreLinTaskHandler
    {
        private const string FOTA_EXE = "FOTA.exe";
        /// <summary>
        /// Created on the first GetInstance call and returned by every later call.
        /// </summary>
        private static EvreLinTaskHandler _instance;
        private const string TASK_SCHEDULER_EXE = "TaskScheduler.exe";

        /// <summary>
        /// Protected, so code outside the class and its subclasses must go through GetInstance.
        /// </summary>
        protected EvreLinTaskHandler()
        {
        }

        public static EvreLinTaskHandler GetInstance()
        {
            if (_instance == null)
            {
                _instance = new EvreLinTaskHandler();
            }
            return _instance;
        }

        public bool EnsureTaskAdded(bool blockMode)
        {
            return this.EnsureTaskAdded(blockMode, Definition.TASK_NAME_EVRELIN);
        }

        /// <summary>
        /// When blockMode is false, this returns true as soon as the worker starts, before the
        /// helper has run, so the result says nothing about success.
        /// </summary>
        public bool EnsureTaskAdded(bool blockMode, string type)
        {
            if (blockMode)
            {
                return this.EnsureTaskAddedBlockMode(type);
            }
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(this.bw_DoWorkEnsureTaskAdded);
            bw.RunWorkerAsync(type);
            return true;
        }

        protected void bw_DoWorkEnsureTaskAdded(object sender, DoWorkEventArgs e)
        {
            // e.Argument is the type given to RunWorkerAsync; an argument that is not a string
            // would arrive here as null.
            string type = e.Argument as string;
            this.EnsureTaskAddedBlockMode(type);
        }

        protected void bw_DoWorkRunTaskNow(object sender, DoWorkEventArgs e)
        {
            string type = e.Argument as string;
            this.RunTaskNowBlockMode(type);
        }

        protected bool EnsureTaskAddedBlockMode(string type)
        {
            StringBuilder exePath = new StringBuilder("");
            StringBuilder exeArg = new StringBuilder();
            // Example: with startup path C:\App the exe becomes C:\App\TaskScheduler.exe, and then
            // C:\\App\\TaskScheduler.exe once every backslash is doubled.
            exePath.Append(Application.StartupPath).Append(@"\").Append(TASK_SCHEDULER_EXE);
            exePath.Replace(@"\", @"\\");
            // FOTA sends "FOTA -a -p <FOTA.exe path>". EvreLin sends only "-a", so the helper uses
            // its default task name; other types send "<type> -a".
            if (Definition.TASK_NAME_FOTA == type)
            {
                exeArg.Append(Definition.TASK_NAME_FOTA).Append(" -a");
                StringBuilder fotaExePath = new StringBuilder();
                fotaExePath.Append(Application.StartupPath).Append(@"\").Append(FOTA_EXE);
                fotaExePath.Replace(@"\", @"\\");
                exeArg.Append(" -p ").Append(fotaExePath);
            }
            else
            {
                if (Definition.TASK_NAME_EVRELIN != type)
                {
                    exeArg.Append(type).Append(" ");
                }
                exeArg.Append("-a");
            }
            // ret is only written to the log; the method returns true whatever the helper returns.
            int ret = RunAppWithAdminPrivilege(exePath.ToString(), exeArg.ToString());
            Log.WriteLog("EvreLinTaskHandler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", RunAppWithAdminPrivilege with exe: " + exePath.ToString() + ", arg: " + exeArg.ToString() + ", ret: " + ret);
            return true;
        }

        public bool RunTaskNow(bool blockMode)
        {
            return this.RunTaskNow(blockMode, Definition.TASK_NAME_EVRELIN);
        }

        /// <summary>
        /// Same threading rule as EnsureTaskAdded: a non-blocking call returns true before the run
        /// request has been made.
        /// </summary>
        public bool RunTaskNow(bool blockMode, string type)
        {
            if (blockMode)
            {
                return this.RunTaskNowBlockMode(type);
            }
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(this.bw_DoWorkRunTaskNow);
            bw.RunWorkerAsync(type);
            return true;
        }

        protected bool RunTaskNowBlockMode(string type)
        {
            StringBuilder exePath = new StringBuilder("");
            StringBuilder exeArg = new StringBuilder();
            exePath.Append(Application.StartupPath).Append(@"\").Append(TASK_SCHEDULER_EXE);
            exePath.Replace(@"\", @"\\");
            // EvreLin is the helper's default, so its name is omitted. FOTA sends "FOTA -r",
            // EvreLin sends just "-r".
            if (Definition.TASK_NAME_EVRELIN != type)
            {
                exeArg.Append(type).Append(" ");
            }
            exeArg.Append("-r");
            int ret = RunAppWithAdminPrivilege(exePath.ToString(), exeArg.ToString());
            Log.WriteLog("EvreLinTaskHandler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", RunAppWithAdminPrivilege with exe: " + exePath.ToString() + ", arg: " + exeArg.ToString() + ", ret: " + ret);
            return true;
        }

        [DllImport("JingleIPCClientWrapper.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="RunAppWithAdminPrivilege_")]
        public static extern int RunAppWithAdminPrivilege_(string szExe, string szArg);
        /// <summary>
        /// Passes both strings unchanged to the native export and returns its integer result, with
        /// a trace before and after. If the first trace appears without the second, the native call
        /// did not return normally.
        /// </summary>
        public static int RunAppWithAdminPrivilege(string exe, string arg)
        {
            Log.WriteLog("FirewallWrapper", Level.Trace, "[RunAppWithAdminPrivilege_]: Trace Function exe: " + exe + ", arg: " + arg);
            int ret = RunAppWithAdminPrivilege_(exe, arg);
            Log.WriteLog("FirewallWrapper", Level.Trace, "[RunAppWithAdminPrivilege_]: Trace Function exe, arg OK");
            return ret;
        }
    }
}
