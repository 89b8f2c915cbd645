namespace OSOT.CloudTemplate
{
    /// <summary>
    /// Narrows a repository listing; null lists every template.
    /// </summary>
    public class ListFilter
    {
        /// <summary>
        /// Text the template's name, description or author must contain (case-insensitive).
        /// </summary>
        public string Keyword { get; set; }
    }
}
