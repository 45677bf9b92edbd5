/*
 * Reads serialized preferences and a program path from the command line, then registers a daily
 * Windows scheduled task that launches that program at the preferred start time. Main deserializes
 * the preferences and hands off to UpdateWindowsTaskScheduler, and any exception from either step
 * ends the process with exit code 1. The task is created or overwritten under one fixed name, so
 * repeated runs replace the same entry.
 */
using System;
using BRILERO.Preferences;
using TaskScheduler;

namespace WindowsSchedulerUpdate
{
    class Program
    {
        static void Main(string[] args)
        {
            var preferences = new Preferences();
            try
            {
                // args[1] holds the serialized preferences and args[0] the program to launch;
                // fewer than two arguments or bad data end with exit code 1 and no task change.
                preferences = preferences.DeserializeObject(args[1]);
                UpdateWindowsTaskScheduler(preferences, args[0]);
            }
            catch (Exception)
            {
                // The exception is not rethrown, so this exit code is the only failure signal;
                // success leaves it at 0.
                Environment.ExitCode = 1;
            }
        }

        // http://msdn.microsoft.com/en-us/library/windows/desktop/aa383609(v=VS.85).aspx

        // ReSharper disable UnusedMember.Global
        public static void UpdateWindowsTaskScheduler(Preferences preferences, string applicationLocation)
        // ReSharper restore UnusedMember.Global
        {
            TaskScheduler.TaskScheduler service = new TaskSchedulerClass();
            // Connect without arguments targets the local computer as the current user, and it
            // must come before NewTask and GetFolder.
            service.Connect();
            ITaskDefinition task = service.NewTask(0);
            
            // Get the registration info for setting the identification
            task.RegistrationInfo.Author = "BRILERO Software Inc";
            task.RegistrationInfo.Description = "BRILERO TV Anytime Recording scheduler";

            task.Settings.RunOnlyIfNetworkAvailable = true;
            task.Settings.DisallowStartIfOnBatteries = true;
            task.Settings.Enabled = true;
            task.Settings.ExecutionTimeLimit = null;
            task.Settings.Hidden = false;
            task.Settings.IdleSettings = null;
            // Parallel policy lets a new run start even while an earlier one is still running.
            task.Settings.MultipleInstances = _TASK_INSTANCES_POLICY.TASK_INSTANCES_PARALLEL;
            task.Settings.NetworkSettings = null;
            task.Settings.Priority = 7;
            task.Settings.RunOnlyIfNetworkAvailable = true;
            task.Settings.StartWhenAvailable = true;
            task.Settings.AllowHardTerminate = false;
            task.Settings.WakeToRun = true;

            // Create a daily trigger for the task scheduler
            ITrigger trigger = task.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY);

            // The trigger is enabled only when both flags are true; otherwise the task is still
            // registered but never fires.
            trigger.Enabled = (preferences.ScStartEndEnabled && preferences.ScEnabled);
            trigger.Id = "BRILEROTrigger";
            // Only the time of day from ScStartTime is used, in 24-hour form, so 21:30 becomes
            // "T21:30:00" on a fixed past date and the task fires daily from then on.
            trigger.StartBoundary = string.Format("2010-01-10T{0}", preferences.ScStartTime.ToString("HH:mm:ss"));

            // Use short form to quickly run the updater
            IExecAction execMsg = (IExecAction)task.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
            execMsg.Id = "BRILEROAction";
            execMsg.Path = applicationLocation;

            var xml = task.XmlText;

            ITaskFolder rootFolder = service.GetFolder("\\");
            var missingValue = System.Reflection.Missing.Value;

            // Null credentials with an interactive token run the task only while the registering
            // user is logged on.
            rootFolder.RegisterTaskDefinition(
                "BRILERO TV Anytime recorder",
                task,
                (int) _TASK_CREATION.TASK_CREATE_OR_UPDATE,
                null,
                null,
                _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN,
                missingValue);
        }
    }
}
