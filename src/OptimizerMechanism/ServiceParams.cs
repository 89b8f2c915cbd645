/*
 * Ids 21 to 25. ServiceStartMode continues from 26.
 */
namespace RalmeTec.OptimizerMechanism
{
    public enum ServiceParams
    {
        methodName = 21,
        serviceName = 22,
        startMode = 23,
        attributeName =24,
        attributeValue =25,
    }
}
