using Microsoft.Win32;
using System;

namespace RalmeTec.ConditionVerify
{
    // if strOperation = ‘Contains’,verify if actualResult contains expectedResult
    // if strOperation = ‘Equals’,verify if actualResult equals expectedResult
    // if strOperation = ‘In’,verify if actualResult is contained in expectedResult
    // if strOperation = ‘Not contain’,verify if actualResult is not contains expectedResult
    // if strOperation = ‘Not equal’,verify if actualResult is not equal expectedResult
    // if strOperation = ‘Not in’,verify if actualResult is not contained in expectedResult
    // return false in all other cases
    public class RegistryVerify : AbstractConditionVerify
    {
        /// <summary>
        /// Interpret the verification operator and expected value
        /// </summary>
        /// <param name="key">Registry Key </param>
        /// <param name="strOperator">Operator to verify value, above mentioned</param>
        /// <param name="value">Expected Value</param>
        /// <returns>Return true or false</returns>
        public override bool Verify(string key, string strOperator, string value)
        {
            var actualResult = GetRegistryValue(key.Trim());

            return CompareResult(actualResult, value, strOperator);
        }

        /// <summary>
        /// Get Registry Value from the registry
        /// </summary>
        /// <param name="key">registry key</param>
        /// <returns>Return the value of the specifed key</returns>
        private static string GetRegistryValue(string key)
        {
            string registryStr = String.Empty;

            try
            {
                // A key with no backslash throws here. The catch turns that into an empty result.
                string registryPath = key.Substring(0, key.LastIndexOf("\\", StringComparison.Ordinal));
                string registryName = key.Substring(key.LastIndexOf("\\", StringComparison.Ordinal) + 1);

                // A missing value name yields the string.Empty default. A missing key makes
                // GetValue return null, ToString then throws, and the catch leaves "". So missing
                // registry data compares as "", not null.
                registryStr = Registry.GetValue(registryPath, registryName, string.Empty).ToString();
            }
            catch (Exception)
            {
            }

            return registryStr;
        }
    }
}
