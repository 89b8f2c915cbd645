/*
 * Result field ids 51 to 56, after the parameter blocks.
 */
namespace RalmeTec.OptimizerMechanism
{
    public enum Result
    {
        result = 51,
        collectionErrorCode = 52,
        errorCode = 53,
        errorString = 54,
        actualValue = 55,
        expectedValue = 56,
    };
}
