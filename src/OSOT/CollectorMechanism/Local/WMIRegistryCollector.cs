/*
 * Reads registry data through WMI's StdRegProv class on the local machine or a named server. The
 * constructors build connection options and a scope through RegistryConnection; a failure leaves
 * _isConnected false. Collect either reads a value through GetValue or only tests with
 * RegKeyExists that the key exists. GetValue maps the declared type to a StdRegProv getter with
 * ConvertGetValueType, splits the key text into hive and subkey with GetBaseKeyFromPath, and
 * formats the output by type. LoadRegistryKey and UnLoadRegistryKey pass straight to
 * RegistryHelper against this machine.
 */
using System;
using System.Management;
using System.Text;
using _Logger;
using RalmeTec.Common;

namespace OSOT.CollectorMechanism.Local
{
    class WmiRegistryCollector : IAbstractRegistryCollector
    {
        #region data
        private ConnectionOptions _optionsObj;
        private ManagementScope _connectionScope;
        /// <summary>
        /// Set by RegistryConnection.ConnectionScope when the connection succeeds; GetValue checks it
        /// before querying.
        /// </summary>
        public bool _isConnected;

        #endregion

        #region Constructor

        public WmiRegistryCollector()
        {
            try
            {
                _optionsObj = RegistryConnection.RegistryConnectionOptions();
                _connectionScope = RegistryConnection.ConnectionScope(Environment.MachineName, _optionsObj, this);
                Logger.Write("[WMIRegistryCollector] WMI connection to server [" + Environment.MachineName + "] successful.");
            }

            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, "[WMIRegistryCollector] WMI connection to server [" + Environment.MachineName + "] failed.");
                Logger.Write(ex);
                // After a failure GetValue returns its connection error without querying.
                _isConnected = false;
            }
        }

        public WmiRegistryCollector(string strServerName, string strUserName, string strDomain, string strPassword)
        {
            Logger.Write(LogLevel.Debug, "[WMIRegistryCollector] Connecting to WMI for Server [" + strServerName + "] User Name [" + strUserName + "] Domain [" + strDomain);

            try
            {
                _optionsObj = RegistryConnection.RegistryConnectionOptions();
                if (strDomain != null || strUserName != null)
                {
                    _optionsObj.Username = strDomain + "\\" + strUserName;
                    _optionsObj.Password = strPassword;
                }
                _connectionScope = RegistryConnection.ConnectionScope(strServerName, _optionsObj, this);
                Logger.Write("[WMIRegistryCollector] WMI Remote connection to server [" + strServerName + "] successful.");
            }
            catch (Exception)
            {
                // Unlike the local constructor, this failure is not logged.
                _isConnected = false;
            }
        }

        #endregion

        #region methods
        public override bool LoadRegistryKey(string subKeyPath, string fileName, out int errorCode, out string strResult)
        {
            // Loads the hive file named by fileName under subKeyPath on this machine with an empty
            // module name; errorCode and strResult come straight from RegistryHelper.
            return RegistryHelper.Instance.Load(Environment.MachineName, "", subKeyPath, fileName, out errorCode, out strResult);
        }

        public override bool UnLoadRegistryKey(string subKeyPath, out int errorCode, out string strResult)
        {
            return RegistryHelper.Instance.Unload(Environment.MachineName, "", subKeyPath, out errorCode, out strResult);
        }

        public override bool Collect(string strKeyPath, string valueName, string valType, ref string strResult)
        {
            // An empty value name means only the existence of the key is checked.
            if (!string.IsNullOrEmpty(valueName))
                return GetValue(strKeyPath, valueName, valType, ref strResult);

            return RegKeyExists(strKeyPath, ref strResult);
        }

        public string ToHexString(byte[] bytes)
        {
            // A null array yields an empty string; otherwise each byte becomes two upper-case hex
            // digits, so {0x0A, 0xFF} gives "0AFF".
            string ret = string.Empty;

            if (bytes != null)
            {
                StringBuilder builder = new StringBuilder();

                for (var i = 0; i < bytes.Length; ++i)
                {
                    builder.Append(bytes[i].ToString("X2"));
                }

                ret = builder.ToString();
            }
            return ret;
        }
        public bool GetValue(string strKeyPath, string valueName, string valType, ref string strResult)
        {
            Logger.Write(LogLevel.Debug, "[WMIRegistryCollector::Collect] Collecting for key [" + strKeyPath + "] and value [" + valueName + "]");

            // Without a successful connection nothing is queried, and the fixed connection message
            // is returned with false.
            if (_isConnected)
            {
                try
                {
                    // The getter name follows the declared type; unknown types fall back to
                    // GetStringValue, which matches the default formatting below.
                    var method = ConvertGetValueType(valType);

                    // StdRegProv is bound in the DEFAULT namespace of the collector's scope on
                    // every call, and nothing is cached between reads.
                    var getKeyValue = new ManagementClass(_connectionScope, new ManagementPath("DEFAULT:StdRegProv"), new ObjectGetOptions());

                    var inputParameters = getKeyValue.GetMethodParameters(method);

                    // The first path segment picks the hive constant and everything after the
                    // first backslash is the subkey: HKLM\SOFTWARE\Foo gives HKEY_LOCAL_MACHINE
                    // and SOFTWARE\Foo, and a path with no backslash is passed whole as the
                    // subkey.
                    inputParameters["hDefKey"] = GetBaseKeyFromPath(strKeyPath);

                    inputParameters["sSubKeyName"] = strKeyPath.Substring(strKeyPath.IndexOf("\\", StringComparison.Ordinal) + 1);

                    // The literal (Default) leaves sValueName unset instead of passing it as a
                    // value name.
                    if (!valueName.Equals("(Default)"))
                    {
                        inputParameters["sValueName"] = valueName;
                    }

                    var outParameters = getKeyValue.InvokeMethod(method, inputParameters, null);

                    // StdRegProv reports success as ReturnValue 0; any other code, such as for a
                    // missing value, returns false with a message naming the value and key.
                    if (Convert.ToUInt32(outParameters["ReturnValue"]) == 0)
                    {
                        // Each type reads the output property its getter fills: uValue for binary
                        // and DWORD (printed in decimal), and sValue for the string types.
                        // Multi-string entries are joined with single spaces, so [a, b] gives "a
                        // b".
                        switch (valType.ToUpper())
                        {
                            case "REG_BINARY":
                                strResult = ToHexString(outParameters["uValue"] as byte[]);
                                break;
                            case "REG_DWORD":
                                strResult = outParameters["uValue"].ToString();
                                break;
                            case "REG_MULTI_SZ":
                                var strings = (string[])outParameters["sValue"];
                                strResult = string.Join(" ", strings);
                                break;
                            case "REG_EXPAND_SZ":
                            case "REG_SZ":
                            default:
                                strResult = outParameters["sValue"].ToString();
                                break;
                        }
                    }
                    else
                    {
                        strResult = "[Error-> Registry Collection Module] Failed to get value " + valueName + " for key " + strKeyPath;
                        Logger.Write(LogLevel.Information, "[WMIRegistryCollector::Collect] Failed to get value [" + valueName + "] for key [" + strKeyPath + "]");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during the read, including one from a missing output property
                    // or a failed cast, is reported with this generic message.
                    strResult = "[Error-> Registry Collection Module] Error Initializing WMI for registry collection. Please check the input parameters.";
                    Logger.Write(LogLevel.Error, "[WMIRegistryCollector::Collect] Error Initializing WMI for registry collection. Please check the input parameters.");
                    Logger.Write(ex);
                    return false;
                }

                return true;
            }

            strResult = "[Error-> Registry Collection Module] Failed to connect to WMI. Collection Aborted.";
            Logger.Write(LogLevel.Error, "[WMIRegistryCollector::Collect] Failed to connect to WMI. Collection Aborted.");
            return false;
        }

        /// <summary>
        /// A missing key returns false, with the message text in strResult.
        /// </summary>
        public bool RegKeyExists(string strKeyPath, ref string strResult)
        {
            try
            {
                // Existence is tested by calling EnumKey on the key; only its return code is used,
                // and the subkey list it returns is ignored.
                var enumKeyValue = new ManagementClass(_connectionScope, new ManagementPath("DEFAULT:StdRegProv"), new ObjectGetOptions());
                var inputParameters = enumKeyValue.GetMethodParameters("EnumKey");
                inputParameters["hDefKey"] = GetBaseKeyFromPath(strKeyPath);
                // The subkey is split off with the same rule as in GetValue: everything after the
                // first backslash.
                inputParameters["sSubKeyName"] = strKeyPath.Substring(strKeyPath.IndexOf("\\") + 1);
                var outParameters = enumKeyValue.InvokeMethod("EnumKey", inputParameters, null);

                var iRet = Convert.ToUInt32(outParameters.Properties["ReturnValue"].Value);
                if (iRet != 0)
                {
                    strResult = "Registry key not found.";
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one raised by the connection itself, is reported as a
                // missing key.
                strResult = "Registry key not found.";
                Logger.Write(LogLevel.Error, "[WMIRegistryCollector::EnumerateKeys] Key [" + strKeyPath + "] does not exist");
                Logger.Write(e);
                return false;
            }

            return true;
        }

        public BaseKey GetBaseKeyFromPath(string strKeyPath)
        {
            Logger.Write(LogLevel.Debug, "[WMIRegistryCollector::GetBaseKeyFromPath] Base Key [" + strKeyPath + "]");
            // Only the first segment decides, since every switch arm returns. Short and long hive
            // names match in any case; anything else, including a path that starts with a subkey
            // or an empty string, maps to HKEY_LOCAL_MACHINE.
            var strParts = strKeyPath.Split('\\');

            for (var i = 0; i < strParts.Length; i++)
            {
                switch (strParts[i].ToUpper())
                {
                    case "HKCR":
                        return BaseKey.HKEY_CLASSES_ROOT;

                    case "HKCU":
                        return BaseKey.HKEY_CURRENT_USER;

                    case "HKLM":
                        return BaseKey.HKEY_LOCAL_MACHINE;

                    case "HKU":
                        return BaseKey.HKEY_USERS;

                    case "HKCC":
                        return BaseKey.HKEY_CURRENT_CONFIG;

                    case "HKEY_CLASSES_ROOT":
                        return BaseKey.HKEY_CLASSES_ROOT;

                    case "HKEY_CURRENT_USER":
                        return BaseKey.HKEY_CURRENT_USER;

                    case "HKEY_LOCAL_MACHINE":
                        return BaseKey.HKEY_LOCAL_MACHINE;

                    case "HKEY_USERS":
                        return BaseKey.HKEY_USERS;

                    case "HKEY_CURRENT_CONFIG":
                        return BaseKey.HKEY_CURRENT_CONFIG;

                    default:
                        return BaseKey.HKEY_LOCAL_MACHINE;
                }
            }

            return BaseKey.HKEY_LOCAL_MACHINE;

        }

        public string ConvertGetValueType(string strEntry)
        {
            Logger.Write(LogLevel.Debug, "[WMIRegistryCollector::ConvertGetValueType] Value Type [" + strEntry + "]");
            // Matched case-insensitively; the result is the StdRegProv method name that GetValue
            // passes to GetMethodParameters and InvokeMethod.
            switch (strEntry.ToUpper())
            {
                case "REG_BINARY":
                    return "GetBinaryValue";

                case "REG_DWORD":
                    return "GetDWORDValue";

                case "REG_EXPAND_SZ":
                    return "GetExpandedStringValue";

                case "REG_MULTI_SZ":
                    return "GetMultiStringValue";

                case "REG_SZ":
                    return "GetStringValue";

                default:
                    return "GetStringValue";
            }
        }

        #endregion
    }
}
