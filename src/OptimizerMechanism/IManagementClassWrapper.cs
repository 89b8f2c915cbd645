/*
 * Wraps System.Management's ManagementClass behind an interface. It covers getting and invoking
 * method parameters, adding properties, and exposing the wrapped class. It also has two typed
 * ExecuteMethodWithParameters overloads that each return a uint.
 */
using System;
using System.Management;

namespace RalmeTec.OptimizerMechanism
{
    public interface IManagementClassWrapper
    {
        ManagementBaseObject GetMethodParameters(string method);
        uint ExecuteMethodWithParameters(string method, string strTmpStartMode, string strServiceName);
        /// <summary>
        /// uiRootKey is a uint, the same underlying type as the BaseKey values.
        /// </summary>
        uint ExecuteMethodWithParameters(string method, uint uiRootKey, string strKey, string strValueName, string strVariableName, Object objValue);
        ManagementBaseObject InvokeMethod(string method, ManagementBaseObject inParams, InvokeMethodOptions options);
        void AddProperty(string param, Object value);
        ManagementClass Get();
    }
}
