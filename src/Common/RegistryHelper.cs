using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace RalmeTec.Common
{
    /// <summary>
    /// Splits registry key names into a root handle and a path, and loads or unloads hive files
    /// (such as the Default user's NTUSER.DAT) through the Win32 registry API.
    /// </summary>
    public class RegistryHelper
    {
        private static readonly RegistryHelper _instance = new RegistryHelper();

        public static RegistryHelper Instance => _instance;

        private RegistryHelper()
        {
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegLoadKey(IntPtr hKey, string lpSubKey, string lpFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegUnLoadKey(IntPtr hKey, string lpSubKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAll, ref TokenPrivilege newState, int length, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivilege
        {
            public int Count;
            public long Luid;
            public int Attributes;
        }

        private const uint TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const uint TOKEN_QUERY = 0x8;
        private const int SE_PRIVILEGE_ENABLED = 0x2;

        /// <summary>
        /// Loading and unloading hives needs the backup and restore privileges enabled.
        /// </summary>
        private static void EnablePrivilege(string privilege)
        {
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out IntPtr token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                var state = new TokenPrivilege { Count = 1, Attributes = SE_PRIVILEGE_ENABLED };
                if (!LookupPrivilegeValue(null, privilege, out state.Luid)
                    || !AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// For example "HKLM\SOFTWARE\X" gives 0x80000002 and "SOFTWARE\X". Both short and long
        /// root names are accepted, in any case.
        /// </summary>
        public bool SplitRegKey(string strKeyName, out uint uiBaseKey, out string strKeyPath)
        {
            uiBaseKey = 0;
            strKeyPath = string.Empty;
            if (string.IsNullOrEmpty(strKeyName))
            {
                return false;
            }

            int separator = strKeyName.IndexOf('\\');
            string root = separator < 0 ? strKeyName : strKeyName.Substring(0, separator);
            strKeyPath = separator < 0 ? string.Empty : strKeyName.Substring(separator + 1);
            switch (root.ToUpperInvariant())
            {
                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    uiBaseKey = 0x80000000;
                    return true;
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    uiBaseKey = 0x80000001;
                    return true;
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    uiBaseKey = 0x80000002;
                    return true;
                case "HKU":
                case "HKEY_USERS":
                    uiBaseKey = 0x80000003;
                    return true;
                case "HKCC":
                case "HKEY_CURRENT_CONFIG":
                    uiBaseKey = 0x80000005;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Loads a hive file at the given key, for example C:\Users\Default\NTUSER.DAT at
        /// HKEY_USERS\temp. Only the local machine (".") is served.
        /// </summary>
        public bool Load(string strMachine, string strModuleName, string strHiveKey, string strFileName, out int iErrorCode, out string strErrorMessage)
        {
            return RunHiveCommand(strModuleName, strHiveKey, "load " + strFileName + " at",
                (root, path) => RegLoadKey(root, path, strFileName), out iErrorCode, out strErrorMessage);
        }

        public bool Unload(string strMachine, string strModuleName, string strHiveKey, out int iErrorCode, out string strErrorMessage)
        {
            return RunHiveCommand(strModuleName, strHiveKey, "unload",
                (root, path) => RegUnLoadKey(root, path), out iErrorCode, out strErrorMessage);
        }

        private bool RunHiveCommand(string strModuleName, string strHiveKey, string strWhat, Func<IntPtr, string, int> command,
            out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = string.Empty;
            try
            {
                if (!SplitRegKey(strHiveKey, out uint uiBaseKey, out string strKeyPath))
                {
                    iErrorCode = CommonHelper.ErrorCode;
                    strErrorMessage = strModuleName + " Error invalid registry Key " + strHiveKey + ".";
                    return false;
                }
                EnablePrivilege("SeRestorePrivilege");
                EnablePrivilege("SeBackupPrivilege");
                // Predefined root handles are sign-extended on 64-bit Windows.
                iErrorCode = command(new IntPtr(unchecked((int)uiBaseKey)), strKeyPath);
                if (iErrorCode != 0)
                {
                    strErrorMessage = strModuleName + " Failed to " + strWhat + " " + strHiveKey + ": " + new Win32Exception(iErrorCode).Message;
                    return false;
                }
                return true;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is Win32Exception)
            {
                iErrorCode = CommonHelper.GetErrorCode(ex);
                strErrorMessage = strModuleName + " Failed to " + strWhat + " " + strHiveKey + ": " + ex.Message;
                _Logger.Logger.Write(_Logger.LogLevel.Error, strErrorMessage);
                return false;
            }
        }
    }
}
