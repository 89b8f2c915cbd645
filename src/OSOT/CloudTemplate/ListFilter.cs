namespace OSOT.CloudTemplate
{
    /// <summary>
    /// Narrows a repository listing; null lists every template.
    /// </summary>
    public class ListFilter
    {
    }
}
