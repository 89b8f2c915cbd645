namespace RalmeTec.Model
{
    /// <summary>
    /// An operating system a template can run on: its runOnOs id and display name.
    /// </summary>
    public class OSInfo
    {
        public string OSId { get; set; }
        public string OsName { get; set; }
        public bool IsSelected { get; set; }

        public OSInfo()
        {
        }

        public OSInfo(string osId, string osName)
        {
            OSId = osId;
            OsName = osName;
        }
    }
}
