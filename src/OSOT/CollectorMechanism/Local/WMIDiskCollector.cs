/*
 * Reports the machine's physical drives through a WMI query on Win32_DiskDrive. GetDiskCount
 * returns how many instances the query yields. GetDiskSpace builds a readable per-drive size
 * summary and returns the scaled sizes that the parser's Disk Space range check uses.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace OSOT.CollectorMechanism.Local
{
    class WMIDiskCollector : IAbstractDiskCollector
    {
        #region Data

        private ManagementObjectSearcher _searcher;

        #endregion

        #region Constructor

        public WMIDiskCollector()
        {
            // The searcher is built once, and each method call re-runs its query, so results
            // reflect the drives present at that moment.
            _searcher = new ManagementObjectSearcher("root\\CIMV2", "Select * from  Win32_DiskDrive");
        }
        #endregion

        #region Public Method


        public override int GetDiskCount()
        {
            using var collection = _searcher.Get();
            return collection.Count;
        }

        public override List<double> GetDiskSpace(ref string Result)
        {
            List<string> listDiskSpace= new List<string>();
            List<double> listValue = new List<double>();
            using var disks = _searcher.Get();
            foreach (ManagementObject wmi_HD in disks)
            {
                // A drive with no media, such as an empty card reader, reports no size.
                if (wmi_HD["Size"] == null)
                    continue;

                var caption = wmi_HD["Caption"].ToString();

                var size = Convert.ToDouble(wmi_HD["Size"].ToString());
                var unit = "0.00 GB";
                // Sizes are scaled by binary units, and the list receives the figure in whichever
                // unit applied: 256,060,514,304 bytes becomes 238.47 GB, while a 500 MB drive adds
                // 500.
                if (size > 1024 * 1024 * 1024)
                {
                    size /= (1024 * 1024 * 1024);
                }
                else if (size > 1024 * 1024)
                {
                    size /= (1024 * 1024);
                    unit = "0.00 MB";
                }
                else
                {
                    size /= 1024;
                    unit = "0.00 KB";
                }
                listValue.Add(size);
                string diskSpace = caption + ": " + size.ToString(unit);
                listDiskSpace.Add(diskSpace);
    
            }

            // Summary entries are joined with commas, for example "Drive A: 238.47 GB,Drive B:
            // 500.00 MB".
            Result = string.Join(",", listDiskSpace.ToArray());

            return listValue;
        }
        #endregion



    }
}
