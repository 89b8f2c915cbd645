namespace OSOT.CollectorMechanism
{
    public abstract class IAbstractProgramCollector
    {
        public abstract bool Collect(string programName, ref string Result);
    }
}
