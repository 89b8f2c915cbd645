/*
 * Loads a template XML document, numbers its groups and steps, turns its nodes into model objects,
 * and writes edited steps back into it. Setting CurrentTemplate on the shared Instance loads the
 * document through TemplateCollectionManager and gives each named group and step an Id attribute
 * in document order. It then raises TemplateSelectionChanged, and a failed load raises
 * InvalidTemplateSelection before that. GetFirstLevelGroup and GetChildNodes read TemplateDoc by
 * those Ids, and BuildStepNode turns a step element into a Step with its action. UpdateStep goes
 * the other way, writing a Step's fields and action into the same in-memory TemplateDoc, so Ids
 * must come from the currently loaded document.
 */
using RalmeTec.Model.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;

namespace RalmeTec.DataAccess
{
    /// <summary>
    /// All readers and writers work on the one TemplateDoc field, which each load replaces, so
    /// nodes and Ids taken from an earlier document do not carry over.
    /// </summary>
    public class TemplateDataProvider
    {
        /// <summary>
        /// Each load replaces this. It is left null when LoadTemplate returns null, and it keeps
        /// the previous document when LoadTemplate throws.
        /// </summary>
        public XmlDocument TemplateDoc = new XmlDocument();
        /// <summary>
        /// A failed load shows a message box only while this is false; the invalid-selection event
        /// is raised either way.
        /// </summary>
        public bool IsFirstLoaded = true;

        /// <summary>
        /// The CurrentTemplate setter raises this, with null event args, after every load attempt,
        /// whether it failed or not; check IsLoaded to tell which.
        /// </summary>
        public event EventHandler TemplateSelectionChanged;
        
        /// <summary>
        /// Raised with null args when loading or numbering throws, before TemplateSelectionChanged.
        /// </summary>
        public event EventHandler InvalidTemplateSelection;

        /// <summary>
        /// True only after the last LoadXmlWithId loaded a document and numbered it without error.
        /// </summary>
        public bool IsLoaded { get; private set; }

        private string _currentTemplate = string.Empty;

        /// <summary>
        /// Double-checked locking: volatile makes a fully set instance visible to the unlocked read
        /// in Instance, and SyncRoot guards its creation.
        /// </summary>
        private static volatile TemplateDataProvider _instance;
        private static readonly object SyncRoot = new Object();
        /// <summary>
        /// The next Id to hand out. The CurrentTemplate setter resets it to 1, so the first group
        /// gets Id 1; LoadXmlWithId alone does not reset it, so numbering carries on from whatever
        /// value it holds.
        /// </summary>
        public int NodeCount = 0;

        public static TemplateDataProvider Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                // The second null check inside the lock keeps two threads that both saw null from
                // creating two instances.
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new TemplateDataProvider();
                    }
                }
                return _instance;
            }
        }

        public string CurrentTemplate
        {
            set
            {
                // Reset before loading, so Ids restart at 1 for each document.
                NodeCount = 1;
                _currentTemplate = value;
                LoadXmlWithId();
                TemplateSelectionChanged?.Invoke(this, null);
            }
            get { return _currentTemplate; }
        }


        /// <summary>
        /// Numbers group and step elements depth first in document order, and a group takes its Id
        /// before its children. For group A holding step s1 and group B (holding step s2), followed
        /// by group C, the Ids are A=1, s1=2, B=3, s2=4, C=5. Names match case-insensitively. The
        /// contents of an unnamed group are not numbered either, and other element names are
        /// neither numbered nor descended into.
        /// </summary>
        private void AssignIdToXml(System.Collections.IEnumerable nodeList)
        {
            foreach (XmlNode xmlNode in nodeList)
            {
                // A non-element child (text, comment) or an unnamed node gets no Id; numbering
                // goes on with its later siblings.
                if (xmlNode.NodeType != XmlNodeType.Element) continue;
                if (xmlNode.Attributes?["name"]?.Name == null) continue;

                switch (xmlNode.Name.ToLower())
                {
                    case "group":
                        XmlAttribute idAttr = TemplateDoc.CreateAttribute("Id");
                        idAttr.Value = NodeCount.ToString();
                        xmlNode.Attributes.Append(idAttr);
                        NodeCount++;
                        // A group with no children just ends here. The recursion shares NodeCount,
                        // so numbering inside nested groups continues the outer sequence.
                        if (!xmlNode.HasChildNodes) break;
                        AssignIdToXml(xmlNode.ChildNodes);
                        break;
                    case "step":
                        XmlAttribute attr = TemplateDoc.CreateAttribute("Id");
                        attr.Value = NodeCount.ToString();
                        xmlNode.Attributes.Append(attr);
                        NodeCount++;
                        break;
                }
            }
        }

        /// <summary>
        /// The template name is passed on as it is. Whatever comes back, including null, becomes
        /// the new TemplateDoc in LoadXmlWithId.
        /// </summary>
        public XmlDocument LoadTemplate()
        {
            return TemplateCollectionManager.LoadTemplate(CurrentTemplate);
        }

        public void LoadXmlWithId()
        {
            // Cleared first, so any early return or exception below leaves IsLoaded false.
            IsLoaded = false;
            try
            {
                // A null name returns without touching TemplateDoc or raising
                // InvalidTemplateSelection.
                if (CurrentTemplate == null) return;
                TemplateDoc = LoadTemplate();
                if (TemplateDoc == null) return;
                // Numbering starts only from groups directly under the /sequence root. The XPath
                // is case-sensitive, so a top-level element spelled differently is neither
                // numbered nor listed by GetFirstLevelGroup.
                AssignIdToXml(TemplateDoc.SelectNodes("/sequence/group"));
                IsLoaded = true;
            }
            catch (Exception ex)
            {
                if (!IsFirstLoaded)
                {
                    System.Windows.MessageBox.Show("Error loading the template. Check if the selected template is a valid XML file.", "Template Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                InvalidTemplateSelection?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Lists the groups directly under /sequence in document order. Each must carry Id, name
        /// and description attributes, because their Value is read without a null check. A group
        /// lacking name was never numbered, so it fails here too. nodeId is optional and is set
        /// only when present.
        /// </summary>
        public Group[] GetFirstLevelGroup()
        {
            List<Group> firstLvlGrp = new List<Group>();
            XmlNodeList allGroups = TemplateDoc.SelectNodes("/sequence/group");
            if (allGroups != null)
                foreach (XmlNode xmlNode in allGroups)
                {
                    Group grp = new Group(xmlNode.Attributes["Id"].Value, xmlNode.Attributes["name"].Value,
                        xmlNode.Attributes["description"].Value);
                    firstLvlGrp.Add(grp);
                    if (xmlNode.Attributes["nodeId"] != null)
                    {
                        grp.NodeId = xmlNode.Attributes["nodeId"].Value;  
                    }
                }
            return firstLvlGrp.ToArray();
        }


        /// <summary>
        /// Turns a step element into a Step with its action. Type and command match
        /// case-insensitively, missing parameters become empty strings, and elevated defaults to
        /// "false". A step with no action/type, of type shellexecute, or with an unrecognised
        /// registry command is built with a null action. An unknown type throws
        /// NotImplementedException, which the catch below turns into a null result, as it does any
        /// other error.
        /// </summary>
        public Step BuildStepNode(XmlNode node)
        {
            try
            {
                BaseAction baseAction = null;
                switch (node.SelectSingleNode("./action/type")?.InnerText.ToLower())
                {
                    case "registry":
                        switch (node.SelectSingleNode("./action/command")?.InnerText.ToLower())
                        {
                            case "add":
                                var keyName = node.SelectSingleNode("./action/params/keyName")?.InnerText ?? string.Empty;
                                var valueName = node.SelectSingleNode("./action/params/valueName")?.InnerText ?? string.Empty;
                                var type = node.SelectSingleNode("./action/params/type")?.InnerText ?? string.Empty;
                                var data = node.SelectSingleNode("./action/params/data")?.InnerText ?? string.Empty;
                                // The command is passed as a fixed upper-case word, whatever case
                                // the XML used.
                                baseAction = new RegistryAction("Registry", "ADD", keyName, valueName, type, data);
                                break;
                            case "deletekey":
                                var keytoDelete = node.SelectSingleNode("./action/params/keyName")?.InnerText ?? string.Empty;
                                baseAction = new RegistryAction("Registry", "DELETEKEY", keytoDelete);
                                break;
                            case "deletevalue":
                                var keyOfValuetoDelete = node.SelectSingleNode("./action/params/keyName")?.InnerText ?? string.Empty;
                                var valuetoDelete = node.SelectSingleNode("./action/params/valueName")?.InnerText ?? string.Empty;
                                baseAction = new RegistryAction("Registry", "DELETEVALUE", keyOfValuetoDelete, valuetoDelete, string.Empty, string.Empty);
                                break;
                            case "load":
                                var hiveKeyNameForLoad = node.SelectSingleNode("./action/params/keyName")?.InnerText ?? string.Empty;
                                var filename = node.SelectSingleNode("./action/params/fileName")?.InnerText ?? string.Empty;
                                // LOAD uses the four-argument form;
                                // BuildXmlActionNodeFromStepModel writes the file name back from
                                // ValueName.
                                baseAction = new RegistryAction("Registry", "LOAD", hiveKeyNameForLoad, filename);
                                break;
                            case "unload":
                                var hiveKeyNameForUnLoad = node.SelectSingleNode("./action/params/keyName")?.InnerText ?? string.Empty;
                                baseAction = new RegistryAction("Registry", "UNLOAD", hiveKeyNameForUnLoad);
                                break;
                        }
                        break;
                    case "service":
                        var serviceName = node.SelectSingleNode("./action/params/serviceName")?.InnerText ?? string.Empty;
                        var startMode = node.SelectSingleNode("./action/params/startMode")?.InnerText ?? string.Empty;
                        baseAction = new ServiceAction("Service", serviceName, startMode);
                        break;
                    case "schtasks":
                        var schtaskCmd = node.SelectSingleNode("./action/params/command")?.InnerText ?? string.Empty;
                        var taskName = node.SelectSingleNode("./action/params/taskName")?.InnerText ?? string.Empty;
                        var taskStatus = node.SelectSingleNode("./action/params/status")?.InnerText ?? string.Empty;
                        var elevated = node.SelectSingleNode("./action/params/elevated")?.InnerText ?? "false";
                        baseAction = new ScheduleAction("SchTasks", schtaskCmd, taskName, taskStatus, elevated);
                        break;
                    case "shellexecute":
                        break;
                    default:
                        if (node.SelectSingleNode("./action/type") != null)
                        {
                            // The XPath here contains spaces, which XPath ignores, so the message
                            // names the type read above.
                            throw new NotImplementedException("Action " + node.SelectSingleNode("./ action / type")?.InnerText + " not implemented");
                        }
                        break;
                }

                // Missing attributes become empty strings rather than failing the step.
                return new Step(
                    node.Attributes?["Id"]?.Value ?? string.Empty,
                    node.Attributes?["name"]?.Value ?? string.Empty,
                    node.Attributes?["description"]?.Value ?? string.Empty,
                    node.Attributes?["category"]?.Value ?? string.Empty,
                    node.Attributes?["runOnOs"]?.Value ?? string.Empty,
                    node.Attributes?["useCaseCategory"]?.Value ?? string.Empty,
                    node.Attributes?["useCaseLevel"]?.Value ?? string.Empty,
                    node.Attributes?["osReleaseId"]?.Value ?? string.Empty,
                    node.Attributes?["osEdition"]?.Value ?? string.Empty,
                    baseAction
                );
            }
            catch (Exception ex)
            {
                // A null result tells GetChildNodes to leave this step out.
                return null;
            }
        }

        /// <summary>
        /// Returns the direct child groups and steps of the group whose Id matches, in document
        /// order. An empty Id, an unmatched Id or a group with no children yields an empty array,
        /// and other child elements are ignored.
        /// </summary>
        public BaseTemplateEntity[] GetChildNodes(string Id)
        {
            List<BaseTemplateEntity> childEntities = new List<BaseTemplateEntity>();

            if (Id != string.Empty)
            {
                // The Id is inserted into the XPath without quotes, so it is compared as a number:
                // "3" matches Id="3", and so would "03". The first matching group at any depth is
                // used.
                XmlNode element = TemplateDoc.SelectSingleNode($"//group[@Id={Id}]");

                if (element?.ChildNodes == null) return childEntities.ToArray();
                foreach (XmlNode node in element.ChildNodes)
                {
                    switch (node.Name.ToLower())
                    {
                        case "group":
                            // Child groups need Id, name and description attributes. The
                            // null-conditional only covers a missing attribute collection, so a
                            // missing attribute makes .Value throw.
                            childEntities.Add(new Group(node.Attributes?["Id"].Value, node.Attributes?["name"].Value, node.Attributes?["description"].Value));
                            break;
                        case "step":
                            Step resultantStep = BuildStepNode(node);
                            if (resultantStep != null) childEntities.Add(resultantStep);
                            break;
                    }
                }
            }

            return childEntities.ToArray();
        }

        /// <summary>
        /// Builds an action element that TemplateDoc owns but that is not yet attached anywhere. It
        /// holds a type child and, depending on the kind of action, a command and a params element.
        /// The ActionType text is written as given and matched case-insensitively. It must agree
        /// with the object's class, since the as-casts below are dereferenced without a check. An
        /// unknown type yields an action that holds only its type.
        /// </summary>
        private XmlNode BuildXmlActionNodeFromStepModel(BaseAction actionParam)
        {
            // A step built without an action (shell execute, or none) keeps the action it has.
            if (actionParam == null)
                return null;

            var actionNode = TemplateDoc.CreateElement("action");

            var typeNode = TemplateDoc.CreateElement("type");
            typeNode.InnerText = actionParam.ActionType;
            actionNode.AppendChild(typeNode);

            switch (actionParam.ActionType.ToLower())
            {
                case "registry":
                    RegistryAction regAction = actionParam as RegistryAction;
                    var cmdNode = TemplateDoc.CreateElement("command");
                    cmdNode.InnerText = regAction.Command;
                    actionNode.AppendChild(cmdNode);
                    var paramNode = TemplateDoc.CreateElement("params");
                    actionNode.AppendChild(paramNode);
                    // An unrecognised command leaves the params element empty.
                    switch (regAction.Command.ToUpper())
                    {
                        case "ADD":
                            var keyName = TemplateDoc.CreateElement("keyName");
                            keyName.InnerText = regAction.KeyName;
                            paramNode.AppendChild(keyName);
                            // The value elements are written only when both ValueName and Type are
                            // non-empty. An ADD missing either one writes just the key, and its
                            // Data is dropped as well.
                            if (regAction.ValueName != "" && regAction.Type != "")
                            {
                                var valueName = TemplateDoc.CreateElement("valueName");
                                valueName.InnerText = regAction.ValueName;

                                var type = TemplateDoc.CreateElement("type");
                                type.InnerText = regAction.Type;

                                var data = TemplateDoc.CreateElement("data");
                                data.InnerText = regAction.Data;

                                paramNode.AppendChild(valueName);
                                paramNode.AppendChild(type);
                                paramNode.AppendChild(data);
                            }
                            break;
                        case "LOAD":
                            var keyNameForLoad = TemplateDoc.CreateElement("keyName");
                            keyNameForLoad.InnerText = regAction.KeyName;

                            var fileName = TemplateDoc.CreateElement("fileName");
                            fileName.InnerText = regAction.ValueName;

                            paramNode.AppendChild(keyNameForLoad);
                            paramNode.AppendChild(fileName);
                            break;

                        // UNLOAD and DELETEKEY share the key-only layout.
                        case "UNLOAD":
                        case "DELETEKEY":
                            var keyNameForUNLoad = TemplateDoc.CreateElement("keyName");
                            keyNameForUNLoad.InnerText = regAction.KeyName;

                            paramNode.AppendChild(keyNameForUNLoad);
                            break;
                        case "DELETEVALUE":
                            var keyNameOfValue = TemplateDoc.CreateElement("keyName");
                            keyNameOfValue.InnerText = regAction.KeyName;

                            var valueNameToDelete = TemplateDoc.CreateElement("valueName");
                            valueNameToDelete.InnerText = regAction.ValueName;

                            paramNode.AppendChild(keyNameOfValue);
                            paramNode.AppendChild(valueNameToDelete);
                            break;
                        default:
                            break;
                    }
                    break;
                case "service":
                    ServiceAction serviceAction = actionParam as ServiceAction;
                    var paramServNode = TemplateDoc.CreateElement("params");
                    actionNode.AppendChild(paramServNode);

                    var serviceName = TemplateDoc.CreateElement("serviceName");
                    serviceName.InnerText = serviceAction.ServiceName;
                    paramServNode.AppendChild(serviceName);


                    var startmode = TemplateDoc.CreateElement("startMode");
                    startmode.InnerText = serviceAction.StartMode;
                    paramServNode.AppendChild(startmode);
                    break;
                case "schtasks":
                    ScheduleAction schtaskAction = actionParam as ScheduleAction;
                    var commandNode = TemplateDoc.CreateElement("command");
                    commandNode.InnerText = schtaskAction.Command;
                    actionNode.AppendChild(commandNode);
                    var paramSchtaskNode = TemplateDoc.CreateElement("params");
                    actionNode.AppendChild(paramSchtaskNode);

                    var taskName = TemplateDoc.CreateElement("taskName");
                    taskName.InnerText = schtaskAction.TaskName;
                    paramSchtaskNode.AppendChild(taskName);

                    var status = TemplateDoc.CreateElement("status");
                    status.InnerText = schtaskAction.Status;
                    paramSchtaskNode.AppendChild(status);

                    var elevated = TemplateDoc.CreateElement("elevated");
                    elevated.InnerText = schtaskAction.Elevated;
                    paramSchtaskNode.AppendChild(elevated);
                    break;
                default:
                    break;
            }

            return actionNode;
        }

        /// <summary>
        /// Sets the attribute if it is present, and otherwise creates and appends it. A null step
        /// node changes nothing.
        /// </summary>
        private void UpdateSingleStep(XmlNode stepNode, string fieldName, string value)
        {
            if (stepNode?.Attributes?[fieldName] != null)
            {
                stepNode.Attributes[fieldName].Value = value;
            }
            else
            {
                var stepAttr = TemplateDoc.CreateAttribute(fieldName);
                stepAttr.Value = value;
                stepNode?.Attributes?.Append(stepAttr);
            }
        }

        /// <summary>
        /// Finds the step by numeric Id, as GetChildNodes does, rewrites its name, description,
        /// category and runOnOs attributes, then swaps its action; other attributes stay as they
        /// are. Changes go only to the in-memory TemplateDoc. An unmatched Id returns with nothing
        /// changed, while an empty Id makes the XPath invalid and that error is rethrown.
        /// </summary>
        public void UpdateStep(Step changeStep)
        {
            try
            {
                var nodeToBeReplaced = TemplateDoc.SelectSingleNode($"//step[@Id={changeStep.Id}]");
                if (nodeToBeReplaced == null) return;

                UpdateSingleStep(nodeToBeReplaced, "name", changeStep.Name);
                UpdateSingleStep(nodeToBeReplaced, "description", changeStep.Description);
                UpdateSingleStep(nodeToBeReplaced, "category", changeStep.Category);
                UpdateSingleStep(nodeToBeReplaced, "runOnOs", changeStep.RunonOS);
                UpdateStepActionType();

                void UpdateStepActionType()
                {
                    // .//action finds the first action element at any depth inside the step.
                    XmlNode existingAction = nodeToBeReplaced?.SelectSingleNode($".//action");
                    XmlNode newActionNode = BuildXmlActionNodeFromStepModel(changeStep.ActionParam);

                    if (newActionNode == null) return;
                    // The new action is appended before the old one is removed, so after an update
                    // the action sits last among the step's children.
                    nodeToBeReplaced.AppendChild(newActionNode);
                    if (existingAction != null) nodeToBeReplaced.RemoveChild(existingAction);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
