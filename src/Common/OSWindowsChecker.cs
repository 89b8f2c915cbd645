using System.Management;
using _Logger;
using System.Runtime;

namespace RalmeTec.Common
{
    /// <summary>
    /// It is used to get the operating system architecture. AMD6 or X86 (unsupport IA64)
    /// 
    /// </summary>
    public enum OS_ARCHITECTURE
    {
        AMD64,
        x86
    }


    enum ResultValue
    {
        SUCCESS = 0,
        FAILED = 1,
        SKIPPED = 2,
        /// <summary>
        /// The only negative member, so it never collides with the other results.
        /// </summary>
        UNKNOWN = -3,
        REBOOT_REQUIRED = 3010 //reboot required errorlevel for blast cli
    }
}
