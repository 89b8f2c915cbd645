using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using RalmeTec.RestoreMechanism;
using System.Xml.Serialization;
using RalmeTec.VMCommunication;

namespace RalmeTec.RestoreMechanism
{
    /// <summary>
    /// This class represents a action that is used to restore analysis
    /// </summary>
    [Serializable]
    class RenderAnalysisResultAction : IActions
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
        /// XML document, that was the result of process analyser process.
        /// </summary>
        string _analysisResultDoc;

        /// <summary>
        /// Property to get and set result of analysis
        /// </summary>
        public XmlDocument AnalysisResult
        {
            get
            {
                XmlDocument resultDoc = new XmlDocument();
                // Each read parses the stored text into a new XmlDocument, so edits to the
                // returned document are kept only if it is assigned back.
                resultDoc.LoadXml(this._analysisResultDoc);
                return resultDoc;
            }

            set
            {
                // The document is kept as markup text because GetObjectData writes this string,
                // not the XmlDocument.
                StringWriter stringWriter = new StringWriter();
                XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                value.WriteTo(xmlTextWriter);
                this._analysisResultDoc = stringWriter.ToString();
            }
        }
        /// <summary>
        /// Constructor used to just create a action without setting parameters
        /// </summary>
        /// <param name="receiverObj">Receiver that should handle the action</param>
        public RenderAnalysisResultAction(OptimizeAfterReboot.ReceiverCollection receiverObj)
        {
            this._actionReceiver = receiverObj;
        }

        /// <summary>
        /// Constructor used to create a action and set the parameters
        /// </summary>
        /// <param name="receiverObj">Receiver that should handle the action</param>
        /// <param name="actionName">Name of the action</param>
        /// <param name="analysisResult">Analysis result as XML document</param>
        public RenderAnalysisResultAction(OptimizeAfterReboot.ReceiverCollection receiverObj, string actionName, ref XmlDocument analysisResult)
        {
            this._actionReceiver = receiverObj;
            this._actionName = actionName;
            // Goes through the setter, so the document is turned into text here. Later changes to
            // the caller's document are not captured.
            this.AnalysisResult = analysisResult;
        }

        /// <summary>
        /// Constructor used for deserialization
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="ctx">Serialization context information</param>
        public RenderAnalysisResultAction(SerializationInfo info, StreamingContext ctx)
        {
            //Get the values from info and assign them to the appropriate properties
            this._actionName = (string)info.GetValue("actionName", typeof(string));
            // Keys must match the ones written in GetObjectData. Renaming either side stops saved
            // actions from loading after a restart.
            this._actionReceiver = (OptimizeAfterReboot.ReceiverCollection)info.GetValue("receiverCode", typeof(OptimizeAfterReboot.ReceiverCollection));
            this._analysisResultDoc = (string)info.GetValue("analysisResultDoc", typeof(string));
        }

        /// <summary>
        /// Method to execute the action
        /// </summary>
        public void ExecuteAction()
        {
            // The receiver is found from the stored enum value when the action runs, so no object
            // reference has to survive the restart. With no registered receiver the action does
            // nothing.
            IActionReceiver receiver = OptimizeAfterReboot.GetReceiver(this._actionReceiver);
            if (receiver != null)
            {
                receiver.RestoreState(this);
            }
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
        /// Method to write the object to serialization information.
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="ctxt">Serialization context information</param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // These three keys are read back by the deserialization constructor.
            info.AddValue("actionName", this._actionName);
            info.AddValue("receiverCode", this._actionReceiver);
            info.AddValue("analysisResultDoc", this._analysisResultDoc);
        }
    }

}
