// Windows host stand-in: the WMI class root\cimv2:Win32_Service over the service table in the
// registry (ServiceTable): properties Name, StartMode and State, method ChangeStartMode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace WindowsHost
{
    internal class Win32Service : WmiClass
    {
        private const uint UnknownFailure = 8;
        private const uint InvalidParameter = 21;

        public override IEnumerable<IDictionary<string, object>> Instances()
        {
            return ServiceTable.Names().Select(name =>
            {
                Dictionary<string, object> row = Row();
                row["Name"] = name;
                row["StartMode"] = ServiceTable.StartMode(name);
                row["State"] = ServiceTable.State(name);
                return row;
            });
        }

        public override IDictionary<string, object> Invoke(string method, IDictionary<string, object> instance, ManagementBaseObject inParams)
        {
            if (!string.Equals(method, "ChangeStartMode", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            instance.TryGetValue("Name", out object name);
            if (!ServiceTable.Exists(name as string))
            {
                return Result(UnknownFailure);
            }
            string[] modes = { "Boot", "System", "Automatic", "Manual", "Disabled" };
            int start = Array.FindIndex(modes, m => string.Equals(m, inParams.Value("StartMode") as string, StringComparison.OrdinalIgnoreCase));
            if (start < 0)
            {
                return Result(InvalidParameter);
            }
            return Result(ServiceTable.SetStart((string)name, start) ? 0 : UnknownFailure);
        }
    }
}
