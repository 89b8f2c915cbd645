using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace RalmeTec.Tests
{
    /// <summary>
    /// HKLM values a test sets; disposing puts back the values found before, last first, and
    /// deletes the keys made for them.
    /// </summary>
    internal sealed class HostValues : IDisposable
    {
        private readonly List<Action> _restore = new List<Action>();

        /// <summary>Sets (or, given null, deletes) a value.</summary>
        public void Seed(string key, string name, object value)
        {
            string path = null;
            foreach (string part in key.Split('\\'))
            {
                path = path == null ? part : path + "\\" + part;
                using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (existing == null)
                    {
                        string made = path;
                        _restore.Insert(0, () => Registry.LocalMachine.DeleteSubKeyTree(made, false));
                        break;
                    }
                }
            }
            using (RegistryKey opened = Registry.LocalMachine.CreateSubKey(key))
            {
                object before = opened.GetValue(name);
                _restore.Insert(0, () => Set(key, name, before));
                Set(key, name, value);
            }
        }

        private static void Set(string key, string name, object value)
        {
            using (RegistryKey opened = Registry.LocalMachine.CreateSubKey(key))
            {
                if (value == null)
                {
                    opened.DeleteValue(name, false);
                }
                else
                {
                    opened.SetValue(name, value);
                }
            }
        }

        public void Dispose()
        {
            _restore.ForEach(restore => restore());
        }
    }
}
