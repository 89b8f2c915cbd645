/*
 * Hands out a new verifier instance on every call, one kind each for command, registry value,
 * environment variable and WMI query conditions, behind the IConditionVerifyFactory that
 * ConditionHelper uses.
 */
namespace RalmeTec.ConditionVerify
{
    public class ConditionVerifyFactory: IConditionVerifyFactory
    {
        public AbstractConditionVerify CreateCommandVerify()
        {
            return new CommandVerify();
        }
        public AbstractConditionVerify CreateRegistryVerify()
        {
            return new RegistryVerify();
        }

        public AbstractConditionVerify CreateSystemEnvVerify()
        {
            return new SystemEnvVerify();
        }

        public AbstractConditionVerify CreateWMIQueryVerify()
        {
             return new WmiQueryVerify();
        }
    }
        

}
