namespace RalmeTec.Model.Common
{
    /// <summary>
    /// A scheduled task action: the task and its status to set (ENABLED, DISABLED).
    /// </summary>
    public class ScheduleAction : BaseAction
    {
        public string Command { get; set; }
        public string TaskName { get; set; }
        public string Status { get; set; }
        public string Elevated { get; set; }

        public ScheduleAction(string actionType, string command, string taskName, string status, string elevated) : base(actionType)
        {
            Command = command;
            TaskName = taskName;
            Status = status;
            Elevated = elevated;
        }
    }
}
