/*
 * Wraps a WMI event watcher: start, stop, and adding or removing EventArrivedEventHandler
 * callbacks.
 */
using System.Management;

namespace RalmeTec.OptimizerMechanism
{
    public interface IManagementEventWatcherWrapper
    {
        void Start();
        void Stop();
        void AddEvent(EventArrivedEventHandler hdl);
        void RemoveEvent(EventArrivedEventHandler hdl);
    }
}
