// Stand-in for Microsoft.Win32.TaskScheduler.TaskService (TaskScheduler package): the stand-in
// host's task scheduler, whose tasks are kept in the registry (see Host/TaskStore.cs).
using System.ComponentModel;
using WindowsHost;

namespace Microsoft.Win32.TaskScheduler
{
    public sealed class TaskService : Component
    {
        public TaskService()
        {
            RootFolder = new TaskFolder(this, "\\");
        }

        /// <summary>The stand-in host is this machine, whatever server and account are named.</summary>
        public TaskService(string targetServer, string userName = null, string accountDomain = null, string password = null, bool forceV1 = false)
            : this()
        {
        }

        public TaskFolder RootFolder { get; }

        /// <summary>The task at taskPath ("\Folder\Name" or "Folder\Name"), or null when there is none.</summary>
        public Task GetTask(string taskPath)
        {
            return TaskStore.Exists(taskPath) ? new Task(this, taskPath) : null;
        }

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }
    }
}
