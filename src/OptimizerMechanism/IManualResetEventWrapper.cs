/*
 * Mirrors ManualResetEvent's WaitOne with a timeout, plus Set and Reset.
 */
namespace RalmeTec.OptimizerMechanism
{
    public interface IManualResetEventWrapper
    {
        bool WaitOne(int iTimeOutInMs, bool exitContext);
        bool Set();
        bool Reset();
    }
}
