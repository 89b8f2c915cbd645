namespace OSOT.CloudTemplate
{
    /// <summary>
    /// Narrows a listing of the public template store; null lists every template.
    /// </summary>
    public class ListFilter
    {
    }
}
