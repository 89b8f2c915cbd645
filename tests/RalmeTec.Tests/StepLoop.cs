using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using RalmeTec.BAL;
using RalmeTec.CLI;
using RalmeTec.Common;
using RalmeTec.ConditionVerify;
using RalmeTec.OptimizerMechanism;
using RalmeTec.View.Configuration;

namespace RalmeTec.Tests
{
    /// <summary>
    /// The engine's step loop, OptimizationManager.Exec, names a WPF type, so Mono cannot run it.
    /// This runs each step the way Exec does, through OptimizationManager's per-step Run with the
    /// parameters OptimizerXmlParser gives, and writes the result back through the parser.
    /// </summary>
    internal class StepLoop : IOptimizationManager
    {
        private readonly XmlDocument _doc;

        public StepLoop(XmlDocument doc)
        {
            _doc = doc;
        }

        /// <summary>Runs action index as Exec does; returns Run's result dictionary.</summary>
        public static Dictionary<string, string> RunStep(OptimizerXmlParser parser, int index, bool rollback)
        {
            var manager = new OptimizationManager(parser, new ConditionHelper(new ConditionVerifyFactory()), ProgressReporterUtil.NullReporter);
            if (!parser.GetAction(index, out OptimizerMechanism.ActionType type, rollback, out var parameters, out XmlNode actionNode))
            {
                return null;
            }
            object[] args = { actionNode, type, parameters, rollback, null };
            bool ran = (bool)typeof(OptimizationManager).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, args);
            var result = (Dictionary<string, string>)args[4];
            if (ran)
            {
                parser.SetActionResult(index, rollback ? "rollback" : "optimization", result);
            }
            return result;
        }

        public bool Optimize(bool bRollback, out int iErrorCode, out string strErrorMessage)
        {
            iErrorCode = 0;
            strErrorMessage = string.Empty;
            var parser = new OptimizerXmlParser(_doc);
            bool result = true;
            for (int index = parser.GetNewActionIndexAndRemoveLast(); index < parser.GetTotalActionCount(); index++)
            {
                if (bRollback ? parser.IsRollbackValid(index) : !parser.CompareActualExpected(index))
                {
                    result &= RunStep(parser, index, bRollback) != null;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The command line's LoaderHelper, with the step loop above as the engine.
    /// </summary>
    internal class StepLoopLoaderHelper : ILoaderHelper
    {
        private readonly LoaderHelper _loaderHelper;

        public StepLoopLoaderHelper(LoaderHelper loaderHelper)
        {
            _loaderHelper = loaderHelper;
        }

        public IOptimizationManager GetOptimizationManagerInstance(XmlDocument xmlDoc) => new StepLoop(xmlDoc);
        public IProgressReporter GetReporterInstance() => _loaderHelper.GetReporterInstance();
        public IGeneralizeBal GetGeneralizeBal() => _loaderHelper.GetGeneralizeBal();
        public IFinalizeBal GetFinalizeBal() => _loaderHelper.GetFinalizeBal();
        public OptimizationRecord GetOptimizationRecord() => _loaderHelper.GetOptimizationRecord();
    }
}
