namespace OSOT.CollectorMechanism
{
    public abstract class IAbstractRegistryCollector
    {
        /// <summary>
        /// Reads a value (a null value name checks that the key exists) into strResult.
        /// </summary>
        public abstract bool Collect(string strKeyPath, string valueName, string valType, ref string strResult);
        public abstract bool LoadRegistryKey(string subKeyPath, string fileName, out int errorCode, out string strResult);
        public abstract bool UnLoadRegistryKey(string subKeyPath, out int errorCode, out string strResult);
    }
}
