using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RalmeTec
{
    /// <summary>
    /// Loads the libraries the program may carry inside itself as resources
    /// ("RalmeTec.&lt;dll name&gt;"), so that the assembly resolver can hand them out by full name.
    /// A library not carried is left to the usual probing next to the program.
    /// </summary>
    public static class EmbeddedAssembly
    {
        private static readonly Dictionary<string, Assembly> _assemblies = new Dictionary<string, Assembly>();

        public static void Load(string resourceDllName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(EmbeddedAssembly).Namespace + "." + resourceDllName))
            {
                if (stream == null)
                {
                    return;
                }
                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                Assembly assembly = Assembly.Load(bytes);
                lock (_assemblies)
                {
                    _assemblies[assembly.FullName] = assembly;
                }
            }
        }

        public static Assembly Get(string assemblyFullName)
        {
            lock (_assemblies)
            {
                return _assemblies.TryGetValue(assemblyFullName, out Assembly assembly) ? assembly : null;
            }
        }
    }
}
