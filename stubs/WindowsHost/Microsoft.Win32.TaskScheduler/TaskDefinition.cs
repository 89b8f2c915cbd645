// Stand-in for Microsoft.Win32.TaskScheduler.TaskDefinition, TaskSettings, TaskPrincipal and
// TaskRunLevel (TaskScheduler package): what a task is made of before it is registered.
namespace Microsoft.Win32.TaskScheduler
{
    public sealed class TaskDefinition
    {
        internal TaskDefinition()
        {
        }

        public ActionCollection Actions { get; } = new ActionCollection();

        public TaskPrincipal Principal { get; } = new TaskPrincipal();

        public TaskSettings Settings { get; } = new TaskSettings();
    }

    public sealed class TaskSettings
    {
        internal TaskSettings()
        {
        }

        public bool Enabled { get; set; } = true;
    }

    public sealed class TaskPrincipal
    {
        internal TaskPrincipal()
        {
        }

        public string UserId { get; set; }

        public TaskRunLevel RunLevel { get; set; }
    }

    public enum TaskRunLevel
    {
        Highest = 1
    }
}
