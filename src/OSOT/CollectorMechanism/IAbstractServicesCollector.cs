namespace OSOT.CollectorMechanism
{
    public abstract class IAbstractServicesCollector
    {
        public abstract bool Collect(string strServiceName, string strAttributeToBeCollected, ref string strResult);
    }
}
