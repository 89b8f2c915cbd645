namespace RalmeTec.Model
{
    /// <summary>
    /// Identifies a template version: its uid and version.
    /// </summary>
    public class TemplateMark
    {
        public string Id { get; set; }
        public string Version { get; set; }

        public bool IdEquals(TemplateMark other)
        {
            return other != null && Id == other.Id;
        }

        public bool Equals(TemplateMark other)
        {
            return IdEquals(other) && Version == other.Version;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TemplateMark);
        }

        public override int GetHashCode()
        {
            return (Id + "|" + Version).GetHashCode();
        }
    }
}
