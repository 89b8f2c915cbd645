// Stand-in for System.Management.ManagementClass (WMI): a stand-in WMI class, whose methods
// (StdRegProv's, Win32_Process.Create) run on the class, and whose object can carry property
// values of its own (Win32_ProcessStartup's ShowWindow) when passed as a parameter.
namespace System.Management
{
    public class ManagementClass : ManagementObject
    {
        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
            : base(scope, path, options)
        {
        }
    }
}
