// Stand-in for System.Management.ManagementObjectSearcher (WMI): runs a WQL query
// (SELECT <properties|*> FROM <class> [WHERE <property>=<value> [AND ...]]) on the stand-in host.
using System.ComponentModel;
using WindowsHost;

namespace System.Management
{
    public class ManagementObjectSearcher : Component
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString) : this(null, queryString)
        {
        }

        /// <summary>scope is a namespace such as root\CIMV2; the stand-in's classes are in every one.</summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            query = queryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query.QueryString;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Wql.Parse(query).Run());
        }
    }
}
