/*
 * Mutable struct grouping per-action flags, action type, error code and message. Being a value
 * type, each assignment makes an independent copy.
 */
namespace RalmeTec.OptimizerMechanism
{
    internal struct LocalParams
    {
        public bool Skip;
        public bool Result;
        public bool Rollback;
        public ActionType Action;
        public int Error;
        public string Message;
    }
}
