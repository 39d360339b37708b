namespace TaskScheduler
{
    using ObroLor;
    using Utilities;
    using Microsoft.Win32.TaskScheduler;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Command-line helper that deletes, adds or runs one scheduled task, in that order.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                // With no arguments, usage is printed and the scheduler is never touched.
                if (0 == args.Length)
                {
                    StringBuilder usage = new StringBuilder();
                    StringBuilder desc = new StringBuilder();
                    usage.Append("Usage: ").Append(Application.ProductName);
                    usage.Append(" [EvreLin|AlririoPIM|FOTA]");
                    desc.Append("\tEvreLin|AlririoPIM|FOTA\tSpecify the Task Name, if not set, default type is ").Append(Definition.TASK_NAME_EVRELIN).Append("\r\n");
                    usage.Append(" [-d]");
                    desc.Append("\t-d\tDelete task with specified Task Name\r\n");
                    usage.Append(" [-a [-p PATH]]");
                    desc.Append("\t-a\tAdd task with specified Task Name and run default app: ").Append(Definition.TASK_ACTION_PATH).Append(" with Task Name as argument\r\n");
                    desc.Append("\t-a -p\tAdd task with specified Task Name and specified StartUp Path\r\n");
                    usage.Append(" [-r]");
                    desc.Append("\t-r\tRun task immediately with specified Task Name\r\n");
                    Console.WriteLine(usage);
                    Console.WriteLine(desc);
                }
                else
                {
                    string defaultTaskName = null;
                    string defaultTaskArgument = null;
                    string defaultTaskActionPath = null;
                    string firstArg = args[0];
                    // EvreLin and AlririoPIM launch ObroLor.exe with the task
                    // name as its argument. FOTA launches FOTA.exe with no argument.
                    if (firstArg == Definition.TASK_NAME_EVRELIN || firstArg == Definition.TASK_NAME_ACERPIM)
                    {
                        defaultTaskName = firstArg;
                        defaultTaskArgument = firstArg;
                        defaultTaskActionPath = Application.StartupPath + @"\" + Definition.TASK_ACTION_PATH;
                    }
                    else if (firstArg == Definition.TASK_NAME_FOTA)
                    {
                        defaultTaskName = firstArg;
                        defaultTaskActionPath = Application.StartupPath + @"\" + Definition.TASK_FOTA_ACTION_PATH;
                    }
                    // Any other first argument, such as "-a", selects EvreLin and is still
                    // read as an option, because the loop starts at index 0.
                    if (null == defaultTaskName)
                    {
                        defaultTaskName = Definition.TASK_NAME_EVRELIN;
                        defaultTaskArgument = Definition.TASK_NAME_EVRELIN;
                        defaultTaskActionPath = Application.StartupPath + @"\" + Definition.TASK_ACTION_PATH;
                    }
                    TaskMaintainer tm = new TaskMaintainer(defaultTaskName);
                    // A task-name argument matches no option and is skipped here.
                    for (int i = 0; i < args.Length; i++)
                    {
                        string str;
                        if ((str = args[i]) != null)
                        {
                            StringBuilder path;
                            if (str != "-a")
                            {
                                if (str == "-d")
                                {
                                    tm.IsDeleteTask = true;
                                }
                                else if (str == "-r")
                                {
                                    tm.IsRunTask = true;
                                }
                            }
                            else
                            {
                                tm.IsAddTask = true;
                                // Needs at least one argument after -p. For "-a -p" with nothing
                                // following, -p is skipped as an unknown option and the default
                                // path is used.
                                if (((args.Length > (i + 2)) && (args[i + 1] == "-p")))
                                {
                                    path = new StringBuilder();
                                    // Rejoins a path split at spaces, stopping at the next
                                    // argument that begins with '-'. Example: "FOTA -a -p
                                    // C:\Program Files\App\FOTA.exe -r" gives "C:\Program
                                    // Files\App\FOTA.exe", and -r is still read. Runs of spaces
                                    // become one space.
                                    for (i += 2; (i < args.Length) && !args[i].StartsWith("-"); i++)
                                    {
                                        path.Append(args[i]).Append(" ");
                                    }
                                    tm.ActionPath = path.ToString().Trim();
                                    // Steps back so the loop's i++ lands on the option that ended
                                    // the path.
                                    i--;
                                }
                            }
                        }
                    }
                    // Delete runs before add so "-d -a" recreates the task. Without -d, an
                    // existing task is left untouched by -a.
                    if (tm.IsDeleteTask)
                    {
                        tm.DeleteTask();
                    }
                    if (tm.IsAddTask && !tm.CheckTaskExist())
                    {
                        // -p replaces only the executable. The argument is still the default,
                        // which is null for FOTA.
                        if (string.IsNullOrEmpty(tm.ActionPath))
                        {
                            tm.ActionPath = defaultTaskActionPath;
                        }
                        tm.ActionArgument = defaultTaskArgument;
                        tm.AddTask();
                    }
                    if (tm.IsRunTask)
                    {
                        tm.RunTask();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. Main returns normally, so the exit code is 0.
                Log.WriteLog("TaskScheduler", Level.Debug, string.Concat(new object[] { MethodBase.GetCurrentMethod().Name, ", Exception: ", ex.Message, "\r\nStackTrace: ", ex.StackTrace, "\r\nInnerException: ", (ex.InnerException != null) ? ex.InnerException.Message : "", "\r\nInnerStackTrace: ", (ex.InnerException != null) ? ex.InnerException.StackTrace : "" }));
            }
        }
    }
}
