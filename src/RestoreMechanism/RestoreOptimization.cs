using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using RalmeTec.VMCommunication;
using RalmeTec.RestoreMechanism;
using System.Xml.Serialization;

namespace RalmeTec.RestoreMechanism
{
    /// <summary>
    /// This class represents the restoring action for the optimization.
    /// </summary>
    [Serializable]
    class RestoreOptimization : IActions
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
        /// Result of the optimization process as a doc
        /// </summary>
        string _optimizationResultDoc;

        /// <summary>
        /// Process and Render the XML doc 
        /// </summary>
        public XmlDocument OptimizationResult
        {
            get
            {
                XmlDocument resultDoc = new XmlDocument();
                // Parses the stored text on every read, so each caller gets its own document, and
                // edits are lost unless assigned back.
                resultDoc.LoadXml(this._optimizationResultDoc);
                return resultDoc;
            }

            set
            {
                // The result is stored as markup text so it can go through GetObjectData as a
                // plain string.
                StringWriter stringWriter = new StringWriter();
                XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                value.WriteTo(xmlTextWriter);
                this._optimizationResultDoc = stringWriter.ToString();
            }
        }

        /// <summary>
        /// Constructor used to just create a action without setting parameters
        /// </summary>
        /// <param name="receiverObj">Receiver that should handle the action</param>
        public RestoreOptimization(OptimizeAfterReboot.ReceiverCollection receiverObj)
        {
            this._actionReceiver = receiverObj;
        }

        /// <summary>
        /// Constructor used to create a action and set the parameters
        /// </summary>
        /// <param name="receiverObj">Receiver that should handle the action</param>
        /// <param name="actionName">Name of the action</param>
        /// <param name="optimizationResult">Optimization result as XML document</param>
        public RestoreOptimization(OptimizeAfterReboot.ReceiverCollection receiverObj, string actionName, XmlDocument optimizationResult)
        {
            this._actionReceiver = receiverObj;
            this._actionName = actionName;
            // The document is copied to text here.
            this.OptimizationResult = optimizationResult;
        }

        /// <summary>
        /// Constructor used for deserialization
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="ctx">Serialization context information</param>
        public RestoreOptimization(SerializationInfo info, StreamingContext ctx)
        {
            //Get the values from info and assign them to the appropriate properties
            this._actionName = (string)info.GetValue("actionName", typeof(string));
            this._actionReceiver = (OptimizeAfterReboot.ReceiverCollection)info.GetValue("receiverCode", typeof(OptimizeAfterReboot.ReceiverCollection));
            // The key "optimizeResultDoc" differs from the field name. It must stay identical to
            // the key in GetObjectData, or saved actions fail to load.
            this._optimizationResultDoc = (string)info.GetValue("optimizeResultDoc", typeof(string));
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
            // A missing receiver makes this a no-op rather than an error.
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
            // These keys are read back by the deserialization constructor, and renaming one breaks
            // actions saved earlier.
            info.AddValue("optimizeResultDoc", this._optimizationResultDoc);
        }
    }

}
