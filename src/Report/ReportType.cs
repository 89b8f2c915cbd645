/*
 * Three report kinds numbered 0 to 2 in declaration order.
 */
namespace RalmeTec.Report
{
    public enum ReportType
    {
        REPORTANALYSIS,
        REPORTTEMPLATE,
        OPTIMIZATION_RESULT
    }
}
