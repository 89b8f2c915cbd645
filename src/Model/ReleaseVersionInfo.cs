namespace RalmeTec.Model
{
    /// <summary>
    /// A Windows release id ("1909") a template or a step can name in osReleaseId.
    /// </summary>
    public class ReleaseVersionInfo
    {
        public string ReleaseVersionId { get; set; }
        public bool IsSelected { get; set; }

        public ReleaseVersionInfo()
        {
        }

        public ReleaseVersionInfo(string releaseVersionId)
        {
            ReleaseVersionId = releaseVersionId;
        }
    }
}
