/*
 * Declares a log writer with a settable level and file path. It writes objects with or without an
 * explicit LogLevel and can set an execution context string.
 */
using System;

namespace _Logger
{
    public interface ILogWriter
    {
        LogLevel Level { get; set; }
        string LogFilePath { get; set; }
        void Write(LogLevel eLogEntryLevel, Object objMessage);
        void Write(Object objMessage);
        void SetExecutionContext(string context);
    }
}
