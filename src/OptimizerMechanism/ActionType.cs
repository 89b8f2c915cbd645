/*
 * Eleven action kinds, 0 to 10. The last five share names with Model.ActionType but not numbers or
 * order, so map between them by name.
 */
namespace RalmeTec.OptimizerMechanism
{
    public enum ActionType
    {
        customAction = 0,
        collection = 1,
        optimization = 2,
        customOptimization = 3,
        rollback = 4,
        customRollback = 5,
        Registry = 6,
        Service = 7,
        ShellExecute = 8,
        SchTasks = 9,
        InternalClass = 10,
    }
}
