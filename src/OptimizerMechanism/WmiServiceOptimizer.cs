namespace RalmeTec.OptimizerMechanism
{
    #region usings
    using RalmeTec.Common;
    using System;
    using System.Collections.Generic;
    #endregion usings

    /// <summary>
    /// WmiServiceOptimizer class implementing the IServiceOptimizer interface.
    /// </summary>
    internal class WmiServiceOptimizer : IServiceOptimizer
    {
        IManagementClassWrapper _wrapper;

        /// <summary>
        /// IServiceOptimizer interface for the Windows Optimization class
        /// </summary>
        /// <param name="wrapper"> IManagementClassWrapper Interface for accessing WMI classes</param>
        public WmiServiceOptimizer(IManagementClassWrapper wrapper)
        {
            _wrapper = wrapper ?? throw new ArgumentNullException("WmiServiceOptimizer argument is null");
        }


        /// <summary>
        /// Changes the start mode of service
        /// </summary>
        /// <param name="strServiceName">service name</param>
        /// <param name="strStartMode">start mode e.g. Automatic, Manual,Disabled</param>
        /// <param name="iErrorCode">return error code</param>
        /// <param name="strErrorMessage">return error message</param>
        /// <returns>True if success, otherwise false</returns>
        private bool ChangeServiceStartMode(string strServiceName, string strStartMode,
            out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = string.Empty;
            string strWmiStartMode = strStartMode;
            try
            {
                if (string.Equals(strWmiStartMode.ToUpper(), "AUTO"))
                {
                    strWmiStartMode = Enum.GetName(typeof(ServiceStartMode), ServiceStartMode.Automatic);
                }

                _Logger.Logger.Write("changing the start mode of service " + strServiceName + " to " + strWmiStartMode);
                uint uiReturn = _wrapper.ExecuteMethodWithParameters(MethodName.ChangeStartMode.ToString(), strWmiStartMode, strServiceName);
                if (uiReturn != 0)
                {
                    //failed to change the start mode
                    throw new Exception(OptimizationManager.ModuleName + " Failed to change start mode of service " + strServiceName + " to " + strWmiStartMode + ".");
                }
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, ex);
                iErrorCode = CommonHelper.GetErrorCode(ex);
                strErrorMessage = ex.Message;
                return false;
            }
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
                    throw new ArgumentException("WmiServiceOptimize: Parameter methodName not provided");
                }

                // Enum.Parse throws on an unknown name. Both Change and any other member end up as
                // NotImplementedException, which is caught and returned as false.
                MethodName mn = (MethodName)Enum.Parse(typeof(MethodName), dtInParams[ServiceParams.methodName.ToString()]);
                switch (mn)
                {
                    case MethodName.ChangeStartMode:
                        //check if ChangeStartMode is provided
                        if (!dtInParams.ContainsKey(ServiceParams.serviceName.ToString()))
                        {
                            throw new ArgumentException("WmiServiceOptimize: Parameter serviceName not provided");
                        }
                        if (!dtInParams.ContainsKey(ServiceParams.startMode.ToString()))
                        {
                            throw new ArgumentException("WmiServiceOptimize: Parameter startMode not provided");
                        }
                        string strService = dtInParams[ServiceParams.serviceName.ToString()];
                        string strStartMode = dtInParams[ServiceParams.startMode.ToString()];
                        return ChangeServiceStartMode(strService, strStartMode,
                            out iErrorCode, out strErrorMessage);

                    case MethodName.Change:
                        throw new NotImplementedException("The Service optimization Method: Change has not implemented.");

                    default:
                        throw new NotImplementedException("The Service optimization Method: Change has not implemented.");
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
