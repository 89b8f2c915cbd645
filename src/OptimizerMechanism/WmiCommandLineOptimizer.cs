namespace RalmeTec.OptimizerMechanism
{
    #region usings
    using RalmeTec.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Management;
    #endregion usings

    /// <summary>
    /// WMI CommandLine Optimizer class implementing the ICommandLineOptimizer interface
    /// </summary>
    public class WmiCommandLineOptimizer : ICommandLineOptimizer
    {
        /// <summary>
        /// Process id returned by Win32_Process.Create. The stop-event handler reads it under
        /// _lockthis to match the arriving event against it.
        /// </summary>
        uint _mUiProcessId;
        /// <summary>
        /// Exit status copied from the matching stop event. It stays 0 until that event arrives.
        /// </summary>
        int _mIExitCode;
        int _mIReturnValue;
        /// <summary>
        /// Exit status by process id of the processes that stopped while _mUiProcessId was 0, that
        /// is before Win32_Process.Create returned the id; a command that ends that early is found
        /// here.
        /// </summary>
        readonly Dictionary<uint, int> _mDtEarlyExitCodes = new Dictionary<uint, int>();
        /// <summary>
        /// Guards _mUiProcessId, _mIExitCode and _mDtEarlyExitCodes, which are written on the
        /// calling thread and on the WMI event thread.
        /// </summary>
        object _lockthis = new object();
        readonly IManualResetEventWrapper _mMrEvent;
        readonly IManagementEventWatcherWrapper _mMWatcher;
        readonly IManagementClassWrapper _mMcProcess;
        readonly IManagementClassWrapper _mMcProcStUpInfo;

        /// <summary>
        /// Constructor for WmiCommandLineOptimizer class
        /// </summary>
        /// <param name="mrEvent">IManualResetEvent wrapper interface for manualResetEvent</param>
        /// <param name="mWatcher">IManagementEventWatcher wrapper interface for managementEventWatcher.</param>
        /// <param name="mcProcess">IManagementClass interface for Win32_Process </param>
        /// <param name="mcProcStUpInfo">IManagementClass interface for Win32_ProcessStartup_Information </param>
        public WmiCommandLineOptimizer(IManualResetEventWrapper mrEvent,
            IManagementEventWatcherWrapper mWatcher,
            IManagementClassWrapper mcProcess,
            IManagementClassWrapper mcProcStUpInfo)
        {
            _mMrEvent = mrEvent ?? throw new ArgumentNullException();
            _mMWatcher = mWatcher ?? throw new ArgumentNullException();
            _mMcProcess = mcProcess ?? throw new ArgumentNullException();
            _mMcProcStUpInfo = mcProcStUpInfo ?? throw new ArgumentNullException();
            _mIExitCode = 0;
            _mUiProcessId = 0;
            _mIReturnValue = 0;
        }


        /// <summary>
        /// Commands that match these fragments run with a visible window and get three times the
        /// normal timeout. The matching is an ordinal, case-sensitive substring test.
        /// </summary>
        private static bool IsShowExecutingWindow(string strCommand)
        {
            if ((strCommand.Contains("/cleanup-image /startcomponentcleanup")) || (strCommand.Contains("compact /compactos:always"))
                || (strCommand.Contains("ngen executequeueditems")) || strCommand.Contains(@"DiskCleanup\script.bat"))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Starts strCommand through Win32_Process.Create and blocks until the matching stop event
        /// arrives or iTimeOutInMs passes. It returns false on a creation failure, on a timeout, or
        /// on a non-zero exit code other than an accepted 3010.
        /// </summary>
        private bool Execute(string strCommand, int iTimeOutInMs, bool bRebootRequired, out int iErrorCode, out string strErrorMessage)
        {
            bool bSuccess = false;
            iErrorCode = 0;
            strErrorMessage = string.Empty;
            try
            {
                // Each call waits for its own process: no id, exit code or event of an earlier
                // call is kept.
                lock (_lockthis)
                {
                    _mUiProcessId = 0;
                    _mIExitCode = 0;
                    _mDtEarlyExitCodes.Clear();
                }
                _mIReturnValue = 0;
                _mMrEvent.Reset();
                // The watcher is subscribed and started before the process is created, so a
                // process that ends quickly still raises an event.
                _mMWatcher.AddEvent(ProcessStopEventArrived);
                _mMWatcher.Start();

                using (ManagementBaseObject inParamsProcess = _mMcProcess.GetMethodParameters(MethodName.Create.ToString()))
                {
                    if (inParamsProcess == null)
                    {
                        strErrorMessage = OptimizationManager.ModuleName + " InvokeMethod failed to execute properly with command " + strCommand;
                        iErrorCode = CommonHelper.ErrorCode;
                        return false;
                    }
                    // Add the input parameters.
                    inParamsProcess["CommandLine"] = strCommand;
                    // The command runs from the application folder, so relative paths in the
                    // command resolve against it.
                    inParamsProcess["CurrentDirectory"] = AppDomain.CurrentDomain.BaseDirectory;

                    if (IsShowExecutingWindow(strCommand))
                    {
                        _mMcProcStUpInfo.AddProperty("ShowWindow", 1);
                        // For example, a 30 minute timeout of 1,800,000 ms becomes 5,400,000 ms
                        // for these long-running commands.
                        iTimeOutInMs *= 3;
                    }
                    else
                    {
                        _mMcProcStUpInfo.AddProperty("ShowWindow", 0);
                    }

                    inParamsProcess["ProcessStartupInformation"] = _mMcProcStUpInfo.Get();

                    //Method Execution
                    using (ManagementBaseObject outParams = _mMcProcess.InvokeMethod(MethodName.Create.ToString(), inParamsProcess, null))
                    {
                        if (outParams == null)
                        {
                            strErrorMessage = OptimizationManager.ModuleName + " InvokeMethod failed to execute properly with command " + strCommand;
                            iErrorCode = CommonHelper.ErrorCode;
                            return false;
                        }
                        // A non-zero value here means the process was never started, so there is
                        // no exit code to wait for.
                        _mIReturnValue = Convert.ToInt32(outParams["returnValue"]);
                        if (_mIReturnValue != 0)
                        {
                            strErrorMessage = OptimizationManager.ModuleName + " Failed to execute the command " + strCommand;
                            iErrorCode = _mIReturnValue;
                            return false;
                        }
                        lock (_lockthis)
                        {
                            // The id is published under the lock so that the event handler
                            // compares each event against the id of this process; a process that
                            // has already stopped is taken from the early exits.
                            _mUiProcessId = (uint)outParams["processId"];
                            if (_mDtEarlyExitCodes.TryGetValue(_mUiProcessId, out _mIExitCode))
                            {
                                _mMrEvent.Set();
                            }
                        }
                        // On timeout the process is not stopped.
                        if (_mMrEvent.WaitOne(iTimeOutInMs, false) == false)
                        {
                            strErrorMessage = OptimizationManager.ModuleName + " The command " + strCommand + " did not finish within " + iTimeOutInMs.ToString() + " ms.";
                            iErrorCode = CommonHelper.ErrorCode;
                            return false;
                        }
                    }
                }
                _Logger.Logger.Write("Process ID: " + _mUiProcessId.ToString());
                _Logger.Logger.Write("Reture value of process Creation: " + _mIReturnValue.ToString());
                _Logger.Logger.Write("Exit code of process: " + _mIExitCode.ToString());
                if (_mIExitCode != 0)
                {
                    //Exit code 3010 -	Successful completion, but a restart is required
                    if ((_mIExitCode == (int)ResultValue.REBOOT_REQUIRED) && bRebootRequired)
                    {
                        bSuccess = true;
                    }
                    else
                    {
                        strErrorMessage = OptimizationManager.ModuleName + " The command " + strCommand + " executed but returns an error.";
                        iErrorCode = _mIExitCode;
                        return false;
                    }
                }
                else
                {
                    bSuccess = true;
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Debug, ex);
                // A non-zero creation return value here means the exception came after a failed
                // start. Otherwise the process had already been created.
                if (_mIReturnValue != 0)
                {
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to execute the command " + strCommand;
                }
                else
                {
                    // The command executed but returns an error
                    strErrorMessage = OptimizationManager.ModuleName + " The command " + strCommand + " executed but returns an error.";
                }
                iErrorCode = CommonHelper.GetErrorCode(ex);
            }
            finally
            {
                // The watcher is stopped and the handler removed on every path, so a later call
                // starts with one handler.
                _mMWatcher.Stop();
                _mMWatcher.RemoveEvent(ProcessStopEventArrived);
            }
            return bSuccess;
        }


        /// <summary>
        /// Event arrived function to notify the process end event
        /// </summary>
        /// <param name="sender">Event generator instance</param>
        /// <param name="eaeArgs">Information about the arrived event</param>
        private void ProcessStopEventArrived(object sender, EventArrivedEventArgs eaeArgs)
        {
            lock (_lockthis)
            {
                if ((uint)eaeArgs.NewEvent.Properties["ProcessId"].Value == _mUiProcessId)
                {
                    // ExitStatus comes boxed as uint. It is unboxed first and then cast, so large
                    // values wrap into negative ints.
                    _mIExitCode = (int)(uint)eaeArgs.NewEvent.Properties["ExitStatus"].Value;
                    _mMrEvent.Set();
                }
                else if (_mUiProcessId == 0)
                {
                    // Create has not returned the id yet: the exit is kept for Execute to match.
                    _mDtEarlyExitCodes[(uint)eaeArgs.NewEvent.Properties["ProcessId"].Value] = (int)(uint)eaeArgs.NewEvent.Properties["ExitStatus"].Value;
                }
            }
        }

        /// <summary>
        /// Converts the timeout from min into milli second
        /// </summary>
        /// <param name="strTimeOut">timeout value to be converted. This value is in min</param>
        /// <returns>the converted value in milli-seconds</returns>
        private int ConvertTimeOut(string strTimeOut)
        {
            int iTimeOutInMs;
            int iDefTimeOut = (int)ShellExecuteParams.timeOut;
            try
            {
                if (int.TryParse(strTimeOut, out iTimeOutInMs))
                {
                    // For example, "5" becomes 300,000 ms. Unchecked multiplication wraps to a
                    // negative value when the input is above about 35,791 minutes, and the floor
                    // check then replaces it with the default.
                    iTimeOutInMs *= 60000; // convert from min to ms

                    if (iDefTimeOut > iTimeOutInMs)
                    {
                        _Logger.Logger.Write(_Logger.LogLevel.Debug, string.Format("The provided time out [{0} min] is less than ", iTimeOutInMs / 60000) +
                                                                     string.Format("default timeout so using default timeout [{0} min.].", iDefTimeOut / 60000));
                        iTimeOutInMs = iDefTimeOut;
                    }
                }
                else
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Debug, string.Format("The provided time out [{0} min.] is invalid so using default timeout [{1} min.].",
                                                strTimeOut, iDefTimeOut / 60000));
                    iTimeOutInMs = iDefTimeOut;
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Debug, ex);
                iTimeOutInMs = iDefTimeOut;
            }
            return iTimeOutInMs;
        }

        /// <summary>
        /// Executes the command line specific optimization based on provided method name
        /// </summary>
        /// <param name="dtInParams">Optimization parameters as a dictionary</param>
        /// <param name="iErrorCode">out parameter errorcode of type integer</param>
        /// <param name="strErrorMessage">out parameter error messasge of type string</param>
        /// <returns>Status of execution of optimization. True - if success, False - Otherwise</returns>
        public bool Optimize(Dictionary<string, string> dtInParams, out int iErrorCode, out string strErrorMessage)
        {
            try
            {
                if (dtInParams == null || dtInParams.Count == 0)
                {
                    throw new ArgumentException("WmiCommandLineOptimizer: Parameter list is empty");
                }
                //check if method name is provided
                if(!dtInParams.ContainsKey(RegistryParams.methodName.ToString()))
                {
                    throw new ArgumentException("WmiCommandLineOptimizer: Parameter methodName not provided");
                }
                //get method name
                MethodName mn = (MethodName)Enum.Parse(typeof(MethodName), dtInParams[ShellExecuteParams.methodName.ToString()]);
                if (mn == MethodName.Create)
                {
                    if (!dtInParams.ContainsKey(ShellExecuteParams.command.ToString()))
                    {
                        throw new ArgumentException("WmiCommandLineOptimizer: Parameter Command not provided");
                    }
                    string strCommand = dtInParams[ShellExecuteParams.command.ToString()];
                    // The isRebootRequired, timeOut and elevated entries are read with the
                    // indexer, so a missing key throws KeyNotFoundException and the call returns
                    // false.
                    if (!bool.TryParse(dtInParams[AttributeName.isRebootRequired.ToString()], out bool bRebootReq))
                    {
                        bRebootReq = false;
                        _Logger.Logger.Write(_Logger.LogLevel.Debug, "isRebootRequired value is invalid. Using <false> as default value.");
                    }
                    int iTimeOutInMs = ConvertTimeOut(dtInParams[ShellExecuteParams.timeOut.ToString()]);
                    _Logger.Logger.Write(string.Format("Executing the command {0} with time out {1}", strCommand, iTimeOutInMs));
                    return Execute(strCommand, iTimeOutInMs, bRebootReq, out iErrorCode, out strErrorMessage);
                }
                else
                {
                    throw new NotImplementedException("WmiCommandLineOptimizer: Parameter Command not provided");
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
