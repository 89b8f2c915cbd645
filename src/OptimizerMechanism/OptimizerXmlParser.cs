using RalmeTec.Common;
using System;
using System.Collections.Generic;
using System.Xml;

namespace RalmeTec.OptimizerMechanism
{
    /// <summary>
    /// Reads the steps of a template (or of an archived result) for the optimization engine and
    /// writes each step's result back into it. Action i is the i-th &lt;action&gt; of the
    /// document; sequence/globalVarList holds the reboot and auto-logon state.
    /// </summary>
    public class OptimizerXmlParser : IOptimizerXmlParser
    {
        private readonly XmlDocument _xmlDoc;

        public OptimizerXmlParser(XmlDocument xmlDoc)
        {
            _xmlDoc = xmlDoc ?? throw new ArgumentNullException(nameof(xmlDoc));
        }

        private XmlNodeList Actions => _xmlDoc.SelectNodes("//action");

        private XmlNode GetActionNode(int iIndx)
        {
            XmlNodeList actions = Actions;
            return iIndx >= 0 && iIndx < actions.Count ? actions[iIndx] : null;
        }

        private static string GetText(XmlNode node, string xpath, string defaultValue = "")
        {
            return node?.SelectSingleNode(xpath)?.InnerText ?? defaultValue;
        }

        private XmlNode GetGlobalVarList(bool create)
        {
            XmlNode globalVarList = _xmlDoc.SelectSingleNode("//sequence/" + GlobalVarList.globalVarList);
            XmlNode sequence = _xmlDoc.SelectSingleNode("//sequence");
            if (globalVarList == null && create && sequence != null)
            {
                globalVarList = sequence.AppendChild(_xmlDoc.CreateElement(GlobalVarList.globalVarList.ToString()));
            }
            return globalVarList;
        }

        public int GetTotalActionCount()
        {
            return Actions.Count;
        }

        public void Save(string strXmlPath)
        {
            _xmlDoc.Save(strXmlPath);
        }

        public XmlDocument GetOptimizeTemplateDoc()
        {
            return _xmlDoc;
        }

        /// <summary>
        /// Builds the parameters of action i: the command, every element and attribute of its
        /// params (a registry value's type as "datatype"), the step's isRebootRequired and
        /// timeOut, and the value collected before optimization. A rollback uses the step's
        /// customRollback when it has one; an optimization uses its customOptimization when only
        /// that one's condition was met at analysis.
        /// </summary>
        public bool GetAction(int iIndx, out ActionType actType, bool bRollback, out Dictionary<string, string> argList, out XmlNode actionNode)
        {
            actType = ActionType.optimization;
            argList = new Dictionary<string, string>();
            actionNode = GetActionNode(iIndx);
            if (actionNode == null)
            {
                return false;
            }

            XmlNode source = actionNode;
            string customAction = string.Empty;
            XmlNode customRollback = actionNode.SelectSingleNode("./" + ActionType.customRollback);
            XmlNode customOptimization = actionNode.SelectSingleNode("./" + ActionType.customOptimization);
            if (bRollback && customRollback != null)
            {
                source = customRollback;
            }
            else if (!bRollback && customOptimization != null
                     && GetText(actionNode, "./collection/meetCondition") != string.Empty
                     && GetText(customOptimization, "./collection/meetCondition", null) == string.Empty)
            {
                source = customOptimization;
            }
            if (source != actionNode)
            {
                customAction = source.Name;
                actionNode = source;
            }

            if (!Enum.TryParse(GetText(source, "./type"), true, out actType) || actType < ActionType.Registry)
            {
                return false;
            }

            XmlNode stepNode = GetStepNode(iIndx);
            argList[RegistryParams.command.ToString()] = GetText(source, "./command");
            argList[RegistryParams.valueName.ToString()] = string.Empty;
            argList[RegistryParams.data.ToString()] = string.Empty;
            argList[RegistryParams.datatype.ToString()] = string.Empty;
            argList[RegistryParams.skipForHku.ToString()] = bool.FalseString;
            argList[SchTasksParams.elevated.ToString()] = bool.FalseString;
            argList[AttributeName.isRebootRequired.ToString()] = IsRebootRequired(iIndx).ToString();
            argList[ShellExecuteParams.timeOut.ToString()] = CommonHelper.GetXmlNodeAttr(stepNode, ShellExecuteParams.timeOut.ToString());
            argList[ActionType.customAction.ToString()] = customAction;

            XmlNode paramsNode = source.SelectSingleNode("./params");
            if (paramsNode != null)
            {
                foreach (XmlAttribute attribute in paramsNode.Attributes)
                {
                    argList[attribute.Name] = attribute.Value;
                }
                foreach (XmlNode param in paramsNode.ChildNodes)
                {
                    if (param.NodeType == XmlNodeType.Element)
                    {
                        string name = actType == ActionType.Registry && param.Name == RegistryParams.type.ToString()
                            ? RegistryParams.datatype.ToString()
                            : param.Name;
                        argList[name] = param.InnerText;
                    }
                }
            }

            // The state found at analysis, which a rollback puts back.
            XmlNode collection = GetActionNode(iIndx).SelectSingleNode("./collection");
            argList[Result.actualValue.ToString()] = GetText(collection, "./actualValue");
            argList[Result.collectionErrorCode.ToString()] = GetText(collection, "./error/errorCode");
            return true;
        }

        /// <summary>
        /// Replaces the action's &lt;optimization&gt; or &lt;rollback&gt; element with the
        /// result, error code and error text.
        /// </summary>
        public bool SetActionResult(int iIndx, string strRootNodeName, Dictionary<string, string> dctResultList)
        {
            XmlNode actionNode = GetActionNode(iIndx);
            if (actionNode == null || dctResultList == null)
            {
                return false;
            }

            XmlNode previous = actionNode.SelectSingleNode("./" + strRootNodeName);
            if (previous != null)
            {
                actionNode.RemoveChild(previous);
            }
            XmlNode resultNode = actionNode.AppendChild(_xmlDoc.CreateElement(strRootNodeName));
            foreach (KeyValuePair<string, string> result in dctResultList)
            {
                resultNode.AppendChild(_xmlDoc.CreateElement(result.Key)).InnerText = result.Value;
            }
            return true;
        }

        /// <summary>
        /// The action after the one that required the last reboot, or 0 for a new run; the
        /// recorded index is removed.
        /// </summary>
        public int GetNewActionIndexAndRemoveLast()
        {
            XmlNode lastRebootId = GetGlobalVarList(false)?.SelectSingleNode("./" + GlobalVarList.lastRebootId);
            if (lastRebootId == null)
            {
                return 0;
            }
            lastRebootId.ParentNode.RemoveChild(lastRebootId);
            return int.TryParse(lastRebootId.InnerText, out int index) ? index + 1 : 0;
        }

        public bool SetLastRebootIdIfRequired(int iIndx)
        {
            if (!IsRebootRequired(iIndx))
            {
                return false;
            }
            XmlNode globalVarList = GetGlobalVarList(true);
            if (globalVarList == null)
            {
                return false;
            }
            XmlNode lastRebootId = globalVarList.SelectSingleNode("./" + GlobalVarList.lastRebootId)
                                   ?? globalVarList.AppendChild(_xmlDoc.CreateElement(GlobalVarList.lastRebootId.ToString()));
            lastRebootId.InnerText = iIndx.ToString();
            return true;
        }

        /// <summary>
        /// True when analysis found the expected value already in place, ignoring case, without a
        /// collection error. Steps with nothing to compare ("N.A", such as commands) always run. A service's actual value also holds its state ("Disabled , Stopped"):
        /// only the part before the comma is compared.
        /// </summary>
        public bool CompareActualExpected(int iActIndx)
        {
            XmlNode actionNode = GetActionNode(iActIndx);
            XmlNode collection = actionNode?.SelectSingleNode("./collection");
            if (collection == null || GetText(collection, "./error/errorCode") != string.Empty)
            {
                return false;
            }
            string expected = GetText(collection, "./expectedValue");
            string actual = GetText(collection, "./actualValue");
            if (GetText(actionNode, "./type").Equals(ActionType.Service.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                actual = actual.Split(',')[0].Trim();
            }
            return expected != string.Empty && expected != "N.A" && actual.Equals(expected, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only steps whose optimization succeeded are rolled back.
        /// </summary>
        public bool IsRollbackValid(int iActIndx)
        {
            return GetText(GetActionNode(iActIndx), "./" + ActionType.optimization + "/" + Result.result)
                .Equals(ResultValue.SUCCESS.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        private XmlNode GetStepNode(int iIndx)
        {
            return GetActionNode(iIndx)?.ParentNode;
        }

        public string GetStepNameOfAction(int iIndx)
        {
            return CommonHelper.GetXmlNodeAttr(GetStepNode(iIndx), AttributeName.name.ToString());
        }

        public string GetLocalStepNameOfAction(int iIndx)
        {
            string localName = CommonHelper.GetXmlNodeAttr(GetStepNode(iIndx), "localName");
            return localName != string.Empty ? localName : GetStepNameOfAction(iIndx);
        }

        public bool IsDefaultLoginEntry(out string userName, out string password)
        {
            XmlNode globalVarList = GetGlobalVarList(false);
            userName = GetText(globalVarList, "./" + GlobalVarList.alUserName);
            password = GetText(globalVarList, "./" + GlobalVarList.alPassword);
            bool.TryParse(GetText(globalVarList, "./" + GlobalVarList.autoLogin), out bool autoLogin);
            return autoLogin;
        }

        public bool IsRebootRequired(int iIndx)
        {
            bool.TryParse(CommonHelper.GetXmlNodeAttr(GetStepNode(iIndx), AttributeName.isRebootRequired.ToString()), out bool required);
            return required;
        }
    }
}
