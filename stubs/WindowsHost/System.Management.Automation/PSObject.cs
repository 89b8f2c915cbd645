// Stand-in for System.Management.Automation.PSObject (PowerShellStandard.Library): one output
// object of a PowerShell run.
namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly object value;

        internal PSObject(object obj)
        {
            value = obj;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
