/*
 * Keeps a map from message keys to callbacks without keeping the callbacks' target objects alive.
 * AddAction wraps each callback in a WeakAction, which holds a weak reference to the delegate's
 * target plus its MethodInfo, and stores it in a list per key. GetActions rebuilds ordinary
 * delegates from the entries whose targets are still alive, removes dead entries and drops a key
 * once its list is empty. Keys are matched by the dictionary's default equality.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace RalmeTec.VMCommunication
{
    internal class MessageToActionsMap
    {
        #region constructor
        internal MessageToActionsMap()
        {
            _map =
                new Dictionary<object, List<WeakAction>>();
        }
        #endregion //constructor

        #region internal methods
        /// <summary>
        /// Adds an action to the message map.
        /// </summary>
        /// <param name="message">The message to register</param>
        /// <param name="callback">The callback that will be called when messages arrive</param>
        internal void AddAction(object message, Action<object> callback)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            if (callback == null)
                throw new ArgumentNullException("callback");

            if (_map.ContainsKey(message) == false)
            {
                _map[message] = new List<WeakAction>();
            }

            // The same callback can be added more than once, and it is then returned once per
            // registration.
            _map[message].Add(new WeakAction(callback));
        }


        /// <summary>
        /// Returns the actions mapped against the Message passed.
        /// </summary>
        /// <param name="message">The message to use as lookup</param>
        internal List<Action<object>> GetActions(object message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            // An unknown message gives null, while a known one whose targets have all been
            // collected gives an empty list and has its key removed.
            if (_map.ContainsKey(message) == false) return null;

            List<WeakAction> weakActions = _map[message];
            List<Action<object>> actions = new List<Action<object>>();
            // Walks backwards so RemoveAt does not shift entries still to be visited; the result
            // therefore lists callbacks in reverse order of registration.
            for (int index = weakActions.Count - 1; index > -1; --index)
            {
                WeakAction weakAction = weakActions[index];
                if (weakAction.IsAlive == false)
                {
                    weakActions.RemoveAt(index);
                    continue;
                }

                actions.Add(weakAction.CreateAction());
            }

            RemoveMessageIfNecessary(weakActions, message);

            return actions;
        }
        #endregion //internal methods

        #region private helper methods

        private void RemoveMessageIfNecessary(
            List<WeakAction> weakActions, object message)
        {
            // if our list of weak actions is empty, then get rid of the list
            // from _map
            if (weakActions.Count == 0)
            {
                _map.Remove(message);
            }
        }
        #endregion //private helper methods

        #region private variables
        private readonly Dictionary<object, List<WeakAction>> _map;

        #endregion //private variables
    }

    internal class WeakAction : WeakReference
    {
        #region constructor
        /// <summary>
        /// Only the target is held weakly; a static method has no target, so its entry reports not
        /// alive and is removed by the next GetActions.
        /// </summary>
        internal WeakAction(Action<object> action)
            : base(action.Target)
        {
            _method = action.Method;
        }
        #endregion //constructor

        internal Action<object> CreateAction()
        {
            if (IsAlive == false) return null;
            try
            {
                // Binds the stored method name to the live target as a new Action<object>; if
                // binding fails, the catch returns null instead.
                return (Delegate.CreateDelegate(typeof(Action<object>),
                        Target, _method.Name)) as Action<object>;
            }
            catch
            {
                return null;
            }
        }
        #region private variables
        private readonly MethodInfo _method;
        #endregion //private variables
    }
}
