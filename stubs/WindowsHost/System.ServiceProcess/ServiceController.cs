// Stand-in for System.ServiceProcess.ServiceController, ServiceControllerStatus and
// ServiceStartMode: the services of the stand-in host's service table in the registry
// (HKLM\SYSTEM\CurrentControlSet\Services, the same table as WMI's Win32_Service).
using System.ComponentModel;
using System.Linq;
using WindowsHost;

namespace System.ServiceProcess
{
    public class ServiceController : Component
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        /// <summary>The service's State ("Running", "Stop Pending"...); a missing service fails.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (!ServiceTable.Exists(ServiceName))
                {
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                }
                Enum.TryParse(ServiceTable.State(ServiceName).Replace(" ", ""), true, out ServiceControllerStatus status);
                return status == 0 ? ServiceControllerStatus.Stopped : status;
            }
        }

        public static ServiceController[] GetServices()
        {
            return ServiceTable.Names().Select(name => new ServiceController(name)).ToArray();
        }
    }

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public enum ServiceStartMode
    {
        Boot = 0,
        System = 1,
        Automatic = 2,
        Manual = 3,
        Disabled = 4
    }
}
