namespace OSOT.CloudTemplate
{
    /// <summary>
    /// A template in the public template store. AuthorKey proves the publisher on an update;
    /// Certified marks a template published from the built-in (Renvivan) folder.
    /// </summary>
    public class TemplateInfo
    {
        public string Id { get; set; }
        public PublisherType Publisher { get; set; }
        public string Version { get; set; }
        public string AuthorKey { get; set; }
        public bool Certified { get; set; }
    }
}
