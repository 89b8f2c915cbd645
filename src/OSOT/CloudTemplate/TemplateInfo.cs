namespace OSOT.CloudTemplate
{
    /// <summary>
    /// A template in the public template store.
    /// </summary>
    public class TemplateInfo
    {
        public string Id { get; set; }
        public PublisherType Publisher { get; set; }
    }
}
