// Stand-in for System.Management.ManagementException, the error of a WMI call ("Not found",
// "Invalid query", ...).
namespace System.Management
{
    public class ManagementException : SystemException
    {
        internal ManagementException(string message) : base(message)
        {
        }
    }
}
