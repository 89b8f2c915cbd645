// Stand-in for Microsoft.Win32.TaskScheduler.ActionCollection (TaskScheduler package): a task's
// actions.
using System.Collections.Generic;

namespace Microsoft.Win32.TaskScheduler
{
    public sealed class ActionCollection
    {
        internal ActionCollection()
        {
        }

        internal List<Action> Items { get; } = new List<Action>();

        public TAction Add<TAction>(TAction action) where TAction : Action
        {
            Items.Add(action);
            return action;
        }
    }
}
