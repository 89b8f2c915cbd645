namespace RalmeTec.Model.Common
{
    /// <summary>
    /// A step's action; ActionType is its type element's text (Registry, Service, SchTasks).
    /// </summary>
    public abstract class BaseAction
    {
        public string ActionType { get; set; }

        protected BaseAction(string actionType)
        {
            ActionType = actionType;
        }
    }
}
