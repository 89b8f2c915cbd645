/*
 * Two attribute names: name is 0 and isRebootRequired is 1.
 */
namespace RalmeTec.OptimizerMechanism
{
    internal enum AttributeName
    {
        name = 0,
        isRebootRequired = 1,
    }
}
