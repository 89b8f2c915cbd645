// Stand-in for System.Management.WqlEventQuery (WMI): an event query, given whole or as an event
// class name alone (such as Win32_ProcessStopTrace).
using System.Text.RegularExpressions;

namespace System.Management
{
    public class WqlEventQuery : EventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
            : base(Regex.IsMatch(queryOrEventClassName ?? "", @"^\s*select\s", RegexOptions.IgnoreCase)
                ? queryOrEventClassName
                : "select * from " + queryOrEventClassName)
        {
        }
    }
}
