/*
 * One Optimize call that takes a rollback flag and returns a bool, plus an out error code and
 * message.
 */
namespace RalmeTec.OptimizerMechanism
{
    internal interface IOptimizationManager
    {
        bool Optimize(bool bRollback, out int iErrorCode, out string strErrorMessage);
    }
}
