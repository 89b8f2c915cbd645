// Stand-in for System.Management.ObjectGetOptions (WMI); the stand-in has no options to set.
namespace System.Management
{
    public class ObjectGetOptions
    {
    }
}
