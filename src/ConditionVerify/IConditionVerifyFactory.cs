/*
 * Declares a factory returning AbstractConditionVerify objects for four checks: command, registry,
 * system environment and WMI query.
 */
namespace RalmeTec.ConditionVerify
{
    public interface IConditionVerifyFactory
    {
        AbstractConditionVerify CreateCommandVerify();
        AbstractConditionVerify CreateRegistryVerify();
        AbstractConditionVerify CreateSystemEnvVerify();
        AbstractConditionVerify CreateWMIQueryVerify();
    }

}
