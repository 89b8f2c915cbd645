using System.Collections.Generic;

namespace OSOT.CollectorMechanism
{
    public abstract class IAbstractDiskCollector
    {
        public abstract int GetDiskCount();
        public abstract List<double> GetDiskSpace(ref string Result);
    }
}
