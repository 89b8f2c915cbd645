// Windows host stand-in: the WMI class root\cimv2:Win32_Product, the installed programs listed
// under HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall (Name from DisplayName, Version
// from DisplayVersion).
using Microsoft.Win32;
using System.Collections.Generic;

namespace WindowsHost
{
    internal class Win32Product : WmiClass
    {
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public override IEnumerable<IDictionary<string, object>> Instances()
        {
            var rows = new List<IDictionary<string, object>>();
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(Uninstall))
            {
                foreach (string name in uninstall?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey key = uninstall.OpenSubKey(name))
                    {
                        if (key?.GetValue("DisplayName") is string displayName)
                        {
                            Dictionary<string, object> row = Row();
                            row["Name"] = displayName;
                            row["Version"] = key.GetValue("DisplayVersion") as string;
                            rows.Add(row);
                        }
                    }
                }
            }
            return rows;
        }
    }
}
