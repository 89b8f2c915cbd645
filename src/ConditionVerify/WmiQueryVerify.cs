using System.Management;

namespace RalmeTec.ConditionVerify
{
    // if strOperator = 'Result is Empty', verify the query result is empty
    // if strOperator = 'Result is Not Empty', verify the query result is not empty
    public class WmiQueryVerify : AbstractConditionVerify
    {
        /// <summary>
        /// Interpret the verification operator and expected value
        /// </summary>
        /// <param name="key">WMI query, such as "SELECT Manufacturer,Model FROM Win32_ComputerSystem"</param>
        /// <param name="strOperator">Operator to verify value, above mentioned</param>
        /// <param name="value">Expected Value</param>
        /// <returns>Return true or false</returns>
        public override bool Verify(string key, string strOperator, string value)
        {
            // The collection is disposed once its Count has been read. The value parameter is not
            // used.
            using var actualResult = GetWQLCollection(key);

            return CompareWmiQueryResult(actualResult, strOperator);
        }

        /// <summary>
        /// Get the wql collection according to the wql value
        /// </summary>
        /// <param name="wql">WMI query, such as "SELECT Manufacturer,Model FROM Win32_ComputerSystem"</param>
        /// <returns>Return the wql query result</returns>
        private ManagementObjectCollection GetWQLCollection(string wql)
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql);
            // A WQL string with no scope runs against the default root\cimv2 namespace.
            return searcher.Get();
        }
    }
}
