/*
 * Ids 41 to 44, the same numbers InternalClassParams uses.
 */
namespace RalmeTec.OptimizerMechanism
{
    public enum SchTasksParams
    {
        methodName = 41,
        taskName = 42,
        status = 43,
        elevated = 44
    }
}
