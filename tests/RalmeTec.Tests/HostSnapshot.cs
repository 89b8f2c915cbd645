using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit.Sdk;
using Values = System.Collections.Generic.Dictionary<string, System.Tuple<object, Microsoft.Win32.RegistryValueKind>>;

[assembly: RalmeTec.Tests.RestoreHost]

namespace RalmeTec.Tests
{
    /// <summary>
    /// Puts the stand-in host back after each test: the registry, which also holds the stand-in
    /// services, tasks and recorded requests, as the run found it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    internal sealed class RestoreHostAttribute : BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest)
        {
            TestHost.Init();
        }

        public override void After(MethodInfo methodUnderTest)
        {
            TestHost.Start.Restore();
        }
    }

    /// <summary>Every key and value of HKLM, HKU and HKCU at one moment.</summary>
    internal sealed class HostSnapshot
    {
        private static readonly RegistryKey[] Roots = { Registry.LocalMachine, Registry.Users, Registry.CurrentUser };

        private readonly List<Dictionary<string, Values>> _roots = new List<Dictionary<string, Values>>();

        public static HostSnapshot Take()
        {
            var snapshot = new HostSnapshot();
            foreach (RegistryKey root in Roots)
            {
                var keys = new Dictionary<string, Values>(StringComparer.OrdinalIgnoreCase);
                Read(root, "", keys);
                snapshot._roots.Add(keys);
            }
            return snapshot;
        }

        private static void Read(RegistryKey key, string path, Dictionary<string, Values> keys)
        {
            keys[path] = key.GetValueNames().ToDictionary(name => name,
                name => Tuple.Create(key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), key.GetValueKind(name)));
            foreach (string name in key.GetSubKeyNames())
            {
                using (RegistryKey subKey = key.OpenSubKey(name))
                {
                    Read(subKey, path.Length == 0 ? name : path + "\\" + name, keys);
                }
            }
        }

        /// <summary>Deletes the keys and values added since, and sets the others back.</summary>
        public void Restore()
        {
            for (int i = 0; i < Roots.Length; i++)
            {
                var now = new Dictionary<string, Values>(StringComparer.OrdinalIgnoreCase);
                Read(Roots[i], "", now);
                Dictionary<string, Values> before = _roots[i];
                foreach (string added in now.Keys.Where(path => path.Length > 0 && !before.ContainsKey(path)).OrderBy(path => path.Length))
                {
                    Roots[i].DeleteSubKeyTree(added, false);
                }
                foreach (KeyValuePair<string, Values> key in before)
                {
                    now.TryGetValue(key.Key, out Values values);
                    values = values ?? new Values();
                    if (values.Count == key.Value.Count && key.Value.All(value => values.TryGetValue(value.Key, out Tuple<object, RegistryValueKind> v) && Same(v, value.Value)))
                    {
                        continue;
                    }
                    using (RegistryKey opened = Roots[i].CreateSubKey(key.Key))
                    {
                        foreach (string name in values.Keys.Where(name => !key.Value.ContainsKey(name)))
                        {
                            opened.DeleteValue(name, false);
                        }
                        foreach (KeyValuePair<string, Tuple<object, RegistryValueKind>> value in key.Value)
                        {
                            opened.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
                        }
                    }
                }
            }
        }

        private static bool Same(Tuple<object, RegistryValueKind> a, Tuple<object, RegistryValueKind> b)
        {
            return a.Item2 == b.Item2 && (a.Item1 is IEnumerable x && !(a.Item1 is string) && b.Item1 is IEnumerable y
                ? x.Cast<object>().SequenceEqual(y.Cast<object>())
                : Equals(a.Item1, b.Item1));
        }
    }
}
