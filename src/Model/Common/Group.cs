namespace RalmeTec.Model.Common
{
    /// <summary>
    /// A template group. NodeId carries the group's nodeId attribute when it has one.
    /// </summary>
    public class Group : BaseTemplateEntity
    {
        public string NodeId { get; set; }

        public Group(string id, string name, string description) : base(id, name, description)
        {
        }
    }
}
