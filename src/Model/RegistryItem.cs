namespace RalmeTec.Model
{
    /// <summary>
    /// A registry value a template step sets, as backed up before Windows Update is changed.
    /// </summary>
    public class RegistryItem
    {
        public string StepName { get; }
        public string KeyName { get; }
        public string ValueName { get; }
        public string Type { get; }
        public string Data { get; }

        public RegistryItem(string stepName, string keyName, string valueName, string type, string data)
        {
            StepName = stepName;
            KeyName = keyName;
            ValueName = valueName;
            Type = type;
            Data = data;
        }
    }
}
