// Stand-in for System.Management.EventArrivedEventArgs and EventArrivedEventHandler (WMI): an
// event delivered to a ManagementEventWatcher.
namespace System.Management
{
    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);
}
