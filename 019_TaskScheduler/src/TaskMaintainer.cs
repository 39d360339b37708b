/*
 * Creates, finds, deletes and starts one named task in the root folder of the Windows Task
 * Scheduler, through the TaskService of the Microsoft.Win32.TaskScheduler library. The task name
 * is fixed at construction. Construction also records whether the process runs as an
 * Administrator, and that flag decides which account the new task runs under and how it is
 * registered. The caller sets the action path, the argument and the Is* flags through the
 * properties, then calls DeleteTask, CheckTaskExist, AddTask or RunTask; each of these rejects an
 * empty name and logs its outcome. A new task fires hourly and launches one program.
 */
namespace TaskScheduler
{
    using ObroLor;
    using Utilities;
    using ObroLor.StringTable;
    using Microsoft.Win32.TaskScheduler;
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;

    internal class TaskMaintainer
    {
        private bool _addTask;
        private bool _deleteTask;
        /// <summary>
        /// Set once in the constructor; it chooses between a SYSTEM task registered as a service
        /// account and a task for the current user.
        /// </summary>
        private bool _isAdmin;
        private bool _runTask;
        private string _taskActionArgument;
        private string _taskActionPath;
        private string _taskActionWorkdir;
        private string _taskName;
        /// <summary>
        /// One connection, reused by every lookup, registration, deletion and run.
        /// </summary>
        private TaskService _taskService;

        /// <summary>
        /// Every operation uses the name given here; TaskService() connects to the local scheduler
        /// as the current user.
        /// </summary>
        public TaskMaintainer(string taskName)
        {
            this._taskName = taskName;
            this._taskService = new TaskService();
            AppDomain currentThreadDomain = Thread.GetDomain();
            // Without the WindowsPrincipal policy, CurrentPrincipal would be a generic principal:
            // the as-cast would give null and IsInRole would throw.
            currentThreadDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            WindowsPrincipal principal = Thread.CurrentPrincipal as WindowsPrincipal;
            // Role membership follows the process token, so under UAC an administrator whose
            // process is not elevated reads as false.
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                this._isAdmin = true;
            }
            Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", _isAdmin? " + this._isAdmin);
        }

        public void AddTask()
        {
            // An empty name is only logged; no task is created.
            if (string.IsNullOrEmpty(this._taskName))
            {
                Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", invalid taskName: " + this._taskName);
            }
            else
            {
                bool ret = this.AddTaskByName(this._taskName);
                Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", taskName: " + this._taskName + ", ret: " + ret);
            }
        }

        /// <summary>
        /// Builds the definition step by step and logs each setting's old and new value. Every
        /// setting sits in its own try, so one failure is logged and the rest are still applied.
        /// The method returns true in every case; a failure in creating or registering the task
        /// only reaches the log.
        /// </summary>
        private bool AddTaskByName(string taskName)
        {
            try
            {
                string description;
                string str2;
                StringBuilder sb = new StringBuilder();
                // NewTask gives a blank definition with the library's default settings, whose
                // starting values are logged below before each change.
                TaskDefinition td = this._taskService.NewTask();
                // A name other than the three known ones still gets a task, but with no
                // description and an empty author.
                if (taskName == Definition.TASK_NAME_EVRELIN)
                {
                    description = string.Format(ObroLorStringTable.TaskScheduler_TasiMaintainer_TaskDescription_AlririoApp, ObroLorStringTable.TaskScheduler_TasiMaintainer_TaskAuthor_EvreLin);
                    td.RegistrationInfo.Description = description;
                }
                else if (taskName == Definition.TASK_NAME_ACERPIM)
                {
                    str2 = string.Format(ObroLorStringTable.TaskScheduler_TasiMaintainer_TaskDescription_AlririoApp, ObroLorStringTable.TaskScheduler_TasiMaintainer_TaskAuthor_AlririoPIM);
                    td.RegistrationInfo.Description = str2;
                }
                else if (taskName == Definition.TASK_NAME_FOTA)
                {
                    td.RegistrationInfo.Description = ObroLorStringTable.TaskScheduler_TasiMaintainer_TaskDescription_FOTA;
                }
                else
                {
                    sb.Append("invalid task request, do not set RegistrationInfo.Description, taskName: " + taskName);
                }
                td.Triggers.Add(this.GetTriggerTime());
                // ActionPath and ActionArgument must be set before AddTask; the working directory
                // stays null unless ActionWorkdir was set.
                td.Actions.Add(new ExecAction(this._taskActionPath, this._taskActionArgument, this._taskActionWorkdir));
                sb.Append(string.Concat(new object[] { "set action, path: ", this._taskActionPath, ", argument: ", this._taskActionArgument, ", workdir: ", this._taskActionWorkdir, "\r\n" }));
                sb.Append("set td.RegistrationInfo.Author from " + td.RegistrationInfo.Author);
                try
                {
                    if (taskName == Definition.TASK_NAME_EVRELIN)
                    {
                        td.RegistrationInfo.Author = ObroLorStringTable.TaskScheduler_TasiMaintainer_TaskAuthor_EvreLin;
                    }
                    else if (taskName == Definition.TASK_NAME_ACERPIM)
                    {
                        td.RegistrationInfo.Author = ObroLorStringTable.TaskScheduler_TasiMaintainer_TaskAuthor_AlririoPIM;
                    }
                    else if (taskName == Definition.TASK_NAME_FOTA)
                    {
                        td.RegistrationInfo.Author = ObroLorStringTable.TaskScheduler_TasiMaintainer_TaskAuthor_FOTA;
                    }
                    else
                    {
                        td.RegistrationInfo.Author = string.Empty;
                    }
                    sb.Append(" to " + td.RegistrationInfo.Author + "\r\n");
                }
                catch (Exception ex)
                {
                    sb.Append(" but get " + ex.Message + "\r\n");
                }
                sb.Append("set Principal ");
                try
                {
                    StringBuilder user = new StringBuilder();
                    if (this._isAdmin)
                    {
                        td.Principal.UserId = @"NT AUTHORITY\SYSTEM";
                    }
                    else
                    {
                        user.Append(Environment.UserDomainName);
                        if (user.Length > 0)
                        {
                            user.Append(@"\");
                        }
                        user.Append(Environment.UserName);
                        td.Principal.UserId = user.ToString();
                    }
                    // The admin registration below passes ServiceAccount as its logon type, while
                    // the non-admin registration uses the overload without one.
                    td.Principal.LogonType = TaskLogonType.InteractiveToken;
                    sb.Append(string.Concat(new object[] { " to user: ", td.Principal.UserId, ", and logon type: ", td.Principal.LogonType.ToString("G"), "\r\n" }));
                }
                catch (Exception exception2)
                {
                    sb.Append(" but get " + exception2.Message + "\r\n");
                }
                sb.Append("set DisallowStartIfOnBatteries from " + td.Settings.DisallowStartIfOnBatteries);
                try
                {
                    // false lets the task start on battery power, and the next setting keeps it
                    // running when the machine switches to battery.
                    td.Settings.DisallowStartIfOnBatteries = false;
                    sb.Append(" to " + td.Settings.DisallowStartIfOnBatteries + "\r\n");
                }
                catch (Exception exception3)
                {
                    sb.Append(" but get " + exception3.Message + "\r\n");
                }
                sb.Append("set StopIfGoingOnBatteries from " + td.Settings.StopIfGoingOnBatteries);
                try
                {
                    td.Settings.StopIfGoingOnBatteries = false;
                    sb.Append(" to " + td.Settings.StopIfGoingOnBatteries + "\r\n");
                }
                catch (Exception exception4)
                {
                    sb.Append(" but get " + exception4.Message + "\r\n");
                }
                sb.Append("set Enabled from " + td.Settings.Enabled);
                try
                {
                    td.Settings.Enabled = true;
                    sb.Append(" to " + td.Settings.Enabled + "\r\n");
                }
                catch (Exception exception5)
                {
                    sb.Append(" but get " + exception5.Message + "\r\n");
                }
                sb.Append("set MultipleInstances from " + td.Settings.MultipleInstances.ToString("G"));
                try
                {
                    // IgnoreNew: if the trigger fires while an instance is still running, no
                    // second copy starts.
                    td.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
                    sb.Append(" to " + td.Settings.MultipleInstances.ToString("G") + "\r\n");
                }
                catch (Exception exception6)
                {
                    sb.Append(" but get " + exception6.Message + "\r\n");
                }
                sb.Append("set ExecutionTimeLimit from " + td.Settings.ExecutionTimeLimit);
                try
                {
                    // TimeSpan(1,0,0,0) is one day; the scheduler stops a run still going after
                    // that.
                    td.Settings.ExecutionTimeLimit = new TimeSpan(1, 0, 0, 0);
                    sb.Append(" to " + td.Settings.ExecutionTimeLimit + "\r\n");
                }
                catch (Exception exception7)
                {
                    sb.Append(" but get " + exception7.Message + "\r\n");
                }
                Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", task properties:\r\n" + sb.ToString());
                if (this._isAdmin)
                {
                    // CreateOrUpdate replaces any task of the same name, and ServiceAccount logon
                    // with no user or password suits the SYSTEM account set above.
                    this._taskService.RootFolder.RegisterTaskDefinition(this._taskName, td, TaskCreation.CreateOrUpdate, null, null, TaskLogonType.ServiceAccount, null);
                }
                else
                {
                    // The two-argument overload uses the library's default creation and logon
                    // settings.
                    this._taskService.RootFolder.RegisterTaskDefinition(this._taskName, td);
                }
                Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", Successfully");
            }
            catch (Exception ex)
            {
                Log.WriteLog("TaskScheduler", Level.Debug, string.Concat(new object[] { MethodBase.GetCurrentMethod().Name, ", Exception: ", ex.Message, "\r\nStackTrace: ", ex.StackTrace, "\r\nInnerException: ", (ex.InnerException != null) ? ex.InnerException.Message : "", "\r\nInnerStackTrace: ", (ex.InnerException != null) ? ex.InnerException.StackTrace : "" }));
            }
            return true;
        }

        /// <summary>
        /// Returns false for an empty name without touching the scheduler.
        /// </summary>
        public bool CheckTaskExist()
        {
            if (string.IsNullOrEmpty(this._taskName))
            {
                Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", invalid taskName: " + this._taskName);
                return false;
            }
            bool ret = this.CheckTaskExistByName(this._taskName);
            Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", taskName: " + this._taskName + ", ret: " + ret);
            return ret;
        }

        /// <summary>
        /// A linear scan of the root folder only, compared with case-sensitive ==, so tasks in
        /// subfolders are not found.
        /// </summary>
        private bool CheckTaskExistByName(string taskName)
        {
            if (this._taskService.RootFolder.Tasks.Count > 0)
            {
                foreach (Microsoft.Win32.TaskScheduler.Task t in this._taskService.RootFolder.Tasks)
                {
                    if (taskName == t.Name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void DeleteTask()
        {
            if (string.IsNullOrEmpty(this._taskName))
            {
                Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", invalid taskName: " + this._taskName);
            }
            else
            {
                bool ret = this.DeleteTaskByName(this._taskName);
                Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", taskName: " + this._taskName + ", ret: " + ret);
            }
        }

        /// <summary>
        /// Returns true both after a deletion and when no task has that name, and false only when
        /// deletion throws. Only the first match is deleted, and the method returns at once, so the
        /// collection being enumerated is not read again after the change.
        /// </summary>
        private bool DeleteTaskByName(string taskName)
        {
            if (this._taskService.RootFolder.Tasks.Count > 0)
            {
                foreach (Microsoft.Win32.TaskScheduler.Task t in this._taskService.RootFolder.Tasks)
                {
                    if (taskName == t.Name)
                    {
                        try
                        {
                            // Reading the version touches the task's definition, so a failure
                            // there also lands in the catch and skips the deletion.
                            Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", taskName: " + taskName + ", taskVersion: " + t.Definition.RegistrationInfo.Version);
                            this._taskService.RootFolder.DeleteTask(t.Name);
                        }
                        catch (Exception exception)
                        {
                            Log.WriteLog("TaskScheduler", Level.Debug, string.Concat(new object[] { MethodBase.GetCurrentMethod().Name, ", Exception: ", exception.Message, "\r\nStackTrace: ", exception.StackTrace, "\r\nInnerException: ", (exception.InnerException != null) ? exception.InnerException.Message : "", "\r\nInnerStackTrace: ", (exception.InnerException != null) ? exception.InnerException.StackTrace : "" }));
                            return false;
                        }
                        return true;
                    }
                }
            }
            Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", taskName: " + taskName + " not exist");
            return true;
        }

        private Trigger GetTriggerTime()
        {
            // Fires every day and repeats every hour for 24 hours, so the task runs about once an
            // hour around the clock; no start boundary is set here.
            Trigger t = new DailyTrigger { DaysInterval = 1 };
            t.Repetition.Duration = new TimeSpan(24, 0, 0);
            t.Repetition.Interval = new TimeSpan(1, 0, 0);
            Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", " + t);
            return t;
        }

        public void RunTask()
        {
            if (string.IsNullOrEmpty(this._taskName))
            {
                Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", invalid taskName: " + this._taskName);
            }
            else
            {
                // The result reaches only the log; RunTask returns nothing, so Program cannot tell
                // whether the run started.
                bool ret = this.RunTaskByName(this._taskName);
                Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", taskName: " + this._taskName + ", ret: " + ret);
            }
        }

        /// <summary>
        /// Unlike DeleteTaskByName, this returns false for a missing task. Run(null) starts the
        /// task with no parameters, and the "Run ends" entry is logged as soon as that call
        /// returns.
        /// </summary>
        private bool RunTaskByName(string taskName)
        {
            if (this._taskService.RootFolder.Tasks.Count > 0)
            {
                foreach (Microsoft.Win32.TaskScheduler.Task t in this._taskService.RootFolder.Tasks)
                {
                    if (taskName == t.Name)
                    {
                        try
                        {
                            // A failure while reading the definition here also skips the run and
                            // returns false.
                            Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", taskName: " + taskName + ", taskVersion: " + t.Definition.RegistrationInfo.Version + ", Run starts!!");
                            t.Run(null);
                            Log.WriteLog("TaskScheduler", Level.Debug, MethodBase.GetCurrentMethod().Name + ", taskName: " + taskName + ", taskVersion: " + t.Definition.RegistrationInfo.Version + ", Run ends!!");
                        }
                        catch (Exception exception)
                        {
                            Log.WriteLog("TaskScheduler", Level.Debug, string.Concat(new object[] { MethodBase.GetCurrentMethod().Name, ", Exception: ", exception.Message, "\r\nStackTrace: ", exception.StackTrace, "\r\nInnerException: ", (exception.InnerException != null) ? exception.InnerException.Message : "", "\r\nInnerStackTrace: ", (exception.InnerException != null) ? exception.InnerException.StackTrace : "" }));
                            return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Passed as the action's argument string; Program leaves it null for FOTA, so that task
        /// launches its program with no arguments.
        /// </summary>
        public string ActionArgument
        {
            get
            {
                return this._taskActionArgument;
            }
            set
            {
                this._taskActionArgument = value;
            }
        }

        /// <summary>
        /// Must be set before AddTask; Program fills it from -p or from the default path.
        /// </summary>
        public string ActionPath
        {
            get
            {
                return this._taskActionPath;
            }
            set
            {
                this._taskActionPath = value;
            }
        }

        /// <summary>
        /// Passed to ExecAction as the working directory; null when never set.
        /// </summary>
        public string ActionWorkdir
        {
            get
            {
                return this._taskActionWorkdir;
            }
            set
            {
                this._taskActionWorkdir = value;
            }
        }

        /// <summary>
        /// Program reads these three flags to decide which operations to call; the operations
        /// themselves do not check them.
        /// </summary>
        public bool IsAddTask
        {
            get
            {
                return this._addTask;
            }
            set
            {
                this._addTask = value;
            }
        }

        public bool IsDeleteTask
        {
            get
            {
                return this._deleteTask;
            }
            set
            {
                this._deleteTask = value;
            }
        }

        public bool IsRunTask
        {
            get
            {
                return this._runTask;
            }
            set
            {
                this._runTask = value;
            }
        }
    }
}
