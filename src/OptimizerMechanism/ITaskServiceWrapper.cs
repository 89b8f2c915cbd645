/*
 * Declares enabling or disabling a scheduled task by name, returning a bool.
 */
using Microsoft.Win32.TaskScheduler;

namespace RalmeTec.OptimizerMechanism
{
    internal interface ITaskServiceWrapper
    {
        bool SetTaskStatusEnabled(string strTaskName, bool status);

    }
}
