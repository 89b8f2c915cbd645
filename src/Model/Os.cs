using System.Collections.Generic;

namespace RalmeTec.Model
{
    /// <summary>
    /// The operating systems a template or a step can name in runOnOs, by id.
    /// </summary>
    public static class Os
    {
        public static readonly IDictionary<string, string> DicOS = new Dictionary<string, string>
        {
            { "7601", "Windows 7" },
            { "8400", "Windows 8" },
            { "9600", "Windows 8.1" },
            { "10", "Windows 10" },
            { "11", "Windows 11" },
            { "2008", "Windows Server 2008 R2" },
            { "2012", "Windows Server 2012" },
            { "2012R2", "Windows Server 2012 R2" },
            { "2016", "Windows Server 2016" },
            { "2019", "Windows Server 2019" },
            { "2022", "Windows Server 2022" },
            { "2025", "Windows Server 2025" },
        };
    }
}
