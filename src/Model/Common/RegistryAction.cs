namespace RalmeTec.Model.Common
{
    /// <summary>
    /// A registry action. Command is ADD, DELETEKEY, DELETEVALUE, LOAD or UNLOAD; for LOAD,
    /// ValueName holds the hive file name.
    /// </summary>
    public class RegistryAction : BaseAction
    {
        public string Command { get; set; }
        public string KeyName { get; set; }
        public string ValueName { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }

        public RegistryAction(string actionType, string command, string keyName, string valueName, string type, string data) : base(actionType)
        {
            Command = command;
            KeyName = keyName;
            ValueName = valueName;
            Type = type;
            Data = data;
        }

        public RegistryAction(string actionType, string command, string keyName) : this(actionType, command, keyName, string.Empty, string.Empty, string.Empty)
        {
        }

        public RegistryAction(string actionType, string command, string keyName, string fileName) : this(actionType, command, keyName, fileName, string.Empty, string.Empty)
        {
        }
    }
}
