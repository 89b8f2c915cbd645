using System.Management;

namespace RalmeTec.ConditionVerify
{
    /// <summary>
    /// Base for condition checks. A subclass fetches an actual value for a key and passes it to
    /// CompareResult.
    /// </summary>
    public abstract class AbstractConditionVerify
    {
        public abstract bool Verify(string key, string strOperator, string value);

        // if strOperator = ‘Contains’,verify if actualResult contains expectedResult
        // if strOperator = ‘Equals’,verify if actualResult equals expectedResult
        // if strOperator = ‘In’,verify if actualResult is contained in expectedResult
        // if strOperator = ‘Not contain’,verify if actualResult is not contains expectedResult
        // if strOperator = ‘Not equal’,verify if actualResult is not equal expectedResult
        // if strOperator = ‘Not in’,verify if actualResult is not contained in expectedResult
        // return false in all other cases
        protected bool CompareResult(string actualResult, string expectedResult, string strOperator)
        {
            // A missing actual value makes every operator false, including the "Not ..." ones.
            if (actualResult == null || expectedResult == null)
            {
                return false;
            }

            // Operator names must match exactly, including case. Contains and Equals here are
            // ordinal and case-sensitive. "In" is a substring test, so "64" In "x64,arm64" is
            // true.
            switch (strOperator)
            {
                case "Contains":
                    return actualResult.Contains(expectedResult);
                case "Equals":
                    return actualResult.Equals(expectedResult);
                case "In":
                    return expectedResult.Contains(actualResult);
                case "Not contain":
                    return !actualResult.Contains(expectedResult);
                case "Not equal":
                    return !actualResult.Equals(expectedResult);
                case "Not in":
                    return !expectedResult.Contains(actualResult);
                default:
                    return false;
            }
        }

        // if strOperator = ‘Result is Empty’,verify if result is blank
        // if strOperator = ‘Result is Not Empty’,verify if result is not blank
        // return false in all other cases
        protected bool CompareWmiQueryResult(ManagementObjectCollection retCollection, string strOperator)
        {
            // Only the number of returned objects matters. Their property values are never
            // compared.
            switch (strOperator)
            {
                case "Result is Empty":
                    return retCollection.Count == 0;
                case "Result is Not Empty":
                    return retCollection.Count > 0;
                default:
                    return false;
            }
        }
    }
}
