// Stand-in for Microsoft.Win32.TaskScheduler.TaskFolder, TaskCreation and TaskLogonType
// (TaskScheduler package): registers and deletes tasks in the stand-in task store.
using System.IO;
using System.Linq;
using WindowsHost;

namespace Microsoft.Win32.TaskScheduler
{
    public sealed class TaskFolder
    {
        private readonly TaskService service;
        private readonly string path;

        internal TaskFolder(TaskService service, string path)
        {
            this.service = service;
            this.path = path;
        }

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            return RegisterTaskDefinition(path, definition, TaskCreation.CreateOrUpdate, null);
        }

        /// <summary>
        /// Stores the task (a new one or over an old one) with its enabled state and actions. The
        /// account it would run under is not kept: the stand-in runs every task as this process.
        /// </summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId, string password = null, TaskLogonType logonType = TaskLogonType.S4U, string sddl = null)
        {
            string taskPath = Combine(path);
            TaskStore.Save(taskPath, definition.Settings.Enabled, definition.Actions.Items.OfType<ExecAction>());
            return new Task(service, taskPath);
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            if (!TaskStore.Delete(Combine(name)) && exceptionOnNotExists)
            {
                throw new FileNotFoundException("The system cannot find the file specified.", name);
            }
        }

        private string Combine(string name)
        {
            return path.TrimEnd('\\') + TaskStore.Normalize(name);
        }
    }

    public enum TaskCreation
    {
        CreateOrUpdate = 6
    }

    public enum TaskLogonType
    {
        S4U = 2,
        ServiceAccount = 5
    }
}
