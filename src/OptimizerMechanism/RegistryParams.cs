/*
 * Parameter ids 11 to 19. ServiceParams starts at 21 and ShellExecuteParams at 31, one block of
 * ten each.
 */
namespace RalmeTec.OptimizerMechanism
{
    public enum RegistryParams
    {
        methodName = 11,
        command = 12,
        keyName = 13,
        fileName = 14,
        valueName = 15,
        type = 16,
        datatype = 17,
        data = 18,
        skipForHku = 19,
    }
}
