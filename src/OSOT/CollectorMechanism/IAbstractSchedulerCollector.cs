namespace OSOT.CollectorMechanism
{
    public abstract class IAbstractSchedulerCollector
    {
        public abstract bool Collect(string taskPath, string strAttributeToBeCollected, ref string strResult);
    }
}
