namespace RalmeTec.OptimizerMechanism
{
    internal interface IServiceOptimizer : IOptimizer
    {
    }
}
