namespace RalmeTec.Model
{
    /// <summary>
    /// A Windows release id, as the registry's ReleaseId gives it (for example "1909").
    /// </summary>
    public class ReleaseVersionInfo
    {
        public string ReleaseVersionId { get; set; }
        public bool IsSelected { get; set; }

        public ReleaseVersionInfo(string releaseVersionId)
        {
            ReleaseVersionId = releaseVersionId;
        }
    }
}
