// Stand-in for System.Management.InvokeMethodOptions (WMI); the stand-in has no options to set.
namespace System.Management
{
    public class InvokeMethodOptions
    {
    }
}
