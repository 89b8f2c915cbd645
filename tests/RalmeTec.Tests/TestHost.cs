using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using OSOT.Common;
using System.Runtime.InteropServices;

// The tests share one host (the registry, the stand-in services and tasks, the program's static
// state), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RalmeTec.Tests
{
    /// <summary>
    /// Prepares the stand-in Windows host for the tests: a ProgramData folder of their own and
    /// the stand-in Windows programs (stubs/bin) first on PATH.
    /// </summary>
    internal static class TestHost
    {
        /// <summary>The run's ProgramData folder, in the tests' output folder, emptied at the start of each run.</summary>
        public static readonly string ProgramData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProgramData");

        /// <summary>The registry as the run found it.</summary>
        public static readonly HostSnapshot Start;

        [DllImport("libc")]
        private static extern int symlink(string target, string link);

        /// <summary>The stand-in Windows programs (stubs/bin).</summary>
        public static readonly string StandIns;

        static TestHost()
        {
            // Each test ends with the host as the run found it (RestoreHostAttribute).
            Start = HostSnapshot.Take();
            if (Directory.Exists(ProgramData))
            {
                Directory.Delete(ProgramData, true);
            }
            Directory.CreateDirectory(ProgramData);
            Environment.SetEnvironmentVariable("ProgramData", ProgramData);
            Environment.SetEnvironmentVariable("windir", @"C:\Windows");
            Environment.SetEnvironmentVariable("SystemDrive", "C:");
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (folder != null && !Directory.Exists(Path.Combine(folder, "stubs", "bin")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            if (folder != null)
            {
                // The code starts sysprep and ngen by their Windows paths, and SDelete in the system
                // folder, which Mono names "": /bin/sh looks each up on PATH as one file name, so a
                // folder of this run links those names to the stand-ins (MONO_IOMAP would turn their
                // backslashes into folders, so the links are made through libc).
                StandIns = Path.Combine(folder, "stubs", "bin");
                string windowsPaths = Path.Combine(ProgramData, "bin");
                Directory.CreateDirectory(windowsPaths);
                symlink(Path.Combine(StandIns, "sysprep.exe"), windowsPaths + "/" + @"C:\Windows\System32\Sysprep\sysprep.exe");
                symlink(Path.Combine(StandIns, "ngen.exe"), windowsPaths + "/" + @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\ngen.exe");
                symlink(Path.Combine(StandIns, "ngen.exe"), windowsPaths + "/" + @"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\ngen.exe");
                symlink(Path.Combine(StandIns, "sdelete64.exe"), windowsPaths + "/" + @"\sdelete64.exe");
                Environment.SetEnvironmentVariable("PATH", StandIns + Path.PathSeparator + windowsPaths + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            }
            StartUp();
        }

        /// <summary>
        /// Runs the start-up steps Launcher.Main runs before any job. InitTemplateDirectory creates
        /// the template folders, then stops where it copies resources (CopyResourceToDestination
        /// names a WPF type, which Mono cannot load), so the files the finalize steps run are put
        /// where it would copy them.
        /// </summary>
        private static void StartUp()
        {
            foreach (string step in new[] { "InitTemplateDirectory", "InitTemplateLocalizationData" })
            {
                try
                {
                    typeof(Launcher).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                }
                catch (TargetInvocationException ex) when (ex.InnerException is FileNotFoundException missing && missing.Message.Contains("PresentationFramework"))
                {
                }
            }
            foreach (var (resource, file) in new[] { ("RalmeTec.Templates.cleanmgrscript", CAction.DiskCleanupScript), ("RalmeTec.Tools.del_file_ext.reg", CAction.DestOfDelFileExtScript) })
            {
                using (Stream from = typeof(Launcher).Assembly.GetManifestResourceStream(resource), to = File.Create(Path.Combine(ProgramData, file)))
                {
                    from.CopyTo(to);
                }
            }
        }

        public static void Init()
        {
        }

        /// <summary>Registers an enabled or disabled task of the stand-in host; returns its path.</summary>
        public static string NewTask(bool enabled)
        {
            string path = @"RalmeTecTests\" + Guid.NewGuid().ToString("N");
            using (var service = new TaskService())
            {
                TaskDefinition definition = service.NewTask();
                definition.Actions.Add(new ExecAction("true", null, null));
                definition.Settings.Enabled = enabled;
                service.RootFolder.RegisterTaskDefinition(path, definition);
            }
            return path;
        }

        public static bool TaskEnabled(string path)
        {
            using (var service = new TaskService())
            {
                return service.GetTask(path).Enabled;
            }
        }

        /// <summary>
        /// Sets (or, given null, deletes) a value of an HKLM key, or of a key named in full
        /// (HKEY_CURRENT_USER\...). The key is opened and closed here, so that the stand-in
        /// programs, other processes, see the value at once.
        /// </summary>
        public static void Seed(string key, string name, object value)
        {
            const string currentUser = @"HKEY_CURRENT_USER\";
            bool user = key.StartsWith(currentUser);
            using (RegistryKey opened = (user ? Registry.CurrentUser : Registry.LocalMachine).CreateSubKey(user ? key.Substring(currentUser.Length) : key))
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

        /// <summary>A registry key of the current user's that no other test uses.</summary>
        public static string NewKey()
        {
            return @"HKEY_CURRENT_USER\Software\RalmeTecTests\" + Guid.NewGuid().ToString("N");
        }
    }
}
