using System;
using System.Management;

namespace RalmeTec.OptimizerMechanism
{
    /// <summary>
    /// Wraps a WMI class for StdRegProv method calls. Dispose releases the wrapped ManagementClass.
    /// </summary>
    public class ManagementClassWrapper : IManagementClassWrapper, IDisposable
    {
        private readonly ManagementClass _mHdl;

        public ManagementClassWrapper(ManagementClass managementClass)
        {
            _mHdl = managementClass ?? throw new ArgumentNullException();
        }

        public void Dispose()
        {
            _mHdl.Dispose();
        }

        public uint ExecuteMethodWithParameters(string method, string strTmpStartMode, string strServiceName)
        {
            return 0;
        }

        /// <summary>
        /// An empty strVariableName leaves the data parameter unset. An empty name or "(Default)"
        /// leaves sValueName unset, so the call targets the key's default value.
        /// </summary>
        public uint ExecuteMethodWithParameters(string method, uint uiRootKey, string strKey, string strValueName, string strVariableName, object objValue)
        {
            ManagementBaseObject objMethodParams = _mHdl.GetMethodParameters(method);
            objMethodParams["hDefKey"] = uiRootKey;
            objMethodParams["sSubKeyName"] = strKey;
            if (strVariableName != string.Empty)
            {
                objMethodParams[strVariableName] = objValue;
            }
            if (strValueName != string.Empty && (!strValueName.Equals("(Default)")))
            {
                objMethodParams["sValueName"] = strValueName;
            }

            ManagementBaseObject objInvokeResult = _mHdl.InvokeMethod(method, objMethodParams, null);
            if (objInvokeResult == null)
            {
                throw new InvalidOperationException("InvokeMethod method returns null result for " + MethodName.CreateKey.ToString());
            }

            // This is the WMI method's ReturnValue, where 0 means success; it is not an exception.
            return Convert.ToUInt32(objInvokeResult.Properties["ReturnValue"].Value);
        }

        public ManagementBaseObject GetMethodParameters(string method)
        {
            return _mHdl.GetMethodParameters(method);
        }

        public ManagementBaseObject InvokeMethod(string method, ManagementBaseObject inParams, InvokeMethodOptions options)
        {
            return _mHdl.InvokeMethod(method, inParams, options);
        }

        public void AddProperty(string param, object value)
        {
            _mHdl[param] = value;
        }

        public ManagementClass Get()
        {
            return _mHdl;
        }
    }

    /// <summary>
    /// Wraps one Win32_Service instance. Only the three-string overload does anything, and it
    /// always calls ChangeStartMode whatever method is passed in.
    /// </summary>
    public class ManagementObjectWrapper : IManagementClassWrapper
    {
        private readonly ManagementObject _mHdl;
        public ManagementObjectWrapper(ManagementObject managementObject)
        {
            _mHdl = managementObject ?? throw new ArgumentNullException();
        }
        public uint ExecuteMethodWithParameters(string method, string strTmpStartMode, string strServiceName)
        {
            ManagementBaseObject objMethodParams = GetMethodParameters(MethodName.ChangeStartMode.ToString());
            objMethodParams[ServiceParams.startMode.ToString()] = strTmpStartMode;
            ManagementBaseObject objInvokeResult = InvokeMethod(MethodName.ChangeStartMode.ToString(), objMethodParams, null);
            if (objInvokeResult == null)
            {
                throw new InvalidOperationException(OptimizationManager.ModuleName + " Failed to change startup status for service " + strServiceName);
            }

            return Convert.ToUInt32(objInvokeResult.Properties["ReturnValue"].Value);
        }

        public uint ExecuteMethodWithParameters(string method, uint uiRootKey, string strKey, string strValueName, string strVariableName, object objValue)
        {
            return 0;
        }

        public ManagementBaseObject GetMethodParameters(string method)
        {
            return _mHdl.GetMethodParameters(method);
        }

        public ManagementBaseObject InvokeMethod(string method, ManagementBaseObject inParams, InvokeMethodOptions options)
        {
            return _mHdl.InvokeMethod(method, inParams, options);
        }

        public ManagementClass Get()
        {
            return null;
        }

        public void AddProperty(string param, object value)
        {
        }
    }
}
