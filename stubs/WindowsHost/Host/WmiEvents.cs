// Windows host stand-in: WMI's extrinsic events (Win32_ProcessStopTrace), raised by the stand-in
// host and delivered to the started ManagementEventWatchers.
using System;
using System.Collections.Generic;

namespace WindowsHost
{
    internal static class WmiEvents
    {
        /// <summary>An event of a class (first argument) with its properties.</summary>
        public static event Action<string, IDictionary<string, object>> Raised;

        public static void Raise(string className, IDictionary<string, object> properties)
        {
            Raised?.Invoke(className, properties);
        }
    }
}
