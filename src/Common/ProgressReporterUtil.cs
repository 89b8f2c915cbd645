using System;
using System.ComponentModel;

namespace RalmeTec.Common
{
    /// <summary>
    /// The progress reporters the engine writes to: the console (command line with -v), nothing,
    /// or a BackgroundWorker (the GUI's progress window).
    /// </summary>
    public static class ProgressReporterUtil
    {
        public static IProgressReporter ConsoleReporter { get; } = new ConsoleProgressReporter();

        public static IProgressReporter NullReporter { get; } = new NullProgressReporter();

        public static IProgressReporter Wrap(BackgroundWorker worker)
        {
            return new WorkerProgressReporter(worker);
        }

        private class ConsoleProgressReporter : IProgressReporter
        {
            public void ReportProgress(int percentProgress)
            {
                Console.Write("\r\n{0}%", percentProgress);
            }

            public void ReportProgress(int percentProgress, object userState)
            {
                Console.Write("\r\n{0}% {1}", percentProgress, userState);
            }

            public void ReportProgress(string message)
            {
                Console.Write(message);
            }
        }

        private class NullProgressReporter : IProgressReporter
        {
            public void ReportProgress(int percentProgress)
            {
            }

            public void ReportProgress(int percentProgress, object userState)
            {
            }

            public void ReportProgress(string message)
            {
            }
        }

        /// <summary>
        /// A plain message keeps the last percentage, so the bar does not jump back.
        /// </summary>
        private class WorkerProgressReporter : IProgressReporter
        {
            private readonly BackgroundWorker _worker;
            private int _lastPercent;

            public WorkerProgressReporter(BackgroundWorker worker)
            {
                _worker = worker;
            }

            public void ReportProgress(int percentProgress)
            {
                _lastPercent = percentProgress;
                _worker.ReportProgress(percentProgress);
            }

            public void ReportProgress(int percentProgress, object userState)
            {
                _lastPercent = percentProgress;
                _worker.ReportProgress(percentProgress, userState);
            }

            public void ReportProgress(string message)
            {
                _worker.ReportProgress(_lastPercent, message);
            }
        }
    }
}
