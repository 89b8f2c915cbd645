using System.Threading;

namespace RalmeTec.OptimizerMechanism
{
    public class ManualResetEventWrapper : IManualResetEventWrapper
    {
        private readonly ManualResetEvent _event;

        public ManualResetEventWrapper(ManualResetEvent manualResetEvent)
        {
            _event = manualResetEvent;
        }

        public bool WaitOne(int iTimeOutInMs, bool exitContext)
        {
            return _event.WaitOne(iTimeOutInMs, exitContext);
        }

        public bool Set()
        {
            return _event.Set();
        }

        public bool Reset()
        {
            return _event.Reset();
        }
    }
}
