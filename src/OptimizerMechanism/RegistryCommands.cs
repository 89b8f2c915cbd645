/*
 * Thirteen registry commands, numbered 111 to 123 in order.
 */
namespace RalmeTec.OptimizerMechanism
{
    internal enum RegistryCommands
    {
        QUERY = 111, ADD = 112, DELETEKEY = 113, DELETEVALUE = 114, COPY = 115, SAVE = 116, RESTORE = 117, LOAD = 118, UNLOAD = 119, COMPARE = 120, EXPORT = 121, IMPORT = 122, FLAGS = 123
    };
}
