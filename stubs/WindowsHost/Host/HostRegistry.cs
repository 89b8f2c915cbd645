// Windows host stand-in: the registry roots and value names as StdRegProv and the other
// stand-ins use them, over Mono's Microsoft.Win32.Registry, the stand-in host's single store.
using Microsoft.Win32;
using System;
using System.Linq;

namespace WindowsHost
{
    internal static class HostRegistry
    {
        /// <summary>
        /// The root key for a WMI hDefKey handle (0x80000000 HKCR, 0x80000001 HKCU, 0x80000002 HKLM,
        /// 0x80000003 HKU, 0x80000005 HKCC), or null for any other handle. No handle means HKLM, as in
        /// StdRegProv. The handle may come as a uint, an int or an enum backed by either.
        /// </summary>
        public static RegistryKey Root(object hDefKey)
        {
            uint handle = hDefKey == null ? 0x80000002 : unchecked((uint)Convert.ToInt64(hDefKey));
            switch (handle)
            {
                case 0x80000000:
                    return Registry.ClassesRoot;
                case 0x80000001:
                    return Registry.CurrentUser;
                case 0x80000002:
                    return Registry.LocalMachine;
                case 0x80000003:
                    return Registry.Users;
                case 0x80000005:
                    return Registry.CurrentConfig;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The name of the key's value that matches name ignoring case, as Windows matches value
        /// names, or name itself when there is none. Null stands for the default value ("").
        /// </summary>
        public static string ValueName(RegistryKey key, string name)
        {
            name = name ?? string.Empty;
            return key.GetValueNames().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) ?? name;
        }

        /// <summary>True when the key has a value of that name (ignoring case).</summary>
        public static bool HasValue(RegistryKey key, string name)
        {
            name = name ?? string.Empty;
            return key.GetValueNames().Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
