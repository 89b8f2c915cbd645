namespace OSOT.CollectorMechanism
{
    /// <summary>
    /// Creates the collectors that read a step's current state from the machine.
    /// </summary>
    public abstract class IAbstractCollectorFactory
    {
        public abstract IAbstractServicesCollector CreateServiceCollector();
        public abstract IAbstractRegistryCollector CreateRegistryCollector();
        public abstract IAbstractSchedulerCollector CreateSchedulerCollector();
        public abstract IAbstractOSCollector CreateOSCollector();
        public abstract IAbstractDiskCollector CreateDiskCollector();
        public abstract IAbstractProgramCollector CreateProgramCollector();
    }
}
