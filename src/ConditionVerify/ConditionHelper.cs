using System;
using System.Xml;

namespace RalmeTec.ConditionVerify
{
    /// <summary>
    /// Decides whether an action runs by checking the conditions stored next to it in the template
    /// XML.
    /// </summary>
    public class ConditionHelper : IConditionHelper
    {
        private readonly IConditionVerifyFactory _factory;

        /// <summary>
        /// Constructor for ConditionHelper class
        /// </summary>
        public ConditionHelper(IConditionVerifyFactory factory)
        {
            // The factory is required because every verifier is created through it.
            _factory = factory ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Check the condition node and determine whether need to execute this action
        /// </summary>
        /// <param name="actionNode">action Node</param>
        /// <returns>Return True or False according to the calculated result</returns>
        public bool MeetCondition(XmlNode actionNode)
        {
            // Conditions are searched anywhere under the action's parent node. If there is no
            // conditions element, the action always runs.
            var conditionNodeList = actionNode.ParentNode?.SelectSingleNode(".//conditions")?.SelectNodes(".//condition");
            if (conditionNodeList == null)
            {
                return true;
            }

            // Conditions are combined with AND: the first one that fails returns false, and later
            // ones are not evaluated.
            foreach (XmlNode node in conditionNodeList)
            {
                //Verify the condition type such as "Command, Registry value, System environment, WMI Query"
                var conditionTypeNode = node.SelectSingleNode("./type");
                // A condition missing its type, query, key, operator or value is skipped, which
                // counts as met.
                if (conditionTypeNode == null)
                {
                    continue;
                }

                //Condition type value, such as "WMI query"
                var conditionType = conditionTypeNode.InnerText;

                //If the type is WMI Query "SELECT Manufacturer,Model FROM Win32_ComputerSystem",get the query value and operator
                if (conditionType.Equals("WMI query"))
                {
                    var valueNode = node.SelectSingleNode("./query");
                    if (valueNode == null)
                    {
                        continue;
                    }

                    var wql = valueNode.InnerText;
                    var operatorNode = node.SelectSingleNode("./operator");
                    if (operatorNode == null)
                    {
                        continue;
                    }

                    var strOperator = operatorNode.InnerText;

                    var wqlVerify = _factory.CreateWMIQueryVerify();
                    // A WMI check uses only the query and the operator. The value argument is
                    // passed as empty.
                    if (!wqlVerify.Verify(wql, strOperator, string.Empty))
                    {
                        return false;
                    }
                }
                else
                {
                    //If the Type is “Command”, the value can be a CMD command. The task will be executed only when the output of the CMD command meets the condition.
                    //If the Type is system environment, the value can be an environment name. Task will be executed only when the value of the environment variable meets the condition.
                    //If the Type is registry value, the value should be a registry name. Task will be executed only when the value of the registry meets the condition.
                    var keyNode = node.SelectSingleNode("./key");
                    if (keyNode == null)
                    {
                        continue;
                    }

                    var key = keyNode.InnerText;

                    var operatorNode = node.SelectSingleNode("./operator");
                    if (operatorNode == null)
                    {
                        continue;
                    }

                    var strOperator = operatorNode.InnerText;

                    var valueNode = node.SelectSingleNode("./value");
                    if (valueNode == null)
                    {
                        continue;
                    }

                    var value = valueNode.InnerText;

                    AbstractConditionVerify conditionVerify = null;
                    // An unrecognised type leaves conditionVerify null, so that condition passes.
                    switch (conditionType)
                    {
                        case "Command":
                            conditionVerify = _factory.CreateCommandVerify();
                            break;
                        case "Registry value":
                            conditionVerify = _factory.CreateRegistryVerify();
                            break;
                        case "System environment":
                            conditionVerify = _factory.CreateSystemEnvVerify();
                            break;
                    }

                    if (conditionVerify != null && !conditionVerify.Verify(key, strOperator, value))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
