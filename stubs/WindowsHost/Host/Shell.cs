// Windows host stand-in: starts a Windows command line (Win32_Process.Create, a scheduled task's
// action) as a process of this machine, through /bin/sh -c.
using System;
using System.Diagnostics;
using System.IO;

namespace WindowsHost
{
    internal static class Shell
    {
        /// <summary>
        /// Starts commandLine through /bin/sh -c in workingDirectory (the current one when empty).
        /// Like a process started without a window, it gets no input and its output is dropped.
        /// exited, when given, is called with the process once it has exited.
        /// </summary>
        public static Process Start(string commandLine, string workingDirectory, Action<Process> exited = null)
        {
            var process = new Process();
            // Mono splits Arguments as a POSIX shell does, so the command line goes in single quotes.
            process.StartInfo = new ProcessStartInfo("/bin/sh", "-c '" + commandLine.Replace("'", "'\\''") + "'")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = string.IsNullOrEmpty(workingDirectory) ? Directory.GetCurrentDirectory() : workingDirectory
            };
            if (exited != null)
            {
                process.EnableRaisingEvents = true;
                process.Exited += (sender, e) => exited(process);
            }
            process.OutputDataReceived += (sender, e) => { };
            process.ErrorDataReceived += (sender, e) => { };
            process.Start();
            process.StandardInput.Close();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>Quotes a program path for /bin/sh.</summary>
        public static string Quote(string path)
        {
            return "'" + path.Replace("'", "'\\''") + "'";
        }
    }
}
