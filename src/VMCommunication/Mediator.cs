using System;
using System.Collections.Generic;

namespace RalmeTec.VMCommunication
{
    /// <summary>
    /// Passes messages between pages and view models that do not know each other, such as
    /// "AppTemplateFolderChanged". Callbacks are held weakly (MessageToActionsMap).
    /// </summary>
    public sealed class Mediator
    {
        private readonly MessageToActionsMap _messageMap = new MessageToActionsMap();

        public static Mediator Instance { get; } = new Mediator();

        private Mediator()
        {
        }

        /// <summary>
        /// Calls back with the message's argument each time the message is sent, while the
        /// callback's target lives.
        /// </summary>
        public void Register(string message, Action<object> callback)
        {
            _messageMap.AddAction(message, callback);
        }

        public void NotifyColleagues(string message, object args)
        {
            List<Action<object>> actions = _messageMap.GetActions(message);
            if (actions == null)
            {
                return;
            }
            foreach (Action<object> action in actions)
            {
                action?.Invoke(args);
            }
        }
    }
}
