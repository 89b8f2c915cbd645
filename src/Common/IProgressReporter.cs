/*
 * Declares progress reporting as a percentage, a percentage with an arbitrary state object, or a
 * plain message.
 */
using System;

namespace RalmeTec.Common
{
    public interface IProgressReporter
    {
        void ReportProgress(int percentProgress);
        void ReportProgress(int percentProgress, Object userState);
        void ReportProgress(string message);

    }
}
