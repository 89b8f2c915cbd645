using RalmeTec.Common;
using System;
using System.Collections.Generic;

namespace RalmeTec.OptimizerMechanism
{
    /// <summary>
    /// Runs a step carried out by a class of this program: the step's command is the full name
    /// of an IInternalOptimizer, built with the step's parameters when it takes them.
    /// </summary>
    internal class InternalClassOptimizer : IOptimizer
    {
        public bool Optimize(Dictionary<string, string> dtInParams, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = string.Empty;
            try
            {
                string strClassName = dtInParams[InternalClassParams.command.ToString()];
                Type internalClass = typeof(InternalClassOptimizer).Assembly.GetType(strClassName);
                if (internalClass == null || !typeof(IInternalOptimizer).IsAssignableFrom(internalClass))
                {
                    throw new NotImplementedException("Internal class " + strClassName + " not implemented.");
                }

                var optimizer = (IInternalOptimizer)(internalClass.GetConstructor(new[] { typeof(Dictionary<string, string>) }) != null
                    ? Activator.CreateInstance(internalClass, dtInParams)
                    : Activator.CreateInstance(internalClass));
                if (!optimizer.Execute())
                {
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = OptimizationManager.ModuleName + " The internal class " + strClassName + " failed.";
                    return false;
                }
                return true;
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
