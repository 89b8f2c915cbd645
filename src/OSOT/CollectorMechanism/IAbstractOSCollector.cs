namespace OSOT.CollectorMechanism
{
    public abstract class IAbstractOSCollector
    {
        public abstract bool Collect(string attributeToCollect, ref string Result);
    }
}
