/*
 * Supplies WMI- and TaskScheduler-backed collectors for local collection and logs each creation at
 * debug level. Every call returns a new instance, so any reuse is up to the caller, as the parser
 * does for its registry, service and scheduler collectors.
 */
using _Logger;

namespace OSOT.CollectorMechanism.Local
{
    class WMICollectorFactory : IAbstractCollectorFactory
    {
        public WMICollectorFactory()
        { }
        
        public override IAbstractServicesCollector CreateServiceCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateServiceCollector] Creating service collector object");
            return new WmiServicesCollector();
        }

        public override IAbstractRegistryCollector CreateRegistryCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateRegistryCollector] Creating registry collector object");
            // The registry collector connects to WMI in its constructor, so each call here makes a
            // new connection attempt to this machine.
            return new WmiRegistryCollector();
        }

        public override IAbstractSchedulerCollector CreateSchedulerCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateSchedulerCollector] Creating scheduler collector object");
            return new WMISchedulerCollector();
        }

        public override IAbstractOSCollector CreateOSCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateSchedulerCollector] Creating os collector object");
            return new WMIOSCollector();
        }

        public override IAbstractDiskCollector CreateDiskCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateSchedulerCollector] Creating disk collector object");
            return new WMIDiskCollector();
        }

        public override IAbstractProgramCollector CreateProgramCollector()
        {
            Logger.Write(LogLevel.Debug, "[WMICollectorFactory::CreateSchedulerCollector] Creating program collector object");
            return new WmiProgramCollector();
        }
    }
}
