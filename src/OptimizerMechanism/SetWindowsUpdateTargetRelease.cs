using Logger = _Logger;
using RalmeTec.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace RalmeTec.OptimizerMechanism
{
    /// <summary>
    /// Pins the Windows Update feature release through the WindowsUpdate policy values, or clears
    /// them. It acts only on Windows 11 and leaves other systems untouched.
    /// </summary>
    internal class SetWindowsUpdateTargetRelease : IInternalOptimizer
    {
        internal const string WindowsUpdatePolicyKey = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
        internal const string ProductVersionValueName = "ProductVersion";
        internal const string TargetReleaseVersionValueName = "TargetReleaseVersion";
        internal const string TargetReleaseVersionInfoValueName = "TargetReleaseVersionInfo";
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        private readonly Dictionary<string, string> _dtInParams;

        /// <summary>
        /// A null parameter set is replaced by an empty one, so ShouldDeferFeatureUpdate then falls
        /// back to pinning.
        /// </summary>
        public SetWindowsUpdateTargetRelease(Dictionary<string, string> dtInParams = null)
        {
            _dtInParams = dtInParams ?? new Dictionary<string, string>();
        }

        public bool Execute()
        {
            try
            {
                // On a non-Windows 11 system this reports success rather than failure, so the step
                // counts as done and is not a failed action.
                if (!ShouldApplyToCurrentOs())
                {
                    Logger.Logger.Write(Logger.LogLevel.Information, "Skipping Windows Update target release configuration because the current OS is not Windows 11 client.");
                    return true;
                }

                string productVersion = GetProductVersion();
                string targetReleaseVersionInfo = GetTargetReleaseVersionInfo();

                // Both values are resolved before the policy key is opened. If either is missing,
                // nothing is written, so the three values are never only partly set.
                if (string.IsNullOrEmpty(productVersion) || string.IsNullOrEmpty(targetReleaseVersionInfo))
                {
                    Logger.Logger.Write(Logger.LogLevel.Error,
                        "Failed to resolve Windows Update target release values. ProductVersion='" + productVersion +
                        "', TargetReleaseVersionInfo='" + targetReleaseVersionInfo + "'");
                    return false;
                }

                using (RegistryKey objPolicyKey = WindowsUpdatePolicyKeyFactory())
                {
                    if (objPolicyKey == null)
                    {
                        Logger.Logger.Write(Logger.LogLevel.Error,
                            "Failed to open registry key HKLM\\SOFTWARE\\Policies\\Microsoft\\Windows\\WindowsUpdate");
                        return false;
                    }

                    // The three values are set together or deleted together. A DeleteValue call
                    // with false does not throw when the value is already absent, so clearing can
                    // be repeated.
                    if (ShouldDeferFeatureUpdate())
                    {
                        objPolicyKey.SetValue(ProductVersionValueName, productVersion, RegistryValueKind.String);
                        objPolicyKey.SetValue(TargetReleaseVersionValueName, 1, RegistryValueKind.DWord);
                        objPolicyKey.SetValue(TargetReleaseVersionInfoValueName, targetReleaseVersionInfo, RegistryValueKind.String);
                    }
                    else
                    {
                        objPolicyKey.DeleteValue(ProductVersionValueName, false);
                        objPolicyKey.DeleteValue(TargetReleaseVersionValueName, false);
                        objPolicyKey.DeleteValue(TargetReleaseVersionInfoValueName, false);
                    }
                }

                Logger.Logger.Write(Logger.LogLevel.Information,
                    "Configured Windows Update target release. ProductVersion='" + productVersion +
                    "', TargetReleaseVersionInfo='" + targetReleaseVersionInfo + "'");
                return true;
            }
            catch (Exception exc)
            {
                Logger.Logger.Write(Logger.LogLevel.Error, "Failed to configure Windows Update target release. " + exc.Message);
                Logger.Logger.Write(Logger.LogLevel.Error, exc);
                return false;
            }
        }

        /// <summary>
        /// Only the Windows 11 branch can be reached from Execute, because of the OS gate. The
        /// Server cases and the fallback serve other callers of the resolver hooks.
        /// </summary>
        private static string GetProductVersion()
        {
            OSVERSION osVersion = CurrentOsVersionResolver();
            switch (osVersion)
            {
                case OSVERSION.WINDOWS_SERVER_2022:
                case OSVERSION.WINDOWS_SERVER_2019:
                case OSVERSION.WINDOWS_SERVER_2016:
                    return "Windows Server";
                case OSVERSION.WINDOWS_11:
                    return "Windows 11";
                default:
                    return GetProductNameFallback();
            }
        }

        /// <summary>
        /// DisplayVersion is tried before ReleaseId. An empty result from either counts as absent,
        /// and null is returned when both are empty.
        /// </summary>
        private static string GetTargetReleaseVersionInfo()
        {
            string displayVersion = CurrentVersionValueReader("DisplayVersion");
            if (!string.IsNullOrEmpty(displayVersion))
            {
                return displayVersion;
            }

            string releaseId = CurrentVersionValueReader("ReleaseId");
            return !string.IsNullOrEmpty(releaseId) ? releaseId : null;
        }

        /// <summary>
        /// Checks for "Windows Server" before the client names, so a product name holding several
        /// of them maps to Server. An unmatched name is returned unchanged.
        /// </summary>
        private static string GetProductNameFallback()
        {
            string productName = CurrentVersionValueReader("ProductName");
            if (string.IsNullOrEmpty(productName))
            {
                return null;
            }

            if (productName.IndexOf("Windows Server", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "Windows Server";
            }

            if (productName.IndexOf("Windows 11", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "Windows 11";
            }

            if (productName.IndexOf("Windows 10", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "Windows 10";
            }

            return productName;
        }

        private static string ReadCurrentVersionValue(string valueName)
        {
            // An absent value yields an empty string rather than null. An absent key makes
            // Registry.GetValue return null.
            object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + CurrentVersionKey, valueName, string.Empty);
            return value == null ? null : value.ToString();
        }

        private static RegistryKey OpenWindowsUpdatePolicyKey()
        {
            // The 64-bit view is opened explicitly so a 32-bit process writes the real policy key
            // rather than the WOW6432Node copy. CreateSubKey creates the key if it does not exist.
            RegistryKey localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            return localMachine64.CreateSubKey(WindowsUpdatePolicyKey);
        }

        /// <summary>
        /// A missing or empty parameter means pin. Only "true" (any case) or "1" count as true; any
        /// other text clears the pin.
        /// </summary>
        private bool ShouldDeferFeatureUpdate()
        {
            string param;
            if (!_dtInParams.TryGetValue(nameof(InternalClassParams.deferFeatureUpdate), out param) || string.IsNullOrEmpty(param))
            {
                return true;
            }

            bool parsedValue;
            return param.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase)
                || param.Equals("1", StringComparison.OrdinalIgnoreCase)
                || (bool.TryParse(param, out parsedValue) && parsedValue);
        }

        private static bool ShouldApplyToCurrentOs()
        {
            return CurrentOsVersionResolver() == OSVERSION.WINDOWS_11;
        }

        /// <summary>
        /// These static hooks are replaceable, so the OS check, registry reads and key opening can
        /// be substituted. They are shared by every instance.
        /// </summary>
        internal static Func<OSVERSION> CurrentOsVersionResolver = () => { return CommonHelper.GetCurrentOSVersion(); };
        internal static Func<string, string> CurrentVersionValueReader = ReadCurrentVersionValue;
        internal static Func<RegistryKey> WindowsUpdatePolicyKeyFactory = OpenWindowsUpdatePolicyKey;
    }
}
