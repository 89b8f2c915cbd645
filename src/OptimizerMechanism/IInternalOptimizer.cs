/*
 * Declares a parameterless Execute that returns a bool.
 */
namespace RalmeTec.OptimizerMechanism
{
    internal interface IInternalOptimizer
    {
        bool Execute();
    }
}
