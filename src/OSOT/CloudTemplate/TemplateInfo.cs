namespace OSOT.CloudTemplate
{
    /// <summary>
    /// A template in the public template store. The repository lists every field but Content and
    /// AuthorKey; a publish or update sends Id, Content, AuthorKey and Certified.
    /// </summary>
    public class TemplateInfo
    {
        public string Id { get; set; }
        public PublisherType Publisher { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Version { get; set; }
        public bool Certified { get; set; }
        public int Likes { get; set; }

        /// <summary>
        /// The template XML (publish and update only).
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// The key the first publish set; an update must send the same key.
        /// </summary>
        public string AuthorKey { get; set; }
    }
}
