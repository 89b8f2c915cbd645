namespace RalmeTec.OptimizerMechanism
{
    #region usings
    using RalmeTec.Common;
    using System;
    using System.Collections.Generic;
    
    #endregion usings

    /// <summary>
    /// WmiScheduleOptimizer class implementing the IScheduleOptimizer interface.
    /// </summary>
    
    internal class WmiScheduleOptimizer : IScheduleOptimizer
    {
        readonly ITaskServiceWrapper _mTService;
        readonly IScheduledTaskHelper _helper;

        /// <summary>
        /// IScheduleOptimizer interface for the Windows Optimization class
        /// </summary>
        /// <param name="wrapper">ITaskService interface</param>
        public WmiScheduleOptimizer(ITaskServiceWrapper wrapper, IScheduledTaskHelper helper)
        {
            _mTService = wrapper ?? throw new ArgumentNullException("ITaskServiceWrapper parameter is NULL");
            _helper = helper ?? throw new ArgumentNullException("IScheduledTaskHelper parameter is NULL");
        }

        /// <summary>
        /// Optimizes entity, based on dictionary Parameter input
        /// </summary>
        /// <param name="dtInParams">parameters of type dictionary, as a input</param>
        /// <param name="iErrorCode">errorcode of type integer, out parameter </param>
        /// <param name="strErrorMessage">error message of type string, out parameter</param>
        /// <returns>Status of execution of optimization. True - if success, False - Otherwise</returns>
        public bool Optimize(Dictionary<string, string> dtInParams, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = string.Empty;
            try
            {
                if (dtInParams == null || dtInParams.Count == 0)
                {
                    throw new ArgumentException("WmiCommandLineOptimizer: Parameter list is empty");
                }
                //check if method name is provided
                if (!dtInParams.ContainsKey(RegistryParams.methodName.ToString()))
                {
                    throw new ArgumentException("WmiScheduleOptimizer: Parameter MethodName not provided");
                }

                if (((MethodName)Enum.Parse(typeof(MethodName), dtInParams[RegistryParams.methodName.ToString()])) == MethodName.ChangeTaskState)
                {
                    if (!dtInParams.ContainsKey(SchTasksParams.taskName.ToString()))
                    {
                        throw new ArgumentException("WmiScheduleOptimizer: Parameter taskName not provided");
                    }
                    if (!dtInParams.ContainsKey(SchTasksParams.status.ToString()))
                    {
                        throw new ArgumentException("WmiScheduleOptimizer: Parameter status not provided");
                    }
                    string strTaskName = dtInParams[SchTasksParams.taskName.ToString()];
                    string strState = dtInParams[SchTasksParams.status.ToString()];
                    if (dtInParams.ContainsKey(SchTasksParams.elevated.ToString()) && bool.Parse(dtInParams[SchTasksParams.elevated.ToString()]))
                    {
                        // Elevated tasks are handed to the helper with the raw state string, with
                        // no ENABLED or DISABLED check.
                        return _helper.RunTask(strTaskName, strState);
                    }

                    // The state match ignores case, whatever the current culture.
                    switch (strState.ToUpperInvariant())
                    {
                        case "DISABLED":
                            return _mTService.SetTaskStatusEnabled(strTaskName, false);
                        case "ENABLED":
                            return _mTService.SetTaskStatusEnabled(strTaskName, true);
                        default:
                            _Logger.Logger.Write(_Logger.LogLevel.Debug, "Invalid task state " + strState);
                            throw new Exception(OptimizationManager.ModuleName + " Invalid state " + strState + " for task " + strTaskName + ". Check In parameters.");
                    }
                }
                else
                {
                    // This code is replaced in the catch block by GetErrorCode for the thrown
                    // exception.
                    iErrorCode = CommonHelper.ErrorCode;
                    throw new Exception("The registry Method: " + dtInParams[RegistryParams.methodName.ToString()] + " has not implemented.");
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, ex);
                strErrorMessage = ex.Message;
                iErrorCode = CommonHelper.GetErrorCode(ex);
                return false;
            }
        }
    }
}
