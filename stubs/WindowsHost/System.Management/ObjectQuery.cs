// Stand-in for System.Management.ObjectQuery (WMI): a WQL data query.
namespace System.Management
{
    public class ObjectQuery
    {
        internal ObjectQuery(string query)
        {
            QueryString = query;
        }

        internal string QueryString { get; }
    }
}
