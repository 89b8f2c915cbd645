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
    public class SystemEnvVerify : AbstractConditionVerify
    {
        /// <summary>
        /// Interpret the verification operator and expected value
        /// </summary>
        /// <param name="key">Key for get environment value</param>
        /// <param name="strOperator">Operator to verify value, above mentioned</param>
        /// <param name="value">Expected Value</param>
        /// <returns>Return true or false</returns>
        public override bool Verify(string key, string strOperator, string value)
        {
            // An unset variable gives null, which makes every operator false, "Not contain"
            // included.
            var actualResult = GetSystemEnv(key.Trim());

            return CompareResult(actualResult, value, strOperator);
        }

        /// <summary>
        /// Get system environment value
        /// </summary>
        /// <param name="key">environment key</param>
        /// <returns>Return the environment value</returns>
        private string GetSystemEnv(string key)
        {
            // Reads this process's environment block. Variables changed elsewhere after the
            // process started are not seen.
            return Environment.GetEnvironmentVariable(key);
        }
    }
}
