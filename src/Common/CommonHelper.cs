using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;
using Microsoft.Win32;

namespace RalmeTec.Common
{
    /// <summary>
    /// Small helpers shared by every layer: XML attributes, error codes, the OS version and
    /// build as Windows records them in the registry, and the Default-user hive paths.
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// The error code of a step that failed without an exception.
        /// </summary>
        public const int ErrorCode = 1;

        private const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Where the Default user's hive is loaded while the program runs (HKEY_USERS\temp).
        /// </summary>
        private const string DefaultUserHive = @"HKEY_USERS\temp";

        public static int GetErrorCode(Exception ex)
        {
            return ex == null ? ErrorCode : ex.HResult;
        }

        /// <summary>
        /// The attribute's value, or an empty string when the node or the attribute is missing.
        /// </summary>
        public static string GetXmlNodeAttr(XmlNode node, string attr)
        {
            return node?.Attributes?[attr]?.Value ?? string.Empty;
        }

        public static string GetProgramDataPath()
        {
            return Environment.GetEnvironmentVariable("ProgramData")
                   ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        public static bool IsHkcuScope(string keyName)
        {
            return keyName != null
                   && (keyName.StartsWith(@"HKCU\", StringComparison.OrdinalIgnoreCase)
                       || keyName.StartsWith(@"HKEY_CURRENT_USER\", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Points a current-user key at the same key of the Default user's hive, for example
        /// HKCU\Software\X becomes HKEY_USERS\temp\Software\X. Other keys are returned unchanged.
        /// </summary>
        public static string UpdateKeyNameToDefaultUserPath(string keyName)
        {
            if (!IsHkcuScope(keyName))
            {
                return keyName;
            }
            return DefaultUserHive + keyName.Substring(keyName.IndexOf('\\'));
        }

        private static string ReadCurrentVersion(string valueName)
        {
            return Registry.GetValue(CurrentVersionKey, valueName, null)?.ToString();
        }

        public static string GetOsBuildNumber()
        {
            return ReadCurrentVersion("CurrentBuildNumber") ?? ReadCurrentVersion("CurrentBuild") ?? string.Empty;
        }

        public static int GetCurrentBuildNumber()
        {
            int.TryParse(GetOsBuildNumber(), out int build);
            return build;
        }

        /// <summary>
        /// Works the Windows release out of the version, build and installation type that
        /// Windows keeps under HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion.
        /// </summary>
        public static OSVERSION GetCurrentOSVersion()
        {
            string productName = ReadCurrentVersion("ProductName") ?? string.Empty;
            string installationType = ReadCurrentVersion("InstallationType") ?? string.Empty;
            bool server = installationType.StartsWith("Server", StringComparison.OrdinalIgnoreCase)
                          || productName.IndexOf("Server", StringComparison.OrdinalIgnoreCase) >= 0;
            int build = GetCurrentBuildNumber();

            if (Registry.GetValue(CurrentVersionKey, "CurrentMajorVersionNumber", null) is int major && major >= 10)
            {
                if (server)
                {
                    return build >= 20348 ? OSVERSION.WINDOWS_SERVER_2022
                         : build >= 17763 ? OSVERSION.WINDOWS_SERVER_2019
                         : OSVERSION.WINDOWS_SERVER_2016;
                }
                return build >= 22000 ? OSVERSION.WINDOWS_11 : OSVERSION.WINDOWS_10;
            }

            switch (ReadCurrentVersion("CurrentVersion"))
            {
                case "6.3": return server ? OSVERSION.WINDOWS_SERVER_2012_R2 : OSVERSION.WINDOWS_8_1;
                case "6.2": return server ? OSVERSION.WINDOWS_SERVER_2012 : OSVERSION.WINDOWS_8;
                case "6.1": return server ? OSVERSION.WINDOWS_SERVER_2008_R2 : OSVERSION.WINDOWS_7;
                case "6.0": return server ? OSVERSION.WINDOWS_SERVER_2008 : OSVERSION.WINDOWS_VISTA;
                case "5.2": return OSVERSION.WINDOWS_2003;
                case "5.1": return OSVERSION.WINDOWS_XP;
                case "5.0": return OSVERSION.WINDOWS_2000;
                default: return OSVERSION.UNKNOWN;
            }
        }

        /// <summary>
        /// Whether a Store app whose package name starts with the given name is installed.
        /// </summary>
        public static bool UwpExisted(string packageName)
        {
            using (var packages = Registry.CurrentUser.OpenSubKey(
                       @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages"))
            {
                return packages != null && packages.GetSubKeyNames()
                           .Any(name => name.StartsWith(packageName + "_", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// A thread, not yet started, that ends every running process of that name.
        /// </summary>
        public static Thread TerminateProcessByName(string processName)
        {
            return new Thread(() =>
            {
                foreach (Process process in Process.GetProcessesByName(processName))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        _Logger.Logger.Write(_Logger.LogLevel.Error, "Failed to end " + processName + ": " + ex.Message);
                    }
                }
            }) { IsBackground = true };
        }

        /// <summary>
        /// Records the running version under HKLM\SOFTWARE\Renvivan\Renvivan OS Optimization Tool.
        /// </summary>
        public static void SaveAssemblyVersionInfoToRegistry(Version version)
        {
            try
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvivan\Renvivan OS Optimization Tool", "Version", version.ToString());
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Failed to save the version to the registry: " + ex.Message);
            }
        }
    }
}
