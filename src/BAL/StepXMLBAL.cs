/*
 * Edits the XML of a single step being built or changed; each method works on the first step,
 * action, conditions or condition element it finds. FillStepParams writes an action's parameters,
 * RemoveStep clears them, FillStepCondition sets or removes the step's condition, and
 * GetOSFilterlist turns a runOnOs value into display entries. Custom Optimization and Custom
 * RollBack data live in their own customOptimization and customRollback children of action,
 * separate from the plain action content, so editing one kind leaves the others in place. Every
 * edit is made on the document passed in, which is also returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using RalmeTec.Model;
using RalmeTec.DataAccess;
using RalmeTec.Common;

namespace RalmeTec.BAL
{
    public class StepXMLBAL
    {
        /// <summary>
        /// Writes the entries of dicActionParamValue into the target node chosen by actionType,
        /// replacing what that kind of action held before. Entries before the key "params" go
        /// straight into the target. That key writes nothing itself, and entries after it become
        /// children of a params element appended last. The split depends on the order in which the
        /// dictionary yields its entries. E.g. {Registrytype: DWORD, params: "", valueName: X}
        /// gives
        /// &lt;type&gt;DWORD&lt;/type&gt;&lt;params&gt;&lt;valueName&gt;X&lt;/valueName&gt;&lt;/params&gt;.
        /// </summary>
        public XmlDocument FillStepParams(XmlDocument xmlDocAddStep, Dictionary<string, string> dicActionParamValue, string actionType, string actionParamsType)
        {
            bool isParamsFound = false;
            XmlNode stepNode_ = null;

            // Creates the action element under the first step when the document has none, so the
            // lookups below always find one; this needs a step element to exist.
            if (xmlDocAddStep.SelectSingleNode("//action") == null)
            {
                stepNode_ = xmlDocAddStep.SelectSingleNode("//step");
                XmlNode actionNode_ = xmlDocAddStep.CreateNode(XmlNodeType.Element, "action", null);
                stepNode_.AppendChild(actionNode_);
            }

            stepNode_ = xmlDocAddStep.SelectSingleNode("//action");
            XmlNode parameterListNode = null;

            // A custom action gets a fresh empty element in place of its old one, so previous
            // custom parameters are discarded.
            if (actionType.Contains("Custom Optimization"))
            {
                XmlNode customOptimizationNode = xmlDocAddStep.SelectSingleNode("//customOptimization");
                if (customOptimizationNode != null)
                    customOptimizationNode.ParentNode.RemoveChild(customOptimizationNode);

                XmlNode actionOptimization_Node = xmlDocAddStep.CreateNode(XmlNodeType.Element, "customOptimization", null);
                stepNode_.AppendChild(actionOptimization_Node);
                parameterListNode = xmlDocAddStep.SelectSingleNode("//customOptimization");
            }
            else if (actionType.Contains("Custom RollBack"))
            {
                XmlNode customRollbackNode = xmlDocAddStep.SelectSingleNode("//customRollback");
                if (customRollbackNode != null)
                    customRollbackNode.ParentNode.RemoveChild(customRollbackNode);

                XmlNode actionRollback_Node = xmlDocAddStep.CreateNode(XmlNodeType.Element, "customRollback", null);
                stepNode_.AppendChild(actionRollback_Node);
                parameterListNode = xmlDocAddStep.SelectSingleNode("//customRollback");
            }
            else
            {
                // ChildNodes is live, so each removal shifts the indices and the scan restarts at
                // 0. E.g. with [a, customRollback, b], a goes first, then b, leaving only
                // customRollback.
                XmlNodeList removeNodeList = xmlDocAddStep.SelectSingleNode("//action").ChildNodes;
                int i = 0;
                while (i < removeNodeList.Count)
                {
                    XmlNode node = removeNodeList[i];
                    if (!(node.Name == "customRollback" || node.Name == "customOptimization"))
                    {
                        node.ParentNode.RemoveChild(node);
                        i = 0;
                    }
                    else
                        i++;
                }

                // Plain parameters are written directly under action, beside any custom children
                // kept above.
                parameterListNode = stepNode_;
            }

            XmlNode paramsNode_ = xmlDocAddStep.CreateNode(XmlNodeType.Element, "params", null);

            foreach (var item in dicActionParamValue)
            {
                if (!isParamsFound)
                {
                    if (item.Key == "params")
                    {
                        isParamsFound = true;
                    }
                    else if (item.Key == "Registrytype")
                    {
                        // The Registrytype key is stored as an element named type.
                        XmlNode typeNode_ = xmlDocAddStep.CreateNode(XmlNodeType.Element, "type", null);
                        typeNode_.InnerText = item.Value;
                        parameterListNode.AppendChild(typeNode_);
                    }

                    else if (item.Key == "messageOnly")
                    {
                        // messageOnly and skipForHku become attributes on the target. They are
                        // updated in place when already present, so they are never duplicated.
                        if (parameterListNode.Attributes["messageOnly"] != null)
                        {
                            parameterListNode.Attributes["messageOnly"].Value = item.Value;
                        }
                        else
                        {

                            XmlAttribute messageOnlyAttribute = xmlDocAddStep.CreateAttribute("messageOnly");
                            messageOnlyAttribute.Value = item.Value;
                            parameterListNode.Attributes.Append(messageOnlyAttribute);
                        }

                    }
                    else if (item.Key == "skipForHku")
                    {
                        if (parameterListNode.Attributes["skipForHku"] != null)
                        {
                            parameterListNode.Attributes["skipForHku"].Value = item.Value;
                        }
                        else
                        {
                            XmlAttribute skipAttribute = xmlDocAddStep.CreateAttribute("skipForHku");
                            skipAttribute.Value = item.Value;
                            parameterListNode.Attributes.Append(skipAttribute);
                        }
                    }
                    else
                    {
                        // Any other key becomes an element of that name, so keys must be valid XML
                        // names or CreateNode throws XmlException.
                        XmlNode node_ = xmlDocAddStep.CreateNode(XmlNodeType.Element, item.Key, null);
                        node_.InnerText = item.Value;
                        parameterListNode.AppendChild(node_);
                    }

                }
                else
                {
                    XmlNode node_ = xmlDocAddStep.CreateNode(XmlNodeType.Element, item.Key, null);
                    node_.InnerText = item.Value;

                    paramsNode_.AppendChild(node_);

                }
            }

            // The params element is appended even when no entries followed the params key, which
            // leaves it empty.
            parameterListNode.AppendChild(paramsNode_);

            return xmlDocAddStep;

        }

        /// <summary>
        /// Reads the condition kind from the "type" entry. "Never" deletes the step's conditions
        /// element, the four listed kinds rewrite the condition, and a missing type or any other
        /// value leaves the document unchanged.
        /// </summary>
        public XmlDocument FillStepCondition(XmlDocument xmlDocAddStep, Dictionary<string, string> dicConditionParams)
        {
            if (dicConditionParams.ContainsKey("type"))
            {
                switch (dicConditionParams["type"])
                {
                    case "Never":
                        RemoveConditionsNode(xmlDocAddStep);
                        break;
                    case "System environment":
                    case "Registry value":
                    case "WMI query":
                    case "Command":
                        FillConditionNode(xmlDocAddStep, dicConditionParams);

                        break;
                    default:
                        break;
                }
            }
            return xmlDocAddStep;
        }

        /// <summary>
        /// The conditions element may be found anywhere, but it is removed from the first step. It
        /// must therefore be a direct child of that step, or RemoveChild throws ArgumentException.
        /// </summary>
        private void RemoveConditionsNode(XmlDocument xmlDocAddStep)
        {
            XmlNode conditionsNode = xmlDocAddStep.SelectSingleNode(".//conditions");
            if (conditionsNode != null)
            {
                xmlDocAddStep.SelectSingleNode(".//step").RemoveChild(conditionsNode);

            }
        }

        private void FillConditionNode(XmlDocument xmlDocAddStep, Dictionary<string, string> dicConditionParams)
        {
            XmlNode conditionNode = AddConditionNode(xmlDocAddStep);

            // RemoveAll drops the condition's old children and attributes, so it holds only the
            // current entries, the type entry included, each as an element named by its key.
            conditionNode.RemoveAll(); 
            foreach (var item in dicConditionParams)
            {
                XmlNode paramsNode = conditionNode.SelectSingleNode(@".//" + item.Key);

                if (paramsNode == null)
                {
                    paramsNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, item.Key, null);
                    paramsNode.InnerText = item.Value;
                    conditionNode.AppendChild(paramsNode);
                }
                else
                {
                    paramsNode.InnerText = item.Value;
                }
            }
        }

        /// <summary>
        /// Returns the first condition element, creating the conditions element under the first
        /// step and a condition inside it as needed.
        /// </summary>
        private XmlNode AddConditionNode(XmlDocument xmlDocAddStep)
        {
            XmlNode conditionsNode = xmlDocAddStep.SelectSingleNode(".//conditions");
            if (conditionsNode == null)
            {
                XmlNode stepNode = xmlDocAddStep.SelectSingleNode(".//step");
                conditionsNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, "conditions", null);
                stepNode.AppendChild(conditionsNode);
            }

            XmlNode conditionNode = conditionsNode.SelectSingleNode(".//condition");
            if (conditionNode == null)
            {
                conditionNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, "condition", null);
                conditionsNode.AppendChild(conditionNode);
            }
            return conditionNode;
        }

        /// <summary>
        /// Clears the content for actionType: the custom element for the two custom kinds, or every
        /// other child of action for plain actions. The action element is then deleted once it has
        /// no children left. An action element must exist, or the lookups below throw
        /// NullReferenceException.
        /// </summary>
        public XmlDocument RemoveStep(XmlDocument xmlDocAddStep, string actionType)
        {
            XmlNode actionNode = xmlDocAddStep.SelectSingleNode("//action");


            if (actionType.Contains("Custom Optimization"))
            {
                XmlNode customOptimizationNode = xmlDocAddStep.SelectSingleNode("//customOptimization");
                if (customOptimizationNode != null)
                    customOptimizationNode.ParentNode.RemoveChild(customOptimizationNode);
            }
            else if (actionType.Contains("Custom RollBack"))
            {

                XmlNode customRollbackNode = xmlDocAddStep.SelectSingleNode("//customRollback");
                if (customRollbackNode != null)
                    customRollbackNode.ParentNode.RemoveChild(customRollbackNode);
            }
            else
            {
                XmlNodeList removeNodeList = xmlDocAddStep.SelectSingleNode("//action").ChildNodes;
                int i = 0;
                while (i < removeNodeList.Count)
                {
                    XmlNode node = removeNodeList[i];
                    if (!(node.Name == "customRollback" || node.Name == "customOptimization"))
                    {
                        node.ParentNode.RemoveChild(node);
                        i = 0;
                    }
                    else
                        i++;
                }
            }

            actionNode = xmlDocAddStep.SelectSingleNode("//action");
            if (!actionNode.HasChildNodes)
            {
                actionNode.ParentNode.RemoveChild(actionNode);
            }
            return xmlDocAddStep;
        }

        /// <summary>
        /// Builds display entries for a runOnOs value. Each key is "+" or "-" plus the Os.DicOS
        /// value for the token, or "+ Any Operating System" for "*", and each value is the raw
        /// token. A token missing from Os.DicOS throws KeyNotFoundException, and a repeated token
        /// throws ArgumentException on Add. E.g. "7601,-8400" gives one "+" entry for 7601 and one
        /// "-" entry for 8400.
        /// </summary>
        public Dictionary<string, string> GetOSFilterlist(string runOnOs)
        {
            Dictionary<string, string> OSFilterlist = new Dictionary<string, string>();

         //for windows
            foreach (var os in runOnOs.Split(new char[] { ',' }))
            {
                var trimmedOs = os;
                bool isNotOS = false;
                if (os.StartsWith("-"))
                {
                    isNotOS = true;
                    // Takes the text after the first '-', so "-7601" looks up "7601".
                    trimmedOs = trimmedOs.Split(new char[] { '-' })[1];
                }
                if (isNotOS)
                {
                    OSFilterlist.Add("-" + Os.DicOS[trimmedOs], os);
                }
                else if (os.Equals("*"))
                {
                    OSFilterlist.Add("+ Any Operating System", os);
                }

                else
                {
                    OSFilterlist.Add("+" + Os.DicOS[trimmedOs], os);
                }
            }

            return OSFilterlist;
        }

    }
}
