// Stand-in for System.Management.PropertyDataCollection and PropertyData (WMI): the properties of
// a WMI object or of method parameters, by name ignoring case.
using System.Collections.Generic;

namespace System.Management
{
    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal PropertyDataCollection()
        {
        }

        /// <summary>The property of that name; WMI fails with "Not found" for a name the object lacks.</summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData property = Find(propertyName);
                if (property == null)
                {
                    throw new ManagementException("Not found");
                }
                return property;
            }
        }

        internal PropertyData Find(string name)
        {
            properties.TryGetValue(name ?? string.Empty, out PropertyData property);
            return property;
        }

        internal void Set(string name, object value)
        {
            properties[name] = new PropertyData(value);
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
