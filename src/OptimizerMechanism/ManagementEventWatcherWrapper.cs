using System.Management;

namespace RalmeTec.OptimizerMechanism
{
    public class ManagementEventWatcherWrapper : IManagementEventWatcherWrapper
    {
        private readonly ManagementEventWatcher _watcher;

        public ManagementEventWatcherWrapper(ManagementEventWatcher watcher)
        {
            _watcher = watcher;
        }

        public void Start()
        {
            _watcher.Start();
        }

        public void Stop()
        {
            _watcher.Stop();
        }

        public void AddEvent(EventArrivedEventHandler hdl)
        {
            _watcher.EventArrived += hdl;
        }

        public void RemoveEvent(EventArrivedEventHandler hdl)
        {
            _watcher.EventArrived -= hdl;
        }
    }
}
