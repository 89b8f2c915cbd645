namespace RalmeTec.Model.Common
{
    /// <summary>
    /// A group or step of a template as TemplateDataProvider reads it: its Id attribute (given at
    /// load), name and description.
    /// </summary>
    public abstract class BaseTemplateEntity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        protected BaseTemplateEntity(string id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
        }
    }
}
