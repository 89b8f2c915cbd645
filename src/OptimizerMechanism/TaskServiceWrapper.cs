namespace RalmeTec.OptimizerMechanism
{
    #region usings
    using Microsoft.Win32.TaskScheduler;
    using System;
  
    #endregion usings

    /// <summary>
    /// TaskServiceWrapper class implementing the ITaskServiceWrapper interface.
    /// </summary>

    internal class TaskServiceWrapper : ITaskServiceWrapper
    {
        /// <summary>
        /// Task service used to read and register tasks.
        /// </summary>
        readonly TaskService _mHdl;
        public TaskServiceWrapper(TaskService service)
        {
            _mHdl = service ?? throw new ArgumentNullException(OptimizationManager.ModuleName + "Task Service Wrapper service argument is empty");
        }

        /// <summary>
        /// sets the status(enabled or disabled) of a given schedule task
        /// </summary>
        /// <param name="strTaskName">name of the task to updated</param>
        /// <param name="status">status to be set enable or disable (true or false)</param>
        /// <returns>true if success, otherwise false</returns>
        public bool SetTaskStatusEnabled(string strTaskName, bool status)
        {
            if(strTaskName == null)
            {
                throw new ArgumentNullException(OptimizationManager.ModuleName + "task name is null or empty");
            }
            Task task = _mHdl.GetTask(strTaskName);
            if (task == null)
            {
                throw new ArgumentException(OptimizationManager.ModuleName + " The specified task with name " + strTaskName + " does not exist in the system.");
            }
            task.Definition.Settings.Enabled = status;
            // Registering in RootFolder with only the task name is taken to place the task in the
            // root, even when GetTask found it in a subfolder.
            if(_mHdl.RootFolder.RegisterTaskDefinition(strTaskName, task.Definition) == null)
            {
                throw new System.Threading.Tasks.TaskSchedulerException(OptimizationManager.ModuleName + " Failed to change the state of task with name " + strTaskName + " to " + status.ToString() + ".");
            }            
            return true;
        }
    }
}
