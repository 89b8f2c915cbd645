using System;
using System.Runtime.Serialization;
using RalmeTec.RestoreMechanism;
using System.Xml.Serialization;
using RalmeTec.VMCommunication;


namespace RalmeTec.RestoreMechanism
{
    /// <summary>
    /// This class represents the restoring action for the user selection during optimization.
    /// </summary>
    [Serializable]
    class RestoreUserSelectionForOptimization : IActions
    {
        /// <summary>
        /// Receiver that is responsible to execute this action
        /// </summary>
        OptimizeAfterReboot.ReceiverCollection _actionReceiver;

        /// <summary>
        /// Name of the action
        /// </summary>
        string _actionName;

        /// <summary>
        /// State of the checkbox of optimization page
        /// </summary>
        int _checkBoxState;


        /// <summary>
        /// Get and set the state of check box
        /// </summary>
        public int CheckBoxStates
        {
            get { return this._checkBoxState; }
            set { this._checkBoxState = value; }
        }

        /// <summary>
        /// Constructor used to just create a action without setting parameters
        /// </summary>
        /// <param name="receiverObj">Receiver that should handle the action</param>
        public RestoreUserSelectionForOptimization(OptimizeAfterReboot.ReceiverCollection receiverObj)
        {
            // With this constructor the name stays null and the checkbox state stays 0 until
            // CheckBoxStates is set.
            this._actionReceiver = receiverObj;
        }

        /// <summary>
        /// Constructor used to create a action and set the parameters
        /// </summary>
        /// <param name="receiverObj">Receiver that should handle the action</param>
        /// <param name="actionName">Name of the action</param>
        public RestoreUserSelectionForOptimization(OptimizeAfterReboot.ReceiverCollection receiverObj, string actionName, int checkBoxState)
        {
            this._actionReceiver = receiverObj;
            this._actionName = actionName;
            this._checkBoxState = checkBoxState;
        }

        /// <summary>
        /// Constructor used for deserialization
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="ctx">Serialization context information</param>
        public RestoreUserSelectionForOptimization(SerializationInfo info, StreamingContext ctx)
        {
            //Get the values from info and assign them to the appropriate properties
            this._actionName = (string)info.GetValue("actionName", typeof(string));
            this._actionReceiver = (OptimizeAfterReboot.ReceiverCollection)info.GetValue("receiverCode", typeof(OptimizeAfterReboot.ReceiverCollection));
            // The key must match the one written in GetObjectData. The value comes back boxed, so
            // it is cast to int.
            this._checkBoxState = (int)info.GetValue("checkBoxState", typeof(int));
        }

        /// <summary>
        /// Method to get the action name
        /// </summary>
        /// <returns>Name of the action as string</returns>
        public string GetActionName()
        {
            return this._actionName;
        }

        /// <summary>
        /// Method to execute the action
        /// </summary>
        public void ExecuteAction()
        {
            // The receiver is looked up from the enum value at run time. If none is registered,
            // the saved selection is silently not restored.
            IActionReceiver receiver = OptimizeAfterReboot.GetReceiver(this._actionReceiver);
            if (receiver != null)
            {
                receiver.RestoreState(this);
            }
        }

        /// <summary>
        /// Method to write the object to serialization information.
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="ctxt">Serialization context information</param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("actionName", this._actionName);
            info.AddValue("receiverCode", this._actionReceiver);
            // Written as an int under "checkBoxState". The deserialization constructor reads the
            // same key, so both sides change together.
            info.AddValue("checkBoxState", this._checkBoxState);
        }
    }
}
