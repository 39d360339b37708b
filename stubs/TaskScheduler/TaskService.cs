// Stand-in for Microsoft.Win32.TaskScheduler, the managed wrapper of the Windows Task Scheduler
// service, which this machine lacks (the NuGet package talks to the service through COM). The root
// folder is a folder of XML records, %ProgramData%\Tasks\<name>.xml; Task.Run starts the programs
// of the task's ExecActions at once. Triggers are recorded, not fired: nothing here runs a task on
// its schedule.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskLogonType { None, Password, S4U, InteractiveToken, Group, ServiceAccount, InteractiveTokenOrPassword }

    public enum TaskInstancesPolicy { Parallel, Queue, IgnoreNew, StopExisting }

    [Flags]
    public enum TaskCreation { Create = 2, Update = 4, CreateOrUpdate = 6, Disable = 8 }

    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder { get; } = new TaskFolder();

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        public void Dispose()
        {
        }
    }

    public class TaskFolder
    {
        internal static string StoreFolder
        {
            get
            {
                string data = Environment.GetEnvironmentVariable("ProgramData");
                if (string.IsNullOrEmpty(data))
                {
                    data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
                return Path.Combine(data, "Tasks");
            }
        }

        public TaskCollection Tasks
        {
            get { return new TaskCollection(); }
        }

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            return RegisterTaskDefinition(path, definition, TaskCreation.CreateOrUpdate, null, null, definition.Principal.LogonType, null);
        }

        /// <summary>Writes the task's record; an existing task of that name is replaced.</summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId, string password, TaskLogonType logonType, string sddl)
        {
            if (userId != null)
            {
                definition.Principal.UserId = userId;
            }
            definition.Principal.LogonType = logonType;
            Directory.CreateDirectory(StoreFolder);
            definition.ToXml(path).Save(Path.Combine(StoreFolder, path + ".xml"));
            return new Task(path, definition);
        }

        public void DeleteTask(string name)
        {
            string record = Path.Combine(StoreFolder, name + ".xml");
            if (!File.Exists(record))
            {
                throw new FileNotFoundException("The task does not exist.", name);
            }
            File.Delete(record);
        }
    }

    public class TaskCollection : IEnumerable<Task>
    {
        private readonly List<Task> _tasks = new List<Task>();

        internal TaskCollection()
        {
            if (Directory.Exists(TaskFolder.StoreFolder))
            {
                foreach (string file in Directory.GetFiles(TaskFolder.StoreFolder, "*.xml"))
                {
                    _tasks.Add(new Task(Path.GetFileNameWithoutExtension(file), TaskDefinition.FromXml(XElement.Load(file))));
                }
            }
        }

        public int Count
        {
            get { return _tasks.Count; }
        }

        public IEnumerator<Task> GetEnumerator()
        {
            return _tasks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Task
    {
        internal Task(string name, TaskDefinition definition)
        {
            Name = name;
            Definition = definition;
        }

        public string Name { get; }

        public TaskDefinition Definition { get; }

        /// <summary>Starts the program of each ExecAction and returns without waiting for it.</summary>
        public void Run(params string[] parameters)
        {
            foreach (ExecAction action in Definition.Actions.OfType<ExecAction>())
            {
                ProcessStartInfo info = new ProcessStartInfo(LocalPath(action.Path), action.Arguments ?? "");
                info.UseShellExecute = false;
                if (!string.IsNullOrEmpty(action.WorkingDirectory))
                {
                    info.WorkingDirectory = LocalPath(action.WorkingDirectory);
                }
                Process.Start(info);
            }
        }

        private static string LocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public TaskSettings Settings { get; } = new TaskSettings();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<Action> Actions { get; } = new List<Action>();

        internal XElement ToXml(string name)
        {
            return new XElement("Task", new XAttribute("Name", name),
                new XElement("RegistrationInfo", new XAttribute("Description", RegistrationInfo.Description ?? ""),
                    new XAttribute("Author", RegistrationInfo.Author ?? ""), new XAttribute("Version", RegistrationInfo.Version)),
                new XElement("Principal", new XAttribute("UserId", Principal.UserId ?? ""), new XAttribute("LogonType", Principal.LogonType)),
                new XElement("Settings", new XAttribute("DisallowStartIfOnBatteries", Settings.DisallowStartIfOnBatteries),
                    new XAttribute("StopIfGoingOnBatteries", Settings.StopIfGoingOnBatteries), new XAttribute("Enabled", Settings.Enabled),
                    new XAttribute("MultipleInstances", Settings.MultipleInstances), new XAttribute("ExecutionTimeLimit", Settings.ExecutionTimeLimit)),
                Triggers.Select(t => new XElement("Trigger", t.ToString())),
                Actions.OfType<ExecAction>().Select(a => new XElement("Exec", new XAttribute("Path", a.Path ?? ""),
                    new XAttribute("Arguments", a.Arguments ?? ""), new XAttribute("WorkingDirectory", a.WorkingDirectory ?? ""))));
        }

        /// <summary>Reads back what a run and a listing need: registration info and actions.</summary>
        internal static TaskDefinition FromXml(XElement record)
        {
            TaskDefinition definition = new TaskDefinition();
            XElement info = record.Element("RegistrationInfo");
            definition.RegistrationInfo.Description = (string)info.Attribute("Description");
            definition.RegistrationInfo.Author = (string)info.Attribute("Author");
            definition.RegistrationInfo.Version = new Version((string)info.Attribute("Version"));
            definition.Principal.UserId = (string)record.Element("Principal").Attribute("UserId");
            foreach (XElement exec in record.Elements("Exec"))
            {
                definition.Actions.Add(new ExecAction((string)exec.Attribute("Path"), (string)exec.Attribute("Arguments"), (string)exec.Attribute("WorkingDirectory")));
            }
            return definition;
        }
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
        public string Author { get; set; }
        public Version Version { get; set; } = new Version(1, 0);
    }

    public class TaskPrincipal
    {
        public string UserId { get; set; }
        public TaskLogonType LogonType { get; set; } = TaskLogonType.InteractiveToken;
    }

    public class TaskSettings
    {
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public bool StopIfGoingOnBatteries { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public TaskInstancesPolicy MultipleInstances { get; set; } = TaskInstancesPolicy.IgnoreNew;
        public TimeSpan ExecutionTimeLimit { get; set; } = TimeSpan.FromDays(3);
    }

    public class RepetitionPattern
    {
        public TimeSpan Duration { get; set; }
        public TimeSpan Interval { get; set; }
    }

    public abstract class Trigger
    {
        public RepetitionPattern Repetition { get; } = new RepetitionPattern();
    }

    public class DailyTrigger : Trigger
    {
        public short DaysInterval { get; set; } = 1;

        public override string ToString()
        {
            return "Every " + DaysInterval + " day(s), repeating every " + Repetition.Interval + " for " + Repetition.Duration;
        }
    }

    public abstract class Action
    {
    }

    public class ExecAction : Action
    {
        public ExecAction(string path, string arguments, string workingDirectory)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }
}
