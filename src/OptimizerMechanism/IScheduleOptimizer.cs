namespace RalmeTec.OptimizerMechanism
{
    internal interface IScheduleOptimizer : IOptimizer
    {
    }
}
