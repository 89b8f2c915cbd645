namespace RalmeTec.Model
{
    /// <summary>
    /// The facts about this machine that the reports print, and its Windows release id.
    /// </summary>
    public class SystemInfoModel
    {
        public string OsName { get; set; }
        public string WinDirectory { get; set; }
        public string VersionName { get; set; }

        /// <summary>The release id, such as 2009; "0" when Windows records none.</summary>
        public string Version { get; set; }

        public string NetworkAdapter { get; set; }
        public string DisplayControl { get; set; }
        public string DisplayAdapterRam { get; set; }
        public string Processor { get; set; }
        public string SystemType { get; set; }
        public string Ram { get; set; }
        public string Locale { get; set; }
    }
}
