using RalmeTec.Model;
using RalmeTec.DAL;

namespace RalmeTec.BAL
{
    /// <summary>
    /// getTemplateDetails returns a fresh model from the DAL on every call.
    /// </summary>
    public class SystemInfoBAL
    {
        public SystemInfoModel getTemplateDetails()
        {
           return (SystemInfoDAL.GetOperatingSystemInfo());
        }
    }
}
