// Windows host stand-in: the scheduled task store that the TaskScheduler and PowerShell stand-ins
// and stubs/bin/schtasks.exe share, in the registry under the key where Windows lists its tasks,
// HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Schedule\TaskCache\Tree\<task path>.
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WindowsHost
{
    /// <summary>
    /// A task is a key under Tree (its folders are the keys above it) with the values "Enabled"
    /// (DWORD 1 or 0), "Actions" (REG_MULTI_SZ, three strings per ExecAction: path, arguments,
    /// working directory) and, once it has run, "LastTaskResult" (DWORD, the exit code). Whether a
    /// task is running is known only to the process that started it.
    /// </summary>
    internal static class TaskStore
    {
        private const string Tree = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Schedule\TaskCache\Tree";

        /// <summary>LastTaskResult of a task that has not run yet (SCHED_S_TASK_HAS_NOT_RUN).</summary>
        private const int HasNotRun = 0x41303;

        private static readonly HashSet<string> running = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The task path in the form "\Folder\Name".</summary>
        public static string Normalize(string path)
        {
            return "\\" + (path ?? string.Empty).Trim('\\');
        }

        public static bool Exists(string path)
        {
            using (RegistryKey key = Open(path, false))
            {
                return key?.GetValue("Enabled") is int;
            }
        }

        public static bool Enabled(string path)
        {
            using (RegistryKey key = Open(path, false))
            {
                return key?.GetValue("Enabled") is int enabled && enabled != 0;
            }
        }

        public static TaskState State(string path)
        {
            lock (running)
            {
                if (running.Contains(Normalize(path)))
                {
                    return TaskState.Running;
                }
            }
            return Enabled(path) ? TaskState.Ready : TaskState.Disabled;
        }

        public static int LastTaskResult(string path)
        {
            using (RegistryKey key = Open(path, false))
            {
                return key?.GetValue("LastTaskResult") is int result ? result : HasNotRun;
            }
        }

        public static List<ExecAction> Actions(string path)
        {
            var actions = new List<ExecAction>();
            using (RegistryKey key = Open(path, false))
            {
                string[] parts = key?.GetValue("Actions") as string[] ?? new string[0];
                for (int i = 0; i + 2 < parts.Length; i += 3)
                {
                    actions.Add(new ExecAction(parts[i], parts[i + 1], parts[i + 2]));
                }
            }
            return actions;
        }

        /// <summary>Registers the task (a new one or over an old one), which has not run yet.</summary>
        public static void Save(string path, bool enabled, IEnumerable<ExecAction> actions)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Tree + Normalize(path)))
            {
                key.SetValue("Enabled", enabled ? 1 : 0, RegistryValueKind.DWord);
                string[] parts = actions.SelectMany(a => new[] { a.Path ?? "", a.Arguments ?? "", a.WorkingDirectory ?? "" }).ToArray();
                key.SetValue("Actions", parts, RegistryValueKind.MultiString);
                key.DeleteValue("LastTaskResult", false);
            }
        }

        /// <summary>Deletes the task; false when there is no such task.</summary>
        public static bool Delete(string path)
        {
            if (!Exists(path))
            {
                return false;
            }
            Registry.LocalMachine.DeleteSubKey(Tree + Normalize(path), false);
            return true;
        }

        /// <summary>The paths of all tasks, in every folder.</summary>
        public static List<string> Paths()
        {
            var paths = new List<string>();
            using (RegistryKey tree = Registry.LocalMachine.OpenSubKey(Tree))
            {
                if (tree != null)
                {
                    AddPaths(tree, "", paths);
                }
            }
            return paths;
        }

        private static void AddPaths(RegistryKey folder, string folderPath, List<string> paths)
        {
            foreach (string name in folder.GetSubKeyNames())
            {
                using (RegistryKey key = folder.OpenSubKey(name))
                {
                    if (key == null)
                    {
                        continue;
                    }
                    if (key.GetValue("Enabled") is int)
                    {
                        paths.Add(folderPath + "\\" + name);
                    }
                    AddPaths(key, folderPath + "\\" + name, paths);
                }
            }
        }

        /// <summary>
        /// Runs the task's actions one after the other in the background, each through /bin/sh,
        /// and stores the exit code of the last one as LastTaskResult. The task counts as running
        /// from this call until then.
        /// </summary>
        public static void Run(string path)
        {
            List<ExecAction> actions = Actions(path);
            lock (running)
            {
                running.Add(Normalize(path));
            }
            var thread = new Thread(() =>
            {
                int result = 0;
                try
                {
                    foreach (ExecAction action in actions)
                    {
                        using (var process = Shell.Start("\"" + action.Path + "\" " + action.Arguments, action.WorkingDirectory))
                        {
                            process.WaitForExit();
                            result = process.ExitCode;
                        }
                    }
                }
                catch (Exception)
                {
                    // ERROR_FILE_NOT_FOUND as an HRESULT, as Windows reports an action it cannot start.
                    result = unchecked((int)0x80070002);
                }
                finally
                {
                    using (RegistryKey key = Open(path, true))
                    {
                        key?.SetValue("LastTaskResult", result, RegistryValueKind.DWord);
                    }
                    lock (running)
                    {
                        running.Remove(Normalize(path));
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static RegistryKey Open(string path, bool writable)
        {
            return Registry.LocalMachine.OpenSubKey(Tree + Normalize(path), writable);
        }
    }
}
