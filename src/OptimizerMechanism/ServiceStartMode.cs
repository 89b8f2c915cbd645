/*
 * Start modes numbered 26 to 30, not 0 to 4, so convert them by name rather than by number.
 */
namespace RalmeTec.OptimizerMechanism
{
    public enum ServiceStartMode
    {
        Boot = 26,
        System = 27,
        Automatic = 28,
        Manual = 29,
        Disabled = 30
    }
}
