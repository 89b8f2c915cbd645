// Windows host stand-in: a WMI class, its instances and its methods. The classes the program
// uses are the subclasses below; any other class answers with no instances and no methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace WindowsHost
{
    internal class WmiClass
    {
        public static WmiClass Named(string className)
        {
            switch ((className ?? string.Empty).ToLowerInvariant())
            {
                case "stdregprov":
                    return new StdRegProv();
                case "win32_service":
                    return new Win32Service();
                case "win32_process":
                    return new Win32Process();
                case "win32_operatingsystem":
                    return new Win32OperatingSystem();
                case "win32_diskdrive":
                    return new Win32DiskDrive();
                case "win32_product":
                    return new Win32Product();
                default:
                    return new WmiClass();
            }
        }

        /// <summary>The instances, each a table of its properties by name (ignoring case).</summary>
        public virtual IEnumerable<IDictionary<string, object>> Instances()
        {
            return Enumerable.Empty<IDictionary<string, object>>();
        }

        /// <summary>
        /// Runs a method of the class, or of the instance whose properties (at least its keys) are
        /// in instance. Returns the out-parameters, or null when the class has no such method.
        /// </summary>
        public virtual IDictionary<string, object> Invoke(string method, IDictionary<string, object> instance, ManagementBaseObject inParams)
        {
            return null;
        }

        protected static Dictionary<string, object> Row()
        {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        protected static Dictionary<string, object> Result(uint returnValue)
        {
            Dictionary<string, object> result = Row();
            result["ReturnValue"] = returnValue;
            return result;
        }
    }
}
