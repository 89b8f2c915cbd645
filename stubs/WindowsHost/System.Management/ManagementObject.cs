// Stand-in for System.Management.ManagementObject (WMI): an instance of a stand-in WMI class,
// bound by the class and keys of its path or found by a query, with its methods.
using System.Collections.Generic;
using System.Linq;
using WindowsHost;

namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        /// <summary>The properties that identify the instance (at least its keys).</summary>
        private readonly IDictionary<string, object> identity;

        private bool loaded;

        public ManagementObject(ManagementPath path) : this(null, path, null)
        {
        }

        public ManagementObject(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
            : base(path.ClassName ?? scope?.Path.ClassName, null)
        {
            identity = path.Keys;
            // A class path (no keys) names no instance to fetch.
            loaded = identity.Count == 0;
        }

        internal ManagementObject(string className, IDictionary<string, object> properties, IDictionary<string, object> identity)
            : base(className, properties)
        {
            this.identity = identity;
            loaded = true;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject("__PARAMETERS", null);
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            IDictionary<string, object> outParameters = WmiClass.Named(ClassName)
                .Invoke(methodName, identity, inParameters ?? new ManagementBaseObject("__PARAMETERS", null));
            if (outParameters == null)
            {
                throw new ManagementException("Not found");
            }
            return new ManagementBaseObject("__PARAMETERS", outParameters);
        }

        internal override void Load()
        {
            if (loaded)
            {
                return;
            }
            IDictionary<string, object> instance = WmiClass.Named(ClassName).Instances().FirstOrDefault(row => Wql.Matches(row, identity));
            if (instance == null)
            {
                throw new ManagementException("Not found");
            }
            Store(instance);
            loaded = true;
        }
    }
}
