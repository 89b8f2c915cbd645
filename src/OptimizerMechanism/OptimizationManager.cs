using Logger = _Logger;
using RalmeTec.Common;
using RalmeTec.ConditionVerify;
using RalmeTec.RestoreMechanism;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Xml;

namespace RalmeTec.OptimizerMechanism
{
    public class OptimizationManager : IOptimizationManager
    {
        private readonly IOptimizerXmlParser _objOptimizerXmlParser;
        private readonly IProgressReporter _progressReporter;
        private readonly IConditionHelper _conditionHelper;

        public OptimizationManager(IOptimizerXmlParser objOptimizerXmlParser, IConditionHelper conditionHelper, IProgressReporter progressReporter)
        {
            _objOptimizerXmlParser = objOptimizerXmlParser ?? throw new ArgumentNullException();
            _progressReporter = progressReporter ?? throw new ArgumentNullException();
            _conditionHelper = conditionHelper ?? throw new ArgumentNullException();
        }

        #region private
        public static string ModuleName { get { return "[Error-> Registry Optimizer Module]"; } }

        /// <summary>
        /// Turns a LocalParams into the result, errorCode and errorString entries. Skip gives
        /// SKIPPED whatever the error. Error -3 gives UNKNOWN, and only FAILED is logged at error
        /// level.
        /// </summary>
        private static Dictionary<string, string> GetResultDictionary(LocalParams localParams)
        {
            Dictionary<string, string> resultCollection = new Dictionary<string, string>(3);
            string resultValue = ResultValue.SKIPPED.ToString();

            if (!localParams.Skip)
            {
                if (localParams.Error == (int)ResultValue.UNKNOWN)
                {
                    resultValue = ResultValue.UNKNOWN.ToString();
                }
                else
                {
                    resultValue = (localParams.Result) ? ResultValue.SUCCESS.ToString() : ResultValue.FAILED.ToString();
                }
            }
            resultCollection[Result.result.ToString()] = resultValue;
            resultCollection[Result.errorCode.ToString()] = localParams.Error.ToString();
            resultCollection[Result.errorString.ToString()] = localParams.Message;

            Logger.LogLevel logLevel = Logger.LogLevel.Information;
            string logMessage = "The Action status is " + resultValue + ".";
            if (resultValue == ResultValue.FAILED.ToString())
            {
                logMessage = logMessage + " Error " + localParams.Error.ToString() + ": " + localParams.Message;
                logLevel = Logger.LogLevel.Error;
            }
            Logger.Logger.Write(logLevel, logMessage);
            return resultCollection;
        }

        internal delegate bool LocalRunMethod(XmlNode actionNode, ActionType eActionType,
                                      Dictionary<string, string> dtParams, bool bRollback,
                                      out Dictionary<string, string> dtResult);

        /// <summary>
        /// Runs the template actions from the resume index up to actionCount. It returns false for
        /// an empty template, and false if any step fails while the loop still carries on.
        /// </summary>
        private bool Exec(bool bRollback, out int iErrorCode,
            out string strErrorMessage, LocalRunMethod runActionFunc, bool askUser = true)
        {
            iErrorCode = 0;
            strErrorMessage = "";

            int actionCount = _objOptimizerXmlParser.GetTotalActionCount();

            if (0 == actionCount)
            {
                return false;
            }

            bool optimizationResult = true;
            string optimizationType = (bRollback) ? ActionType.rollback.ToString() : ActionType.optimization.ToString();

            // The loop starts from the index the parser gives back, so a run resumed after a
            // reboot skips steps already done. The != test means a start index above actionCount
            // would never end.
            for (int actionStepIndex = _objOptimizerXmlParser.GetNewActionIndexAndRemoveLast(); actionStepIndex != actionCount; actionStepIndex++)
            {
                ActionType eActionType = ActionType.optimization;
                string stepName = _objOptimizerXmlParser.GetStepNameOfAction(actionStepIndex);
                string localStepName = _objOptimizerXmlParser.GetLocalStepNameOfAction(actionStepIndex);

                try
                {
                    Logger.Logger.Write(Logger.LogLevel.Debug, "Executing action number: " + actionStepIndex.ToString());
                    if (_progressReporter != null)
                    {
                        // Progress reflects steps started, not steps finished. For example, with
                        // index 3 of 12 it reports 25, so 100 is never reported from inside the
                        // loop.
                        double value = (((double)actionStepIndex / actionCount) * 100);
                        Logger.Logger.Write(Logger.LogLevel.Trace, "Total " + value.ToString(CultureInfo.InvariantCulture) + "% Action Execution completed.");
                        _progressReporter.ReportProgress(Convert.ToInt32(value), stepName);
                    }

                    // An optimization step runs only when the actual value differs from the
                    // expected one. A rollback step runs only when the parser marks it valid.
                    bool bIsValid = (bRollback)
                                ? _objOptimizerXmlParser.IsRollbackValid(actionStepIndex)
                                : !_objOptimizerXmlParser.CompareActualExpected(actionStepIndex);

                    if (false == bIsValid)
                    {
                        Logger.Logger.Write(Logger.LogLevel.Information, "Skipping the " + ((bRollback) ? ActionType.rollback.ToString() : ActionType.optimization.ToString()) + " of step " + stepName);
                        continue;
                    }

                    Dictionary<string, string> tmpParams;
                    XmlNode actionNode;
                    bool bGotAction = _objOptimizerXmlParser.GetAction(actionStepIndex, out eActionType, bRollback, out tmpParams, out actionNode);
                    Dictionary<string, string> tmpResult = null;
                    bool runSuccess = false;
                    if (bGotAction)
                    {
                        runSuccess = runActionFunc(actionNode, eActionType, tmpParams, bRollback, out tmpResult);
                    }

                    // A step whose parameters cannot be read is recorded as SKIPPED but still
                    // makes the overall result false. A step that fails to run is recorded as
                    // FAILED.
                    if (false == bGotAction || false == runSuccess)
                    {
                        optimizationResult = false;
                        iErrorCode = CommonHelper.ErrorCode;
                        strErrorMessage = string.Empty;
                        bool bSkip = false;
                        if (!bGotAction)
                        {
                            strErrorMessage = ModuleName + "Failed to get Action parameters of step " + stepName + ". Please check template.";
                            bSkip = true;
                        }
                        else
                        {
                            strErrorMessage = ModuleName + "Failed to execute Action of step " + stepName + " & of type " + eActionType.ToString() + ".";
                        }
                        Logger.Logger.Write(Logger.LogLevel.Error, strErrorMessage);
                        tmpResult = GetResultDictionary(new LocalParams { Error = iErrorCode, Message = strErrorMessage, Skip = bSkip, Result = optimizationResult });
                    }

                    if (!_objOptimizerXmlParser.SetActionResult(actionStepIndex, optimizationType, tmpResult))
                    {
                        Logger.Logger.Write(Logger.LogLevel.Debug, "Falied to set the result of " + eActionType.ToString() + " for step " + stepName);
                    }

                    // Reboot handling applies only to optimization. If a step that needs a reboot
                    // failed, the user chooses to stop the loop or move to the next step without
                    // rebooting. With askUser false, the code goes on to the reboot check.
                    if (!bRollback)
                    {
                        if (_objOptimizerXmlParser.IsRebootRequired(actionStepIndex))
                        {
                            // tmpResult is set on every path that reaches here, either by Run or
                            // by the failure branch above.
                            if (tmpResult[Result.result.ToString()].ToLower().Equals(ResultValue.SUCCESS.ToString().ToLower()) == false)
                            {
                                if (askUser == true)
                                {
                                    System.Windows.MessageBoxResult msgResult = System.Windows.MessageBox.Show("The optimization for step \"" + stepName + "\" has failed. The system reboot has been aborted. Do you want to continue with the remaining optimization ?",
                                                                               "Optimization failed", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No);
                                    if (msgResult == System.Windows.MessageBoxResult.No)
                                        break;

                                    else
                                        continue;
                                }
                            }
                        }

                        // The template is saved before the reboot so the run can resume at the
                        // recorded step. Environment.Exit ends the process, so nothing after this
                        // runs for the current run.
                        if (_objOptimizerXmlParser.SetLastRebootIdIfRequired(actionStepIndex))
                        {
                            //Save the Optimization Template for resuming Optimization after reboot
                            OptimizeAfterReboot.Instance.SaveState(new RestoreOptimization(OptimizeAfterReboot.ReceiverCollection.CONFIGURATION, "restoreOptimization", _objOptimizerXmlParser.GetOptimizeTemplateDoc()));
                            OptimizeAfterReboot.SaveInstance();

                            /* Perform system reboot and start optimization */
                            String userName, password;
                            bool result = _objOptimizerXmlParser.IsDefaultLoginEntry(out userName, out password);
                            OptimizeAfterReboot.PerformRebootAndLaunch(result, userName, password);
                            Environment.Exit(0);
                        }
                    }
                }
                catch (Exception exc)
                {
                    optimizationResult = false;
                    Logger.Logger.Write(Logger.LogLevel.Debug, "Unexpected Exception occurred.");
                    Logger.Logger.Write(Logger.LogLevel.Error, exc);
                    iErrorCode = CommonHelper.GetErrorCode(exc);
                    strErrorMessage = ModuleName + "Failed to execute Action of step " + stepName + " & of type " + eActionType.ToString() + ".";
                    Logger.Logger.Write(Logger.LogLevel.Error, strErrorMessage);
                }
            }

            return optimizationResult;
        }

        /// <summary>
        /// Picks the concrete method name for the action and, for a rollback, swaps in the
        /// previously collected actual value. An unmet condition marks the step skipped before any
        /// parameter changes.
        /// </summary>
        private void SelectActionWithParameters(XmlNode actionNode, ref LocalParams localParams, IDictionary<string, string> dtParams)
        {
            // A rollback is treated as a restore unless the step declares its own customRollback
            // action. InternalClass and ShellExecute steps have no restore value, so they are
            // skipped.
            bool bRestore = (localParams.Rollback && (ActionType.customRollback.ToString() != dtParams[ActionType.customAction.ToString()]));
            bool bConditionMet = _conditionHelper.MeetCondition(actionNode);
            if (false == bConditionMet)
            {
                localParams.Skip = true;
                return;
            }
            switch (localParams.Action)
            {
                case ActionType.InternalClass:
                    {
                        dtParams[RegistryParams.methodName.ToString()] = MethodName.Create.ToString();
                        if (bRestore)
                        {
                            localParams.Skip = true;
                            return;
                        }
                        break;
                    }
                case ActionType.Registry:
                    {
                        string strRegCommand = dtParams[RegistryParams.command.ToString()];
                        Logger.Logger.Write(localParams.Action.ToString() + " " + strRegCommand.ToUpper());
                        // Enum.Parse is case-sensitive and throws on an unknown command, and Run
                        // catches that exception. So the default branch is reached only by defined
                        // enum values this switch does not handle.
                        switch ((RegistryCommands)Enum.Parse(typeof(RegistryCommands), strRegCommand))
                        {
                            case RegistryCommands.LOAD:
                                {
                                    dtParams[RegistryParams.methodName.ToString()] = MethodName.Load.ToString();
                                    break;
                                }
                            case RegistryCommands.ADD:
                                {
                                    // During a restore, the value is deleted if the step names no
                                    // value or had no value before ("N.A"). Otherwise the previous
                                    // data is written back, or the value is deleted when
                                    // collection reported an error.
                                    if (bRestore)
                                    {
                                        String existingValue = dtParams[Result.actualValue.ToString()];
                                        String existingErrorCode = dtParams[Result.collectionErrorCode.ToString()];
                                        if ("" == dtParams[RegistryParams.valueName.ToString()] || "N.A" == existingValue)
                                        {
                                            dtParams[RegistryParams.methodName.ToString()] = MethodName.DeleteValue.ToString();
                                        }
                                        else if ("" != existingValue || "0" == existingErrorCode || "" == existingErrorCode)
                                        {
                                            dtParams[RegistryParams.methodName.ToString()] = MethodName.CreateKey.ToString();
                                            dtParams[RegistryParams.data.ToString()] = existingValue;
                                        }
                                        else
                                        {
                                            dtParams[RegistryParams.methodName.ToString()] = MethodName.DeleteValue.ToString();
                                        }
                                    }
                                    else
                                    {
                                        dtParams[RegistryParams.methodName.ToString()] = MethodName.CreateKey.ToString();
                                    }
                                    break;
                                }
                            case RegistryCommands.DELETEKEY:
                                {
                                    dtParams[RegistryParams.methodName.ToString()] = MethodName.DeleteKey.ToString();
                                    break;
                                }
                            case RegistryCommands.DELETEVALUE:
                                {
                                    dtParams[RegistryParams.methodName.ToString()] = MethodName.DeleteValue.ToString();
                                    break;
                                }
                            case RegistryCommands.UNLOAD:
                                {
                                    dtParams[RegistryParams.methodName.ToString()] = MethodName.Unload.ToString();
                                    break;
                                }
                            default:
                                {
                                    localParams.Skip = true;
                                    localParams.Error = CommonHelper.ErrorCode;
                                    localParams.Message = "The registry Command: " + strRegCommand + " is not implemented.";
                                    break;
                                }
                        }
                        break;
                    }
                case ActionType.Service:
                    {
                        string changeProperty;
                        if (dtParams.ContainsKey(ServiceParams.startMode.ToString()))
                        {
                            dtParams[RegistryParams.methodName.ToString()] = MethodName.ChangeStartMode.ToString();
                            changeProperty = ServiceParams.startMode.ToString();
                        }
                        else
                        {
                            dtParams[RegistryParams.methodName.ToString()] = MethodName.Change.ToString();
                            changeProperty = ServiceParams.attributeName.ToString();
                        }
                        // A service restore puts back the collected start mode or attribute as the
                        // target value: the part before the collected state ("Auto , Running").
                        if (bRestore)
                        {
                            dtParams[changeProperty] = dtParams[Result.actualValue.ToString()].Split(',')[0].Trim();
                            break;
                        }
                        break;
                    }
                case ActionType.ShellExecute:
                    {
                        dtParams[RegistryParams.methodName.ToString()] = MethodName.Create.ToString();
                        if (bRestore)
                        {
                            localParams.Skip = true;
                            return;
                        }
                        break;
                    }
                case ActionType.SchTasks:
                    {
                        dtParams[RegistryParams.methodName.ToString()] = MethodName.ChangeTaskState.ToString();
                        if (bRestore)
                        {
                            dtParams[SchTasksParams.status.ToString()] = dtParams[Result.actualValue.ToString()];
                            break;
                        }
                        break;
                    }
                default:
                    {
                        localParams.Skip = true;
                        localParams.Error = CommonHelper.ErrorCode;
                        localParams.Message = string.Format("Invalid Action {0}", localParams.Action);
                        break;
                    }
            }
        }

        /// <summary>
        /// It returns true whenever the step was skipped or its optimizer ran, even if the step
        /// failed; the outcome is in dtResult. It returns false only when no optimizer could be built or an exception was
        /// thrown.
        /// </summary>
        private bool Run(XmlNode actionNode, ActionType eActionType, Dictionary<string, string> dtParams,
                         bool bRollback, out Dictionary<string, string> dtResult)
        {
            Logger.Logger.Write(Logger.LogLevel.Information, string.Format("Executing Action of type {0}", eActionType));
            dtResult = new Dictionary<string, string>();
            try
            {
                LocalParams localParams = new LocalParams { Action = eActionType, Rollback = bRollback, Skip = false };
                // A step skipped during selection is reported as skipped and its optimizer is not
                // run.
                SelectActionWithParameters(actionNode, ref localParams, dtParams);
                if (localParams.Skip)
                {
                    dtResult = GetResultDictionary(localParams);
                    return true;
                }
                IOptimizer optBase = OptimizerClassFactory.CreateOptimizer(eActionType, dtParams);
                if (optBase == null)
                {
                    return false;
                }

                int errorCode;
                string message;
                localParams.Result = optBase.Optimize(dtParams, out errorCode, out message);
                localParams.Message = message;
                localParams.Error = errorCode;
                dtResult = GetResultDictionary(localParams);
                return true;
            }
            catch (Exception exc)
            {
                Logger.Logger.Write(Logger.LogLevel.Debug, "Unexpected Exception occurred.");
                Logger.Logger.Write(Logger.LogLevel.Error, exc);
            }
            return false;
        }
        #endregion

        #region public method

        /// <summary>
        /// The Default user hive is loaded at HKEY_USERS\temp for the run and always unloaded in
        /// finally. The error code and message returned are those of Exec.
        /// </summary>
        public bool Optimize(bool bRollback, out int iErrorCode, out string strErrorMessage)
        {
            try
            {
                Logger.Logger.Write(Logger.LogLevel.Information, "Executing Request for " + ((bRollback) ? ActionType.rollback.ToString() : ActionType.optimization.ToString()));
                if (!RegistryHelper.Instance.Load(".", ModuleName, @"HKEY_USERS\temp", @"C:\Users\Default\NTUSER.DAT",
                                                        out iErrorCode, out strErrorMessage))
                {
                    Logger.Logger.Write(Logger.LogLevel.Error, iErrorCode.ToString() + ": " + strErrorMessage);
                }
                bool optimizationResult = this.Exec(bRollback, out iErrorCode, out strErrorMessage, this.Run);
                Logger.Logger.Write((optimizationResult) ? Logger.LogLevel.Information : Logger.LogLevel.Error, "Status of Request for " + ((bRollback) ? ActionType.rollback.ToString() : ActionType.optimization.ToString()) + " is " + iErrorCode.ToString() + ": " + strErrorMessage);
                return optimizationResult;
            }
            finally
            {
                RegistryHelper.Instance.Unload(".", ModuleName, @"HKEY_USERS\temp", out _, out _);
            }
        }

        #endregion
    }
}
