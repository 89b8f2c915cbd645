// Windows host stand-in: the WMI class root\DEFAULT:StdRegProv over Microsoft.Win32.Registry.
// ReturnValue is 0 on success and a Windows error code otherwise, as StdRegProv gives it.
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security;

namespace WindowsHost
{
    internal class StdRegProv : WmiClass
    {
        private const uint InvalidFunction = 1;      // no such value
        private const uint FileNotFound = 2;         // no such key
        private const uint AccessDenied = 5;         // also: a key that still has subkeys
        private const uint InvalidHandle = 6;        // hDefKey names no root
        private const uint TypeMismatch = 0x80041005;
        private const uint InvalidParameter = 0x80041008;

        public override IDictionary<string, object> Invoke(string method, IDictionary<string, object> instance, ManagementBaseObject inParams)
        {
            Dictionary<string, object> outParams = Row();
            RegistryKey root = HostRegistry.Root(inParams.Value("hDefKey"));
            string subKey = inParams.Value("sSubKeyName") as string ?? string.Empty;
            string valueName = inParams.Value("sValueName") as string;
            uint? returnValue;
            try
            {
                returnValue = root == null ? InvalidHandle : Run(method.ToLowerInvariant(), root, subKey, valueName, inParams, outParams);
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is SecurityException)
            {
                returnValue = AccessDenied;
            }
            if (returnValue == null)
            {
                return null;
            }
            outParams["ReturnValue"] = returnValue.Value;
            return outParams;
        }

        private static uint? Run(string method, RegistryKey root, string subKey, string name, ManagementBaseObject inParams, Dictionary<string, object> outParams)
        {
            switch (method)
            {
                case "createkey":
                    using (root.CreateSubKey(subKey))
                    {
                        return 0;
                    }
                case "deletekey":
                    return DeleteKey(root, subKey);
                case "enumkey":
                    using (RegistryKey key = root.OpenSubKey(subKey))
                    {
                        if (key == null)
                        {
                            return FileNotFound;
                        }
                        outParams["sNames"] = key.GetSubKeyNames();
                        return 0;
                    }
                case "deletevalue":
                    using (RegistryKey key = root.OpenSubKey(subKey, true))
                    {
                        if (key == null || !HostRegistry.HasValue(key, name))
                        {
                            return FileNotFound;
                        }
                        key.DeleteValue(HostRegistry.ValueName(key, name));
                        return 0;
                    }
                case "setstringvalue":
                    return Set(root, subKey, name, inParams.Value("sValue") as string, RegistryValueKind.String);
                case "setexpandedstringvalue":
                    return Set(root, subKey, name, inParams.Value("sValue") as string, RegistryValueKind.ExpandString);
                case "setmultistringvalue":
                    return Set(root, subKey, name, inParams.Value("sValue") as string[], RegistryValueKind.MultiString);
                case "setbinaryvalue":
                    return Set(root, subKey, name, inParams.Value("uValue") as byte[], RegistryValueKind.Binary);
                case "setdwordvalue":
                    return SetNumber(root, subKey, name, inParams.Value("uValue"), RegistryValueKind.DWord);
                case "setqwordvalue":
                    return SetNumber(root, subKey, name, inParams.Value("uValue"), RegistryValueKind.QWord);
                case "getstringvalue":
                    return Get(root, subKey, name, RegistryValueKind.String, "sValue", outParams);
                case "getexpandedstringvalue":
                    return Get(root, subKey, name, RegistryValueKind.ExpandString, "sValue", outParams);
                case "getmultistringvalue":
                    return Get(root, subKey, name, RegistryValueKind.MultiString, "sValue", outParams);
                case "getbinaryvalue":
                    return Get(root, subKey, name, RegistryValueKind.Binary, "uValue", outParams);
                case "getdwordvalue":
                    return Get(root, subKey, name, RegistryValueKind.DWord, "uValue", outParams);
                default:
                    return null;
            }
        }

        private static uint DeleteKey(RegistryKey root, string subKey)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                if (key == null || subKey.Trim('\\').Length == 0)
                {
                    return FileNotFound;
                }
                if (key.SubKeyCount > 0)
                {
                    return AccessDenied;
                }
            }
            root.DeleteSubKey(subKey, false);
            return 0;
        }

        private static uint SetNumber(RegistryKey root, string subKey, string name, object value, RegistryValueKind kind)
        {
            if (value == null)
            {
                return InvalidParameter;
            }
            try
            {
                object data = kind == RegistryValueKind.DWord
                    ? (object)unchecked((int)Convert.ToUInt32(value))
                    : unchecked((long)Convert.ToUInt64(value));
                return Set(root, subKey, name, data, kind);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return TypeMismatch;
            }
        }

        /// <summary>Sets a value of a key that exists; StdRegProv does not create the key.</summary>
        private static uint Set(RegistryKey root, string subKey, string name, object data, RegistryValueKind kind)
        {
            if (data == null)
            {
                return InvalidParameter;
            }
            using (RegistryKey key = root.OpenSubKey(subKey, true))
            {
                if (key == null)
                {
                    return FileNotFound;
                }
                key.SetValue(HostRegistry.ValueName(key, name), data, kind);
                return 0;
            }
        }

        /// <summary>Reads a value of the given kind into outParams[outName], in WMI's types.</summary>
        private static uint Get(RegistryKey root, string subKey, string name, RegistryValueKind kind, string outName, Dictionary<string, object> outParams)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                if (key == null)
                {
                    return FileNotFound;
                }
                if (!HostRegistry.HasValue(key, name))
                {
                    return InvalidFunction;
                }
                name = HostRegistry.ValueName(key, name);
                if (key.GetValueKind(name) != kind)
                {
                    return TypeMismatch;
                }
                // Windows expands only the variables that are set; Mono's registry would drop the others.
                object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                switch (kind)
                {
                    case RegistryValueKind.ExpandString:
                        value = Environment.ExpandEnvironmentVariables((string)value);
                        break;
                    case RegistryValueKind.DWord:
                        value = unchecked((uint)Convert.ToInt32(value));
                        break;
                }
                outParams[outName] = value;
                return 0;
            }
        }
    }
}
