using OSOT.Common;

namespace RalmeTec.CloudTemplate
{
    /// <summary>
    /// What the Template Management publish worker sends: the template's store entry, the folder
    /// type it comes from and its file path (where its author key file is kept).
    /// </summary>
    public class PublishInfo
    {
        public OSOT.CloudTemplate.TemplateInfo Info { get; set; }
        public TemplateType Type { get; set; }
        public string Path { get; set; }
    }
}
