// Windows host stand-in: the WMI class root\cimv2:Win32_OperatingSystem, one instance read from
// HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion. Win32Shutdown only records the request, as
// the DWORD "Flags" of HKLM\SOFTWARE\WindowsHost\Shutdown; it never shuts anything down.
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;

namespace WindowsHost
{
    internal class Win32OperatingSystem : WmiClass
    {
        private const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>Where the stand-in host records a shutdown or reboot request.</summary>
        internal const string ShutdownRecord = @"SOFTWARE\WindowsHost\Shutdown";

        public override IEnumerable<IDictionary<string, object>> Instances()
        {
            Dictionary<string, object> row = Row();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersion))
            {
                string build = key?.GetValue("CurrentBuildNumber") as string ?? key?.GetValue("CurrentBuild") as string;
                object major = key?.GetValue("CurrentMajorVersionNumber");
                object minor = key?.GetValue("CurrentMinorVersionNumber");
                // Windows 10 and later keep the version as two numbers; older ones as "6.3".
                string version = major != null ? major + "." + (minor ?? 0) : key?.GetValue("CurrentVersion") as string;
                row["Caption"] = key?.GetValue("ProductName") as string;
                row["Version"] = version != null && build != null ? version + "." + build : null;
                row["BuildNumber"] = build;
                row["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
                row["CSName"] = Environment.MachineName;
            }
            yield return row;
        }

        public override IDictionary<string, object> Invoke(string method, IDictionary<string, object> instance, ManagementBaseObject inParams)
        {
            if (!string.Equals(method, "Win32Shutdown", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ShutdownRecord))
            {
                key.SetValue("Flags", Convert.ToInt32(inParams.Value("Flags") ?? 0), RegistryValueKind.DWord);
            }
            return Result(0);
        }
    }
}
