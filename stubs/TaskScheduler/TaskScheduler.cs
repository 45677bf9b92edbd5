// Stand-in for Windows' Task Scheduler COM types: keeps each registered task as an XML file in the Tasks folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TaskScheduler
{
    public enum _TASK_INSTANCES_POLICY
    {
        TASK_INSTANCES_PARALLEL = 0
    }

    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_DAILY = 2
    }

    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0
    }

    public enum _TASK_CREATION
    {
        TASK_CREATE_OR_UPDATE = 6
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_INTERACTIVE_TOKEN = 3
    }

    /// <summary>
    /// The task service.
    /// </summary>
    public interface TaskScheduler
    {
        /// <summary>
        /// Connects to the service on this computer.
        /// </summary>
        void Connect();

        /// <summary>
        /// Gives an empty task definition.
        /// </summary>
        ITaskDefinition NewTask(uint flags);

        /// <summary>
        /// Gives the task folder of the path; "\" is the root folder.
        /// </summary>
        ITaskFolder GetFolder(string path);
    }

    /// <summary>
    /// The task service, kept as files in the Tasks folder beside the program.
    /// </summary>
    public class TaskSchedulerClass : TaskScheduler
    {
        private static readonly string _rootDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tasks");

        /// <summary>
        /// Nothing to connect to: the tasks are files.
        /// </summary>
        public void Connect()
        {
        }

        /// <summary>
        /// Gives an empty task definition.
        /// </summary>
        public ITaskDefinition NewTask(uint flags)
        {
            return new TaskDefinition();
        }

        /// <summary>
        /// Gives the task folder of the path, a directory under the Tasks folder.
        /// </summary>
        public ITaskFolder GetFolder(string path)
        {
            return new TaskFolder(Path.Combine(_rootDirectory, path.Trim('\\').Replace('\\', Path.DirectorySeparatorChar)));
        }
    }

    public interface ITaskFolder
    {
        /// <summary>
        /// Writes the task's XML as the file of its name, replacing any task of that name.
        /// </summary>
        void RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);
    }

    internal class TaskFolder : ITaskFolder
    {
        private readonly string _directory;

        public TaskFolder(string directory)
        {
            _directory = directory;
        }

        public void RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            Directory.CreateDirectory(_directory);
            File.WriteAllText(Path.Combine(_directory, path + ".xml"), definition.XmlText);
        }
    }

    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo { get; }
        ITaskSettings Settings { get; }
        ITriggerCollection Triggers { get; }
        IActionCollection Actions { get; }

        /// <summary>
        /// The task in the Task Scheduler's XML form.
        /// </summary>
        string XmlText { get; }
    }

    internal class TaskDefinition : ITaskDefinition
    {
        private static readonly XNamespace _ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
        private readonly RegistrationInfo _registrationInfo = new RegistrationInfo();
        private readonly TaskSettings _settings = new TaskSettings();
        private readonly TriggerCollection _triggers = new TriggerCollection();
        private readonly ActionCollection _actions = new ActionCollection();

        public IRegistrationInfo RegistrationInfo { get { return _registrationInfo; } }
        public ITaskSettings Settings { get { return _settings; } }
        public ITriggerCollection Triggers { get { return _triggers; } }
        public IActionCollection Actions { get { return _actions; } }

        public string XmlText
        {
            get
            {
                var task = new XElement(_ns + "Task", new XAttribute("version", "1.2"),
                    new XElement(_ns + "RegistrationInfo",
                        new XElement(_ns + "Author", _registrationInfo.Author),
                        new XElement(_ns + "Description", _registrationInfo.Description)),
                    new XElement(_ns + "Triggers", _triggers.Items.Select(t => new XElement(_ns + "CalendarTrigger",
                        new XAttribute("id", t.Id),
                        new XElement(_ns + "StartBoundary", t.StartBoundary),
                        new XElement(_ns + "Enabled", t.Enabled),
                        new XElement(_ns + "ScheduleByDay", new XElement(_ns + "DaysInterval", 1))))),
                    new XElement(_ns + "Settings",
                        // Parallel is the only instances policy declared here.
                        new XElement(_ns + "MultipleInstancesPolicy", "Parallel"),
                        new XElement(_ns + "DisallowStartIfOnBatteries", _settings.DisallowStartIfOnBatteries),
                        new XElement(_ns + "AllowHardTerminate", _settings.AllowHardTerminate),
                        new XElement(_ns + "StartWhenAvailable", _settings.StartWhenAvailable),
                        new XElement(_ns + "RunOnlyIfNetworkAvailable", _settings.RunOnlyIfNetworkAvailable),
                        new XElement(_ns + "Enabled", _settings.Enabled),
                        new XElement(_ns + "Hidden", _settings.Hidden),
                        new XElement(_ns + "WakeToRun", _settings.WakeToRun),
                        _settings.ExecutionTimeLimit == null ? null : new XElement(_ns + "ExecutionTimeLimit", _settings.ExecutionTimeLimit),
                        new XElement(_ns + "Priority", _settings.Priority)),
                    new XElement(_ns + "Actions", _actions.Items.Select(a => new XElement(_ns + "Exec",
                        new XAttribute("id", a.Id),
                        new XElement(_ns + "Command", a.Path)))));
                return task.ToString();
            }
        }
    }

    public interface IRegistrationInfo
    {
        string Author { get; set; }
        string Description { get; set; }
    }

    internal class RegistrationInfo : IRegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    public interface IIdleSettings
    {
    }

    public interface INetworkSettings
    {
    }

    public interface ITaskSettings
    {
        bool RunOnlyIfNetworkAvailable { get; set; }
        bool DisallowStartIfOnBatteries { get; set; }
        bool Enabled { get; set; }
        string ExecutionTimeLimit { get; set; }
        bool Hidden { get; set; }
        IIdleSettings IdleSettings { get; set; }
        _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
        INetworkSettings NetworkSettings { get; set; }
        int Priority { get; set; }
        bool StartWhenAvailable { get; set; }
        bool AllowHardTerminate { get; set; }
        bool WakeToRun { get; set; }
    }

    internal class TaskSettings : ITaskSettings
    {
        public bool RunOnlyIfNetworkAvailable { get; set; }
        public bool DisallowStartIfOnBatteries { get; set; }
        public bool Enabled { get; set; }
        public string ExecutionTimeLimit { get; set; }
        public bool Hidden { get; set; }
        public IIdleSettings IdleSettings { get; set; }
        public _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
        public INetworkSettings NetworkSettings { get; set; }
        public int Priority { get; set; }
        public bool StartWhenAvailable { get; set; }
        public bool AllowHardTerminate { get; set; }
        public bool WakeToRun { get; set; }
    }

    public interface ITrigger
    {
        bool Enabled { get; set; }
        string Id { get; set; }
        string StartBoundary { get; set; }
    }

    internal class Trigger : ITrigger
    {
        public bool Enabled { get; set; }
        public string Id { get; set; }
        public string StartBoundary { get; set; }
    }

    public interface ITriggerCollection
    {
        /// <summary>
        /// Adds a trigger of the type to the task; daily is the only type declared here.
        /// </summary>
        ITrigger Create(_TASK_TRIGGER_TYPE2 type);
    }

    internal class TriggerCollection : ITriggerCollection
    {
        public readonly List<Trigger> Items = new List<Trigger>();

        public ITrigger Create(_TASK_TRIGGER_TYPE2 type)
        {
            var trigger = new Trigger();
            Items.Add(trigger);
            return trigger;
        }
    }

    public interface IAction
    {
        string Id { get; set; }
    }

    public interface IExecAction : IAction
    {
        string Path { get; set; }
    }

    internal class ExecAction : IExecAction
    {
        public string Id { get; set; }
        public string Path { get; set; }
    }

    public interface IActionCollection
    {
        /// <summary>
        /// Adds an action of the type to the task; exec is the only type declared here.
        /// </summary>
        IAction Create(_TASK_ACTION_TYPE type);
    }

    internal class ActionCollection : IActionCollection
    {
        public readonly List<ExecAction> Items = new List<ExecAction>();

        public IAction Create(_TASK_ACTION_TYPE type)
        {
            var action = new ExecAction();
            Items.Add(action);
            return action;
        }
    }
}
