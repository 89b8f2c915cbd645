using Microsoft.Win32.TaskScheduler;
using System;
using System.Threading;

namespace RalmeTec.Common
{
    /// <summary>
    /// Changes the state of a scheduled task that only the system account may change: a
    /// temporary task running as SYSTEM calls schtasks.exe, and is deleted afterwards.
    /// </summary>
    internal class ScheduledTaskHelper : IScheduledTaskHelper
    {
        /// <summary>
        /// LastTaskResult of a task that has not run yet (SCHED_S_TASK_HAS_NOT_RUN).
        /// </summary>
        private const int TaskHasNotRun = 0x41303;

        private static readonly TimeSpan RunTimeOut = TimeSpan.FromMinutes(2);

        private readonly TaskService _taskService;
        private readonly string _elevatedTaskName;

        public ScheduledTaskHelper(TaskService taskService, string elevatedTaskName)
        {
            _taskService = taskService ?? throw new ArgumentNullException(nameof(taskService));
            _elevatedTaskName = elevatedTaskName;
        }

        /// <summary>
        /// status is "Enabled" or "Disabled" in any case; true when schtasks.exe succeeded.
        /// </summary>
        public bool RunTask(string targetTn, string status)
        {
            string change;
            switch (status.ToUpperInvariant())
            {
                case "ENABLED":
                    change = "/ENABLE";
                    break;
                case "DISABLED":
                    change = "/DISABLE";
                    break;
                default:
                    _Logger.Logger.Write(_Logger.LogLevel.Error, "Invalid state " + status + " for task " + targetTn);
                    return false;
            }

            TaskDefinition definition = _taskService.NewTask();
            definition.Actions.Add(new ExecAction("schtasks.exe", "/Change /TN \"" + targetTn + "\" " + change, null));
            definition.Principal.UserId = "SYSTEM";
            definition.Principal.RunLevel = TaskRunLevel.Highest;
            try
            {
                Task task = _taskService.RootFolder.RegisterTaskDefinition(_elevatedTaskName, definition,
                    TaskCreation.CreateOrUpdate, "SYSTEM", null, TaskLogonType.ServiceAccount);
                task.Run();
                DateTime deadline = DateTime.Now + RunTimeOut;
                while ((task.State == TaskState.Running || task.State == TaskState.Queued || task.LastTaskResult == TaskHasNotRun)
                       && DateTime.Now < deadline)
                {
                    Thread.Sleep(200);
                }
                _Logger.Logger.Write("Elevated change of task " + targetTn + " to " + status + " ended with " + task.LastTaskResult);
                return task.State != TaskState.Running && task.LastTaskResult == 0;
            }
            finally
            {
                _taskService.RootFolder.DeleteTask(_elevatedTaskName, false);
            }
        }
    }
}
