using System;
using Microsoft.Win32.TaskScheduler;

namespace RalmeTec.Common
{
    /// <summary>
    /// Carries out a high-privilege operation this program was started for by another copy of
    /// itself: "DisableSecurityFunctions &lt;elevated task name&gt; &lt;task path&gt; &lt;Enabled|Disabled&gt;"
    /// changes the state of a protected scheduled task through a task run as the system account.
    /// </summary>
    public static class ExecuteHPrivilegeOperations
    {
        public const string DisableSecurityFunctions = "DisableSecurityFunctions";

        /// <summary>
        /// True when the arguments named an operation, which has then been carried out.
        /// </summary>
        public static bool ExecuteCommand(string[] args)
        {
            if (args.Length != 4 || args[0] != DisableSecurityFunctions)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Unknown high-privilege operation: " + string.Join(" ", args));
                return false;
            }

            bool result = new ScheduledTaskHelper(new TaskService(), args[1]).RunTask(args[2], args[3]);
            _Logger.Logger.Write("Changing the state of task " + args[2] + " to " + args[3] + (result ? " succeeded." : " failed."));
            return true;
        }
    }
}
