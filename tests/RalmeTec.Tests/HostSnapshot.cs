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

        private readonly Dictionary<string, Values>[] _keys = Roots.Select(Read).ToArray();

        public static HostSnapshot Take()
        {
            return new HostSnapshot();
        }

        /// <summary>The root's keys by path ("" for the root itself), each with its values.</summary>
        private static Dictionary<string, Values> Read(RegistryKey root)
        {
            var keys = new Dictionary<string, Values>(StringComparer.OrdinalIgnoreCase);
            void ReadKey(RegistryKey key, string path)
            {
                keys[path] = key.GetValueNames().ToDictionary(name => name,
                    name => Tuple.Create(key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), key.GetValueKind(name)));
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey subKey = key.OpenSubKey(name))
                    {
                        ReadKey(subKey, path.Length == 0 ? name : path + "\\" + name);
                    }
                }
            }
            ReadKey(root, "");
            return keys;
        }

        /// <summary>Deletes the keys and values added since, and sets the others back.</summary>
        public void Restore()
        {
            for (int i = 0; i < Roots.Length; i++)
            {
                Dictionary<string, Values> now = Read(Roots[i]), before = _keys[i];
                foreach (string added in now.Keys.Where(path => !before.ContainsKey(path)))
                {
                    Roots[i].DeleteSubKeyTree(added, false);
                }
                foreach (KeyValuePair<string, Values> key in before)
                {
                    Values values = now.TryGetValue(key.Key, out Values found) ? found : new Values();
                    if (values.Count == key.Value.Count && key.Value.All(value => values.TryGetValue(value.Key, out var v) && Same(v, value.Value)))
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
