// Stand-in for System.Management.EventQuery (WMI): a WQL event query.
namespace System.Management
{
    public class EventQuery
    {
        internal EventQuery(string query)
        {
            QueryString = query;
        }

        internal string QueryString { get; }
    }
}
