namespace RalmeTec.OptimizerMechanism
{
    internal interface IRegistryOptimizer : IOptimizer
    {
    }
}
