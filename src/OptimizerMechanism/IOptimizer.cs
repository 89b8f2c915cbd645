/*
 * Optimize takes string parameters in a dictionary and returns a bool, plus an out error code and
 * message.
 */
using System.Collections.Generic;

namespace RalmeTec.OptimizerMechanism
{
    internal interface IOptimizer
    {
        bool Optimize(Dictionary<string, string> dtInParams, out int iErrorCode, out string strErrorMessage);
    }
}
