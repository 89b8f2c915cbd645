// Stand-in for System.Management.ManagementEventWatcher (WMI): between Start and Stop, raises
// EventArrived for each event of the stand-in host (Win32_ProcessStopTrace of the processes
// Win32_Process.Create started) that its query selects.
using System.Collections.Generic;
using System.ComponentModel;
using WindowsHost;

namespace System.Management
{
    public class ManagementEventWatcher : Component
    {
        private readonly Wql query;

        public ManagementEventWatcher(ManagementScope scope, EventQuery query)
        {
            this.query = Wql.Parse(query.QueryString);
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            WmiEvents.Raised -= OnRaised;
            WmiEvents.Raised += OnRaised;
        }

        public void Stop()
        {
            WmiEvents.Raised -= OnRaised;
        }

        private void OnRaised(string className, IDictionary<string, object> properties)
        {
            if (string.Equals(className, query.ClassName, StringComparison.OrdinalIgnoreCase) && query.Matches(properties))
            {
                EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(className, properties)));
            }
        }
    }
}
