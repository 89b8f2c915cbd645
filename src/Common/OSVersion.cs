using System.Management;
using _Logger;
using System.Runtime;

namespace RalmeTec.Common
{
    /// <summary>
    /// Set the list of windows OS version
    /// 
    /// </summary>
    public enum OSVERSION
    {
        /// <summary>
        /// No explicit values: ordinals follow this order, so inserting a member renumbers
        /// everything after it.
        /// </summary>
        WINDOWS_2000,          //Windows 2000: NT 5, version 0.0
        WINDOWS_XP,            //Windows XP: NT 5.1, version 0.1
        WINDOWS_2003,          //Windows Server 2003: NT 5.2, version 0.2
        WINDOWS_VISTA,         //Windows Vista/Windows Server 2008: NT 6, version 1.0
        WINDOWS_SERVER_2008,
        WINDOWS_7,             //Windows 7/Windows Server 2008 R2: NT 6.1, version 1.1
        WINDOWS_SERVER_2008_R2,
        WINDOWS_8,             //Windows 8/Windows Server 2012: NT 6.2, version 1.2
        WINDOWS_SERVER_2012,
        WINDOWS_8_1,           //Windows 8.1/Windows Server 2012 R2 NT 6.3, version 1.3
        WINDOWS_SERVER_2012_R2,
        WINDOWS_10,            //Windows 10: NT 6.4 or 10.0, version 1.4
        WINDOWS_SERVER_2016,
        WINDOWS_SERVER_2019,
        WINDOWS_SERVER_2022,
        WINDOWS_11,            //Windows 11: NT 10.0
        /// <summary>
        /// Last member; adding a version above it changes its ordinal too.
        /// </summary>
        UNKNOWN
    }
}
