/*
 * Five action kinds numbered 0 to 4. OptimizerMechanism.ActionType numbers them differently, for
 * example Registry is 0 here but 6 there.
 */
namespace RalmeTec.Model
{
    public enum ActionType
    {
        Registry,
        Service,
        SchTasks,
        ShellExecute,
        InternalClass
    }
}
