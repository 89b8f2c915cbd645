using System;
using System.Globalization;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using RalmeTec.Model;

namespace RalmeTec.DAL
{
    /// <summary>
    /// Reads the system facts from the registry, where Windows records its version, and from WMI.
    /// </summary>
    public static class SystemInfoDAL
    {
        private const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        private static string ReadCurrentVersion(string valueName)
        {
            return Registry.GetValue(CurrentVersionKey, valueName, null)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The given property of every instance of a WMI class, joined with ", ".
        /// </summary>
        private static string Query(string wmiClass, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT " + property + " FROM " + wmiClass))
                {
                    return string.Join(", ", searcher.Get().Cast<ManagementBaseObject>().Select(o => o[property]?.ToString()).Where(v => !string.IsNullOrEmpty(v)));
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Failed to read " + wmiClass + "." + property + ": " + ex.Message);
                return string.Empty;
            }
        }

        public static SystemInfoModel GetOperatingSystemInfo()
        {
            string releaseId = ReadCurrentVersion("ReleaseId");
            string displayVersion = ReadCurrentVersion("DisplayVersion");
            return new SystemInfoModel
            {
                OsName = ReadCurrentVersion("ProductName"),
                WinDirectory = ReadCurrentVersion("SystemRoot"),
                VersionName = displayVersion.Length > 0 ? displayVersion : releaseId,
                Version = int.TryParse(releaseId, out _) ? releaseId : "0",
                NetworkAdapter = Query("Win32_NetworkAdapter", "Name"),
                DisplayControl = Query("Win32_VideoController", "Name"),
                DisplayAdapterRam = Query("Win32_VideoController", "AdapterRAM"),
                Processor = Query("Win32_Processor", "Name"),
                SystemType = Query("Win32_ComputerSystem", "SystemType"),
                Ram = Query("Win32_ComputerSystem", "TotalPhysicalMemory"),
                Locale = CultureInfo.InstalledUICulture.Name
            };
        }
    }
}
