using RalmeTec.Model;
using RalmeTec.DAL;

namespace RalmeTec.BAL
{
    /// <summary>
    /// GetSystemInfo returns a fresh model from the DAL on every call.
    /// </summary>
    public class SystemInfoBAL
    {
        public SystemInfoModel GetSystemInfo()
        {
           return (SystemInfoDAL.GetOperatingSystemInfo());
        }
    }
}
