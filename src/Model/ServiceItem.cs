namespace RalmeTec.Model
{
    /// <summary>
    /// A service whose start mode a template step sets.
    /// </summary>
    public class ServiceItem
    {
        public string StepName { get; }
        public string ServiceName { get; }
        public string StartMode { get; }

        public ServiceItem(string stepName, string serviceName, string startMode)
        {
            StepName = stepName;
            ServiceName = serviceName;
            StartMode = startMode;
        }
    }
}
