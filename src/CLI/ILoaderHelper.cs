/*
 * Internal factory contract for the command-line layer: it returns an optimization manager for a
 * given XmlDocument, a progress reporter, the generalize and finalize business objects, and an
 * optimization record.
 */
using System.Xml;
using RalmeTec.OptimizerMechanism;
using RalmeTec.Common;
using RalmeTec.BAL;
using RalmeTec.View.Configuration;

namespace RalmeTec.CLI
{
    internal interface ILoaderHelper
    {
        IOptimizationManager GetOptimizationManagerInstance(XmlDocument xmlDoc);
        IProgressReporter GetReporterInstance();
        IGeneralizeBal GetGeneralizeBal();
        IFinalizeBal GetFinalizeBal();
        OptimizationRecord GetOptimizationRecord();
    }
}
