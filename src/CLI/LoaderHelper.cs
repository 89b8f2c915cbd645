using RalmeTec.Common;
using RalmeTec.View.Configuration;
using System.Windows;

namespace RalmeTec.CLI
{
    /// <summary>
    /// CLI implementation of ILoaderHelper.
    /// Provides real implementations using actual OptimizationManager, BAL, and reporter objects.
    /// </summary>
    class LoaderHelper : ILoaderHelper
    {
        /// <summary>
        /// One reporter is chosen at construction and shared by every manager this helper builds
        /// and by GetReporterInstance, so all output for a run goes to the same target.
        /// </summary>
        private readonly IProgressReporter _reporter;
        private readonly BAL.IGeneralizeBal _generalizeBal;
        private readonly BAL.IFinalizeBal _finalizeBal;
        private readonly OptimizationRecord _optimizationRecord;

        public LoaderHelper(BAL.IGeneralizeBal generalizeBal, BAL.IFinalizeBal finalizeBal, OptimizationRecord optimizationRecord = null, bool verbose = true)
        {
            // When verbose is false, the null reporter is used, so engine progress is dropped and
            // nothing is written to the console.
            _reporter = verbose ? ProgressReporterUtil.ConsoleReporter : ProgressReporterUtil.NullReporter;
            _generalizeBal = generalizeBal;
            _finalizeBal = finalizeBal;
            // May be null because the parameter defaults to null, and GetOptimizationRecord then
            // returns null.
            _optimizationRecord = optimizationRecord;
        }

        /// <summary>
        /// Returns a new OptimizationManager instance with real optimizer mechanisms.
        /// </summary>
        public OptimizerMechanism.IOptimizationManager GetOptimizationManagerInstance(System.Xml.XmlDocument xmlDoc)
        {
            // Each call builds a new manager over the given template, so managers share no parser
            // state, only the reporter.
            return new OptimizerMechanism.OptimizationManager(
                new OptimizerMechanism.OptimizerXmlParser(xmlDoc),
                new ConditionVerify.ConditionHelper(new ConditionVerify.ConditionVerifyFactory()),
                _reporter);
        }

        /// <summary>
        /// Returns the reporter instance (console or null).
        /// </summary>
        public IProgressReporter GetReporterInstance()
        {
            return _reporter;
        }

        /// <summary>
        /// Returns the GeneralizeBal instance passed to the constructor.
        /// </summary>
        public RalmeTec.BAL.IGeneralizeBal GetGeneralizeBal()
        {
            return _generalizeBal;
        }

        /// <summary>
        /// Returns the FinalizeBal instance passed to the constructor.
        /// </summary>
        public RalmeTec.BAL.IFinalizeBal GetFinalizeBal()
        {
            return _finalizeBal;
        }

        /// <summary>
        /// Returns the optimization record instance for this execution.
        /// </summary>
        public OptimizationRecord GetOptimizationRecord()
        {
            return _optimizationRecord;
        }
    }
}
