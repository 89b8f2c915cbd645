namespace RalmeTec.OptimizerMechanism
{
    internal interface ICommandLineOptimizer : IOptimizer
    {
    }
}
