using System.Xml;

namespace RalmeTec.Model
{
    /// <summary>
    /// The Windows release ids an osReleaseId attribute selects, such as "2004+".
    /// </summary>
    public class ReleaseVersionSelectionModel
    {
        public string OriginalValue { get; }

        public ReleaseVersionSelectionModel(XmlAttribute osReleaseId)
        {
            OriginalValue = osReleaseId?.Value ?? string.Empty;
        }
    }
}
