// Windows host stand-in: the service table, kept where Windows keeps it, under
// HKLM\SYSTEM\CurrentControlSet\Services\<name>. Win32_Service, ServiceController and the
// PowerShell stand-in read it.
using Microsoft.Win32;
using System.Linq;

namespace WindowsHost
{
    /// <summary>
    /// A service is a key with a DWORD "Start" value: 0 Boot, 1 System, 2 Automatic, 3 Manual,
    /// 4 Disabled, as Windows stores it. Its run state, which Windows keeps only in memory, is the
    /// key's "State" string ("Running", "Stopped", "Start Pending"...), "Stopped" when absent.
    /// </summary>
    internal static class ServiceTable
    {
        private const string Services = @"SYSTEM\CurrentControlSet\Services";

        public static string[] Names()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Services))
            {
                return key == null ? new string[0] : key.GetSubKeyNames().Where(Exists).ToArray();
            }
        }

        public static bool Exists(string name)
        {
            return Start(name) != null;
        }

        /// <summary>The Start value, or null when there is no such service.</summary>
        public static int? Start(string name)
        {
            using (RegistryKey key = Open(name, false))
            {
                return key?.GetValue("Start") is int start ? start : (int?)null;
            }
        }

        /// <summary>Win32_Service's StartMode for the Start value.</summary>
        public static string StartMode(string name)
        {
            switch (Start(name))
            {
                case 0:
                    return "Boot";
                case 1:
                    return "System";
                case 2:
                    return "Auto";
                case 3:
                    return "Manual";
                case 4:
                    return "Disabled";
                default:
                    return "Unknown";
            }
        }

        public static string State(string name)
        {
            using (RegistryKey key = Open(name, false))
            {
                return key?.GetValue("State") as string ?? "Stopped";
            }
        }

        /// <summary>Sets the Start value; false when there is no such service.</summary>
        public static bool SetStart(string name, int start)
        {
            using (RegistryKey key = Open(name, true))
            {
                if (key == null || !(key.GetValue("Start") is int))
                {
                    return false;
                }
                key.SetValue("Start", start, RegistryValueKind.DWord);
                return true;
            }
        }

        private static RegistryKey Open(string name, bool writable)
        {
            // A service name never holds a backslash, which would name a key further down.
            if (string.IsNullOrEmpty(name) || name.IndexOf('\\') >= 0 || name.IndexOf('/') >= 0)
            {
                return null;
            }
            return Registry.LocalMachine.OpenSubKey(Services + "\\" + name, writable);
        }
    }
}
