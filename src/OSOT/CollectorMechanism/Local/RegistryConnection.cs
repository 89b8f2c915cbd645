using System.Management;

namespace OSOT.CollectorMechanism.Local
{
    /// <summary>
    /// Connects the registry collector to the WMI registry provider (root\DEFAULT) of a machine.
    /// </summary>
    static class RegistryConnection
    {
        public static ConnectionOptions RegistryConnectionOptions()
        {
            return new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.Default,
                EnablePrivileges = true
            };
        }

        /// <summary>
        /// Connects and marks the collector connected; a failed connection throws.
        /// </summary>
        public static ManagementScope ConnectionScope(string strServerName, ConnectionOptions options, WmiRegistryCollector collector)
        {
            var scope = new ManagementScope(@"\\" + strServerName + @"\root\DEFAULT", options);
            scope.Connect();
            collector._isConnected = scope.IsConnected;
            return scope;
        }
    }
}
