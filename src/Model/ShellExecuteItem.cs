namespace RalmeTec.Model
{
    /// <summary>
    /// A command a template step runs, with the scheduled task it changes, if any.
    /// </summary>
    public class ShellExecuteItem
    {
        public string StepName { get; }
        public string Command { get; set; }
        public string TaskName { get; }

        public ShellExecuteItem(string stepName, string command, string taskName)
        {
            StepName = stepName;
            Command = command;
            TaskName = taskName;
        }
    }
}
