using System;
using System.IO;

namespace _Logger
{
    /// <summary>
    /// The program's log: one line per entry, appended to a file in the work folder under
    /// %ProgramData%. Entries above <see cref="Level"/> are dropped; logging never throws.
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();
        private static string _context = string.Empty;

        public static LogLevel Level { get; set; } = LogLevel.Trace;

        public static string LogFilePath => Path.Combine(OSOT.Common.CAction.OsotWorkDir, "RalmeTec.log");

        /// <summary>
        /// Entries without a level are written as Information.
        /// </summary>
        public static void Write(object objMessage)
        {
            Write(LogLevel.Information, objMessage);
        }

        public static void Write(LogLevel eLogEntryLevel, object objMessage)
        {
            if (eLogEntryLevel > Level)
            {
                return;
            }
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}{4}",
                        DateTime.Now, eLogEntryLevel, _context.Length > 0 ? "[" + _context + "] " : "", objMessage, Environment.NewLine));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Names the job (Optimize, Generalize, ...) that the following entries belong to.
        /// </summary>
        public static void SetExecutionContext(string context)
        {
            _context = context ?? string.Empty;
        }
    }
}
