namespace RalmeTec.OptimizerMechanism
{
    #region usings
    using RalmeTec.Common;
    using AnalyzeViewModel = RalmeTec.ViewModel.AnalyzeViewModel;
    using System;
    using System.Collections.Generic;
    #endregion usings

    /// <summary>
    /// WmiRegistryOptimizer class implementing the IRegistryOptimizer interface.
    /// </summary>
    internal class WmiRegistryOptimizer : IRegistryOptimizer
    {
        IManagementClassWrapper _registryTask;

        /// <summary>
        /// Constructor of WmiRegistryOptimizer
        /// </summary>
        public WmiRegistryOptimizer(IManagementClassWrapper registryTask)
        {
            _registryTask = registryTask ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Maps the provided value type to corresponding method and argument names needed for invoking the registry method
        /// </summary>
        /// <param name="strValueType">value type of value to be set. e.g. REG_DWORD, REG_QWORD, etc</param>
        /// <param name="strMethodName">out parameter sets windows method corresponding to the given strValueType</param>
        /// <param name="strVariableName">out parameter sets the corresponding variable name needed for the windows method</param>
        private void RegValueTypeToMethodName(string strValueType, out string strMethodName, out string strVariableName)
        {
            strMethodName = string.Empty;
            strVariableName = string.Empty;
            switch (strValueType)
            {
                case "REG_SZ":
                    strMethodName = "SetStringValue";
                    strVariableName = "sValue";
                    break;
                case "REG_BINARY":
                    strMethodName = "SetBinaryValue";
                    strVariableName = "uValue";
                    break;
                case "REG_DWORD":
                    strMethodName = "SetDWORDValue";
                    strVariableName = "uValue";
                    break;
                case "REG_QWORD":
                    strMethodName = "SetQWORDValue";
                    strVariableName = "uValue";
                    break;
                case "REG_EXPAND_SZ":
                    strMethodName = "SetExpandedStringValue";
                    strVariableName = "sValue";
                    break;
                case "REG_MULTI_SZ":
                    strMethodName = "SetMultiStringValue";
                    strVariableName = "sValue";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Converts a hexadecimal string to byte array type
        /// </summary>
        /// <param name="hexString">intput string having values in hexadecimal</param>
        /// <returns>array of bytes</returns>
        private static byte[] StrToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
            {
                hexString += " ";
            }
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2).Trim(), 16);
            }
            return returnBytes;
        }

        /// <summary>
        /// retrives the parameter of expected type respective to the registry type
        /// </summary>
        /// <param name="strData">value data to be converted to corresponding type</param>
        /// <param name="strDataType">the type to be converted to</param>
        /// <returns></returns>
        private static object GetValueOfType(string strData, string strDataType)
        {
            _Logger.Logger.Write("In method GetValueOfType of class WmiRegistryHelper.");
            object strReturn = strData;
            switch (strDataType)
            {
                case "REG_SZ":
                    strReturn = strData;
                    _Logger.Logger.Write(string.Format("Data {0}", strData));
                    break;
                case "REG_BINARY":
                    strReturn = StrToHexByte(strData);
                    break;
                case "REG_DWORD":
                    //convert to unit
                    uint uData;
                    // Any string containing "0x" is treated as hex, but only the first two
                    // characters are dropped, so the prefix must come first.
                    if (strData.Contains("0x"))
                    {
                        uData = uint.Parse(strData.Substring(2), System.Globalization.NumberStyles.HexNumber);
                    }
                    else if (strData.Contains("."))
                    {
                        uData = uint.Parse(strData, System.Globalization.NumberStyles.Float);
                    }
                    else if (strData.IndexOf('0') != 0)
                    {
                        uData = uint.Parse(strData, System.Globalization.NumberStyles.Integer);
                    }
                    else
                    {
                        uData = uint.Parse(strData, System.Globalization.NumberStyles.Any);
                    }

                    _Logger.Logger.Write(string.Format("Data {0}", uData));
                    strReturn = uData;
                    break;
                case "REG_QWORD":
                    //convert to unit64
                    ulong ulData;
                    if (strData.Contains("0x"))
                    {
                        ulData = ulong.Parse(strData.Substring(2), System.Globalization.NumberStyles.HexNumber);
                    }
                    else if (strData.Contains("."))
                    {
                        ulData = ulong.Parse(strData, System.Globalization.NumberStyles.Float);
                    }
                    else if (strData.IndexOf('0') != 0)
                    {
                        ulData = ulong.Parse(strData, System.Globalization.NumberStyles.Integer);
                    }
                    else
                    {
                        ulData = ulong.Parse(strData, System.Globalization.NumberStyles.Any);
                    }

                    _Logger.Logger.Write(string.Format("Data {0}", ulData));
                    strReturn = ulData;
                    break;
                case "REG_EXPAND_SZ":
                    _Logger.Logger.Write(string.Format("Data {0}", strData));
                    strReturn = strData;
                    break;
                case "REG_MULTI_SZ":
                    // Items are split on single spaces, so an item cannot itself contain a space.
                    // For example, "a b  c" gives {"a","b","c"}.
                    strReturn = strData.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    break;
                default:
                    break;
            }
            return strReturn;
        }

        /// <summary>
        /// Adds a key at specified location and sets value of type specified
        /// </summary>
        /// <param name="strKeyName">key to be added</param>
        /// <param name="strValueName">value to be set</param>
        /// <param name="strData">value to be set</param>
        /// <param name="strDataType">data type of the value to be set</param>
        /// <param name="iErrorCode">return error code</param>
        /// <param name="strErrorMessage">return error message</param>
        /// <returns>True if success, false otherwise</returns>
        public bool AddKey(string strKeyName, string strValueName, string strData, string strDataType,
            out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = string.Empty;
            try
            {
                //split Reg key
                if (!RegistryHelper.Instance.SplitRegKey(strKeyName, out uint uiBaseKey, out string strKeyPath))
                {
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = OptimizationManager.ModuleName + " Error invalid registry Key " + strKeyName + ". Please check the input parameters.";
                    return false;
                }

                _Logger.Logger.Write(string.Format("Adding the registry value {0} = {1} at {2}", strValueName, strData, strKeyName));
                object strVal = GetValueOfType(strData, strDataType);

                //Create key if it does not exist
                uint uiReturn = _registryTask.ExecuteMethodWithParameters(MethodName.CreateKey.ToString(), uiBaseKey, strKeyPath, string.Empty, string.Empty, null);
                if (uiReturn != 0)
                {
                    //failed to create sub key which as for value
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to create key " + strKeyPath;
                    iErrorCode = Convert.ToInt32(uiReturn);
                    return false;
                }

                //if it is only create key command then return
                if (string.IsNullOrEmpty(strValueName))
                {
                    _Logger.Logger.Write("Key " + strKeyPath + " created successfully. There is no value to add in it.");
                    return true;
                }

                //confgure registry value command
                string strMethodName = MethodName.SetStringValue.ToString();
                string strVariableName = "sValue";
                if (!string.IsNullOrEmpty(strDataType))
                {
                    // An unrecognised type returns empty names, and the WMI call then fails with a
                    // non-zero code.
                    RegValueTypeToMethodName(strDataType, out strMethodName, out strVariableName);
                }                

                //invoke method
                uiReturn = _registryTask.ExecuteMethodWithParameters(strMethodName, uiBaseKey, strKeyPath, strValueName, strVariableName, strVal);
                if (uiReturn != 0)
                {
                    //failed to set the value
                    strErrorMessage = OptimizationManager.ModuleName + " Failed to set a value " + strValueName + " = " + ((strVal != null) ? strVal.ToString() : null) + " for Key " + strKeyPath;
                    iErrorCode = Convert.ToInt32(uiReturn);
                    return false;
                }
                _Logger.Logger.Write("Add Key completed with status success");
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, ex);
                strErrorMessage = OptimizationManager.ModuleName + " Failed to set a value " + strValueName + " = " + strData + " for Key " + strKeyName;
                iErrorCode = CommonHelper.GetErrorCode(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes a registry value
        /// </summary>
        /// <param name="strKeyName">key having the value to be deleted</param>
        /// <param name="strValueName">name of value which needs to be deleted</param>
        /// <param name="iErrorCode">return error code</param>
        /// <param name="strErrorMessage">return error message</param>
        /// <returns>True if success, false otherwise</returns>
        public bool DeleteValue(string strKeyName, string strValueName, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(strKeyName))
                {
                    throw new ArgumentNullException("The Registry key " + strKeyName + " to delete is empty");

                }
                //split Reg key
                if (!RegistryHelper.Instance.SplitRegKey(strKeyName, out uint uiBaseKey, out string strKeyPath))
                {
                    throw new ArgumentException(OptimizationManager.ModuleName + " Error invalid registry Key " + strKeyName + ". Please check the input parameters.");

                }
                if (string.IsNullOrEmpty(strValueName))
                {
                    throw new ArgumentNullException("The Registry value for the key " + strKeyName + " to delete is empty");
                }
                
                //call deletevalue method
                uint uiReturn = _registryTask.ExecuteMethodWithParameters(MethodName.DeleteValue.ToString(), 
                    uiBaseKey, strKeyPath, strValueName, string.Empty, null);
                if (uiReturn != 0)
                {
                    throw new ApplicationException(OptimizationManager.ModuleName + " Failed to delete value " + strValueName);
                }
                _Logger.Logger.Write("Deleting the registry value " + strValueName + " at Local machine " + strKeyName);
                return true;
            }
            catch (Exception ex)
            {

                _Logger.Logger.Write(_Logger.LogLevel.Debug, ex);
                strErrorMessage = ex.Message;
                iErrorCode = CommonHelper.GetErrorCode(ex);
                return false;
            }
        }

        /// <summary>
        /// deletes a registry key
        /// </summary>
        /// <param name="strKeyName">key which has to be deleted</param>
        /// <param name="iErrorCode">return error code</param>
        /// <param name="strErrorMessage">return error message</param>
        /// <returns></returns>
        public bool DeleteKey(string strKeyName, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = null;
            try
            {
                //split Reg key
                if (!RegistryHelper.Instance.SplitRegKey(strKeyName, out uint uiBaseKey, out string strKeyPath))
                {
                    throw new ArgumentNullException(OptimizationManager.ModuleName + " Error invalid registry Key " + strKeyName + ". Please check the input parameters.");

                }
                if (string.IsNullOrEmpty(strKeyPath))
                {
                    throw new ArgumentNullException("The Registry Key for the key " + strKeyName + " to delete is empty");

                }
                //call deletekey method
                _Logger.Logger.Write("Deleting the registry Key " + strKeyName + ".");
                uint uiReturn = _registryTask.ExecuteMethodWithParameters(MethodName.DeleteKey.ToString(), 
                    uiBaseKey, strKeyPath, string.Empty, string.Empty, null);
                if (uiReturn != 0)
                {
                    throw new ApplicationException(OptimizationManager.ModuleName + " Failed to delete Key " + strKeyName);
                }
                _Logger.Logger.Write(iErrorCode.ToString()+" : "+strErrorMessage);
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Debug, ex);
                strErrorMessage = OptimizationManager.ModuleName + " Failed to delete a Key " + strKeyName;
                iErrorCode = CommonHelper.GetErrorCode(ex);
                return false;
            }
        }

        /// <summary>
        /// Executes the registry optimization based on provided method name
        /// </summary>
        /// <param name="dtInParams">Optimization parameters as a dictionary </param>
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
                if (!dtInParams.ContainsKey(RegistryParams.methodName.ToString()))
                {
                    throw new ArgumentException("WmiRegistryOptimize: Parameter MethodName not provided");
                }

                bool bResult, bResultCu;
                MethodName mn = (MethodName)Enum.Parse(typeof(MethodName), dtInParams[RegistryParams.methodName.ToString()]);

                //check if keyname is provided
                if (!dtInParams.ContainsKey(RegistryParams.keyName.ToString()))
                {
                    throw new ArgumentException("WmiRegistryOptimize: Parameter KeyName not provided");
                }
                //get keyname
                string strKeyName = dtInParams[RegistryParams.keyName.ToString()];
                // A missing skipForHku entry throws KeyNotFoundException. An unparsable value is
                // read as false.
                bool.TryParse(dtInParams[RegistryParams.skipForHku.ToString()], out bool bSkipForHKU);
                switch (mn)
                {
                    case MethodName.Load:
                        //get filename to be loaded
                        string strFileName = dtInParams[RegistryParams.fileName.ToString()];
                        bResult = RegistryHelper.Instance.Load(
                            ".", OptimizationManager.ModuleName, strKeyName, strFileName, out iErrorCode, out strErrorMessage);
                        break;

                    case MethodName.CreateKey:
                        //get registry name
                        string strValueName = dtInParams[RegistryParams.valueName.ToString()];
                        //get data type
                        string strDataType = dtInParams[RegistryParams.datatype.ToString()];
                        //get data
                        string strData = dtInParams[RegistryParams.data.ToString()];

                        //change settings at Local machine
                        bResult = AddKey(strKeyName, strValueName, strData, strDataType,
                            out iErrorCode, out strErrorMessage);

                        //change settings at local machine and HKU if HCKU is configured
                        if (CommonHelper.IsHkcuScope(strKeyName) && AnalyzeViewModel.CommonOptionsModel.SyncToDefaultUser && !bSkipForHKU)
                        {
                            //get HKU key
                            string strNewKeyName = CommonHelper.UpdateKeyNameToDefaultUserPath(strKeyName);

                            //change for HKU
                            bResultCu = AddKey(strNewKeyName, strValueName, strData, strDataType,
                                out iErrorCode, out string strErrorMessageHku);

                            strErrorMessage = $"{strErrorMessage} \r\n HKU error: {strErrorMessageHku}";
                            // The operation counts as a success if either hive succeeded, and both
                            // messages are joined.
                            bResult = bResult || bResultCu;
                        }
                        break;
                    case MethodName.DeleteValue:
                        //get registry name
                        string strValName = dtInParams[RegistryParams.valueName.ToString()];

                        bResult = DeleteValue(strKeyName, strValName, out iErrorCode, out strErrorMessage);

                        if (CommonHelper.IsHkcuScope(strKeyName) && AnalyzeViewModel.CommonOptionsModel.SyncToDefaultUser && !bSkipForHKU)
                        {
                            string strNewKeyName = CommonHelper.UpdateKeyNameToDefaultUserPath(strKeyName);
                            bResultCu = DeleteValue(strNewKeyName, strValName, out iErrorCode, out string strErrorMessageHku);

                            strErrorMessage = $"{strErrorMessage} \r\n HKU error: {strErrorMessageHku}";
                            bResult = bResult || bResultCu;
                        }
                        break;
                    case MethodName.DeleteKey:
                        bResult = DeleteKey(strKeyName, out iErrorCode, out strErrorMessage);

                        if (CommonHelper.IsHkcuScope(strKeyName) && AnalyzeViewModel.CommonOptionsModel.SyncToDefaultUser && !bSkipForHKU)
                        {
                            //get HKU key
                            string strNewKeyName = CommonHelper.UpdateKeyNameToDefaultUserPath(strKeyName);
                            bResultCu = DeleteKey(strNewKeyName, out iErrorCode, out string strErrorMessageHku);

                            strErrorMessage = $"{strErrorMessage} \r\n HKU error: {strErrorMessageHku}";
                            bResult = bResult || bResultCu;
                        }
                        break;
                    case MethodName.Unload:
                        string strKey = dtInParams[RegistryParams.keyName.ToString()];
                        bResult = RegistryHelper.Instance.Unload(
                            ".", OptimizationManager.ModuleName, strKey, out iErrorCode, out strErrorMessage);
                        break;
                    default:
                        throw new NotImplementedException("Registry optimizaion method: " + dtInParams[RegistryParams.methodName.ToString()] + " not implemented.");
                }
                return bResult;
               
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
