/*
 * Eleven method names numbered 0 to 10 in declaration order.
 */
namespace RalmeTec.OptimizerMechanism
{
    public enum MethodName
    {
        Optimize = 0,
        Load = 1,
        CreateKey = 2,
        DeleteKey = 3,
        DeleteValue = 4,
        Unload = 5,
        Create = 6,
        ChangeStartMode = 7,
        Change = 8,
        ChangeTaskState=9,
        SetStringValue = 10
    }
}
