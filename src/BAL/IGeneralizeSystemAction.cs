/*
 * Declares two OS shutdown actions, one plain and one taking a message string.
 */
namespace RalmeTec.BAL
{
    public interface IGeneralizeSystemAction
    {
        void ShutdownOs();
        void PromptShutdownOs(string msg);
    }
}
