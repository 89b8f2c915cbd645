// Stand-in for System.Management.ManagementBaseObject (WMI): a WMI object, method parameters or
// an event, with its properties by name (ignoring case) in WMI's types.
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Management
{
    public class ManagementBaseObject : Component
    {
        private readonly PropertyDataCollection properties = new PropertyDataCollection();

        internal ManagementBaseObject(string className, IDictionary<string, object> values)
        {
            ClassName = className;
            Store(values);
        }

        internal string ClassName { get; }

        public PropertyDataCollection Properties
        {
            get
            {
                Load();
                return properties;
            }
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
            set { Properties.Set(propertyName, value); }
        }

        /// <summary>The value of a property, null when it was never set (an unset method parameter).</summary>
        internal object Value(string name)
        {
            return properties.Find(name)?.Value;
        }

        internal void Store(IDictionary<string, object> values)
        {
            if (values != null)
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    properties.Set(value.Key, value.Value);
                }
            }
        }

        /// <summary>Fetches the properties of an object known by its path before they are first used.</summary>
        internal virtual void Load()
        {
        }
    }
}
