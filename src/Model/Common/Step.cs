namespace RalmeTec.Model.Common
{
    /// <summary>
    /// A template step: its attributes and its action (null for a step without one).
    /// </summary>
    public class Step : BaseTemplateEntity
    {
        public string Category { get; set; }
        public string RunonOS { get; set; }
        public string UseCaseCategory { get; set; }
        public string UseCaseLevel { get; set; }
        public string OsReleaseId { get; set; }
        public string OsEdition { get; set; }
        public BaseAction ActionParam { get; set; }

        public Step(string id, string name, string description, string category, string runonOS, string useCaseCategory,
            string useCaseLevel, string osReleaseId, string osEdition, BaseAction actionParam) : base(id, name, description)
        {
            Category = category;
            RunonOS = runonOS;
            UseCaseCategory = useCaseCategory;
            UseCaseLevel = useCaseLevel;
            OsReleaseId = osReleaseId;
            OsEdition = osEdition;
            ActionParam = actionParam;
        }
    }
}
