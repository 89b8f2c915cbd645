using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace RalmeTec.Tests
{
    /// <summary>
    /// HKLM values a test sets; disposing puts back the values found before, last first.
    /// </summary>
    internal sealed class HostValues : IDisposable
    {
        private readonly List<Action> _restore = new List<Action>();

        /// <summary>Sets (or, given null, deletes) a value.</summary>
        public void Seed(string key, string name, object value)
        {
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
