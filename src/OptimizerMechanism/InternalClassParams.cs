/*
 * Values 41 to 45 overlap SchTasksParams' 41 to 44, so the numbers mean something only within one
 * enum.
 */
namespace RalmeTec.OptimizerMechanism
{
    public enum InternalClassParams
    {
        methodName = 41,
        command = 42,
        key = 43,
        recursive = 44,
        deferFeatureUpdate = 45,
    }
}
