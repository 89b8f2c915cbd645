using RalmeTec.Model;
using RalmeTec.DAL;

namespace RalmeTec.BAL
{
    /// <summary>
    /// Inherits SystemInfoModel, but its own fields are not used; getTemplateDetails returns a
    /// fresh model from the DAL.
    /// </summary>
    public class SystemInfoBAL: SystemInfoModel
    {
        public SystemInfoModel getTemplateDetails()
        {
           return (SystemInfoDAL.GetOperatingSystemInfo());
        }
    }
}
