using OSOT.Common;

namespace RalmeTec.CloudTemplate
{
    /// <summary>
    /// What the Template Management page hands its publish worker: the template to publish or
    /// update, the folder type it comes from and its file path (the key file is kept beside it).
    /// </summary>
    public class PublishInfo
    {
        public OSOT.CloudTemplate.TemplateInfo Info { get; set; }
        public TemplateType Type { get; set; }
        public string Path { get; set; }
    }
}
