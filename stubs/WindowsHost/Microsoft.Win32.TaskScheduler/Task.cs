// Stand-in for Microsoft.Win32.TaskScheduler.Task, RunningTask and TaskState (TaskScheduler
// package): a registered task of the stand-in task store, read live from the store.
using System.Runtime.InteropServices;
using WindowsHost;

namespace Microsoft.Win32.TaskScheduler
{
    public class Task
    {
        private readonly TaskService service;
        private readonly string path;
        private TaskDefinition definition;

        internal Task(TaskService service, string path)
        {
            this.service = service;
            this.path = TaskStore.Normalize(path);
        }

        /// <summary>A copy of the task's definition; it changes the task once registered again.</summary>
        public TaskDefinition Definition
        {
            get
            {
                if (definition == null)
                {
                    definition = new TaskDefinition();
                    definition.Settings.Enabled = TaskStore.Enabled(path);
                    definition.Actions.Items.AddRange(TaskStore.Actions(path));
                }
                return definition;
            }
        }

        public bool Enabled
        {
            get { return TaskStore.Enabled(path); }
        }

        public TaskState State
        {
            get { return TaskStore.State(path); }
        }

        /// <summary>The exit code of the last run; 0x41303 (SCHED_S_TASK_HAS_NOT_RUN) before one.</summary>
        public int LastTaskResult
        {
            get { return TaskStore.LastTaskResult(path); }
        }

        /// <summary>Starts the task's actions; it is Running until they end. A disabled task does not run.</summary>
        public RunningTask Run(params string[] parameters)
        {
            if (!Enabled)
            {
                throw new COMException("The task is disabled.", unchecked((int)0x80041326));
            }
            TaskStore.Run(path);
            return new RunningTask(service, path);
        }
    }

    public sealed class RunningTask : Task
    {
        internal RunningTask(TaskService service, string path) : base(service, path)
        {
        }
    }

    public enum TaskState
    {
        Disabled = 1,
        Queued = 2,
        Ready = 3,
        Running = 4
    }
}
