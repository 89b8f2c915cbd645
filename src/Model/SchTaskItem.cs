namespace RalmeTec.Model
{
    /// <summary>
    /// A scheduled task whose state a template step sets.
    /// </summary>
    public class SchTaskItem
    {
        public string StepName { get; }
        public string TaskName { get; }
        public string Status { get; }

        public SchTaskItem(string stepName, string taskName, string status)
        {
            StepName = stepName;
            TaskName = taskName;
            Status = status;
        }
    }
}
