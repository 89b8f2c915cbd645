// Stand-in for System.Management.SelectQuery (WMI): a WQL SELECT query, given whole or as a
// class name alone.
using System.Text.RegularExpressions;

namespace System.Management
{
    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryOrClassName)
            : base(Regex.IsMatch(queryOrClassName ?? "", @"^\s*select\s", RegexOptions.IgnoreCase)
                ? queryOrClassName
                : "select * from " + queryOrClassName)
        {
        }
    }
}
