/*
 * timeOut evaluates to 7200000, far from the ids 31 and 32 beside it.
 */
namespace RalmeTec.OptimizerMechanism
{
    public enum ShellExecuteParams
    {
        methodName = 31,
        command = 32,
        timeOut = 2 * 60 * 60 * 1000,
    }
}
