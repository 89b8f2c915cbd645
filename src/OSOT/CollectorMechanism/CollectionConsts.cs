/*
 * Registry root keys and a collection error code, both as uint enums.
 */
namespace OSOT.CollectorMechanism
{
    /// <summary>
    /// uint is needed because 0x80000000 and above exceed int's range. The values match the
    /// predefined Windows registry root handles.
    /// </summary>
    public enum BaseKey : uint
    {
        HKEY_CLASSES_ROOT = 0x80000000,
        HKEY_CURRENT_USER = 0x80000001,
        HKEY_LOCAL_MACHINE = 0x80000002,
        HKEY_USERS = 0x80000003,
        HKEY_CURRENT_CONFIG = 0x80000005
    }

    public enum CollectionErrorCodes : uint
    {
        COLLECTION_FAIL = 1
    }
    
}
