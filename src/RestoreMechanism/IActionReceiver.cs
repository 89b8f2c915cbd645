/*
 * Declares restoring state from one IActions object, returning a bool.
 */
namespace RalmeTec.RestoreMechanism
{
    public interface IActionReceiver
    {
        bool RestoreState(IActions actionObj);
    }
}
