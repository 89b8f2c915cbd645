// Windows host stand-in: the WMI class root\cimv2:Win32_DiskDrive, one instance per mounted fixed
// drive of this machine (Caption, Size in bytes as ulong).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WindowsHost
{
    internal class Win32DiskDrive : WmiClass
    {
        public override IEnumerable<IDictionary<string, object>> Instances()
        {
            return DriveInfo.GetDrives()
                .Where(drive => drive.DriveType == DriveType.Fixed && drive.IsReady)
                .Select(drive =>
                {
                    Dictionary<string, object> row = Row();
                    row["Caption"] = drive.Name;
                    row["Size"] = (ulong)drive.TotalSize;
                    return row;
                }).ToList();
        }
    }
}
