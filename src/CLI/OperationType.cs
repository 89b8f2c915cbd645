/*
 * Lists four command-line operations, numbered 0 to 3 in declaration order.
 */
using _Logger;
using RalmeTec.OptimizerMechanism;
using RalmeTec.Common;
using RalmeTec.BAL;

namespace RalmeTec.CLI
{
    internal enum OperationType
    {
        Optimization,
        Generalize,
        Finalize,
        Rollback
    }
}
