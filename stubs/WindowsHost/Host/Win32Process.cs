// Windows host stand-in: the WMI class root\cimv2:Win32_Process. Its instances are the live
// processes of this machine (/proc: ProcessId, ParentProcessId); Create starts a Windows command
// line (see Shell) and raises Win32_ProcessStopTrace (ProcessId, ExitStatus) when it exits.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;

namespace WindowsHost
{
    internal class Win32Process : WmiClass
    {
        private const uint UnknownFailure = 8;
        private const uint PathNotFound = 9;
        private const uint InvalidParameter = 21;

        /// <summary>
        /// WMI delivers an event a moment after it happens; the stand-in waits as long, so that a
        /// caller has Create's ProcessId in hand before the stop event of a quick process arrives.
        /// </summary>
        private const int EventDelayMilliseconds = 100;

        public override IEnumerable<IDictionary<string, object>> Instances()
        {
            foreach (string directory in Directory.GetDirectories("/proc"))
            {
                if (!uint.TryParse(Path.GetFileName(directory), out uint processId))
                {
                    continue;
                }
                string stat;
                try
                {
                    stat = File.ReadAllText(Path.Combine(directory, "stat"));
                }
                catch (IOException)
                {
                    continue; // the process has exited meanwhile
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                // stat is "pid (name) state ppid ...", and the name may hold spaces and parentheses.
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                Dictionary<string, object> row = Row();
                row["ProcessId"] = processId;
                row["ParentProcessId"] = uint.Parse(fields[1]);
                yield return row;
            }
        }

        public override IDictionary<string, object> Invoke(string method, IDictionary<string, object> instance, ManagementBaseObject inParams)
        {
            if (!string.Equals(method, "Create", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string commandLine = inParams.Value("CommandLine") as string;
            string currentDirectory = inParams.Value("CurrentDirectory") as string;
            if (string.IsNullOrEmpty(commandLine))
            {
                return Result(InvalidParameter);
            }
            if (!string.IsNullOrEmpty(currentDirectory) && !Directory.Exists(currentDirectory))
            {
                return Result(PathNotFound);
            }
            // ProcessStartupInformation (a Win32_ProcessStartup object, ShowWindow) has no meaning
            // here: no process gets a window.
            Process process;
            try
            {
                process = Shell.Start(commandLine, currentDirectory, RaiseStopTrace);
            }
            catch (Exception)
            {
                return Result(UnknownFailure);
            }
            Dictionary<string, object> result = Result(0);
            result["ProcessId"] = (uint)process.Id;
            return result;
        }

        private static void RaiseStopTrace(Process process)
        {
            Dictionary<string, object> trace = Row();
            trace["ProcessId"] = (uint)process.Id;
            trace["ExitStatus"] = unchecked((uint)process.ExitCode);
            Thread.Sleep(EventDelayMilliseconds);
            WmiEvents.Raise("Win32_ProcessStopTrace", trace);
        }
    }
}
