namespace RalmeTec.Model.Common
{
    /// <summary>
    /// A service action: the service and the start mode to set (AUTO, MANUAL, DISABLED).
    /// </summary>
    public class ServiceAction : BaseAction
    {
        public string ServiceName { get; set; }
        public string StartMode { get; set; }

        public ServiceAction(string actionType, string serviceName, string startMode) : base(actionType)
        {
            ServiceName = serviceName;
            StartMode = startMode;
        }
    }
}
