// Stand-in for System.Management.ManagementScope (WMI): a connection to a namespace of the local
// stand-in host. It keeps the whole path it was given, class and keys included.
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path) : this(path, null)
        {
        }

        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = new ManagementPath(path);
            Options = options ?? new ConnectionOptions();
        }

        public ManagementPath Path { get; }

        public ConnectionOptions Options { get; set; }

        public bool IsConnected { get; private set; }

        /// <summary>The stand-in host has the namespaces root\cimv2 and root\default.</summary>
        public void Connect()
        {
            string nameSpace = Regex.Replace(Path.NamespacePath ?? @"root\cimv2", @"^\\\\[^\\]*\\", "");
            if (!Regex.IsMatch(nameSpace, @"^root\\(cimv2|default)$", RegexOptions.IgnoreCase))
            {
                throw new ManagementException("Invalid namespace");
            }
            IsConnected = true;
        }
    }
}
