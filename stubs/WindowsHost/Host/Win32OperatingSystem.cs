// Windows host stand-in: the WMI class root\cimv2:Win32_OperatingSystem, one instance (this
// machine's operating system) with no properties. Win32Shutdown only records the request, as
// the DWORD "Flags" of HKLM\SOFTWARE\WindowsHost\Shutdown; it never shuts anything down.
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;

namespace WindowsHost
{
    internal class Win32OperatingSystem : WmiClass
    {
        /// <summary>Where the stand-in host records a shutdown or reboot request.</summary>
        internal const string ShutdownRecord = @"SOFTWARE\WindowsHost\Shutdown";

        public override IEnumerable<IDictionary<string, object>> Instances()
        {
            yield return Row();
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
