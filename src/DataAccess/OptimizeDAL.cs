namespace RalmeTec.DataAccess
{
    using RalmeTec.Model;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    public class OptimizeDAL
    {
        /*
         Struct structure to hold values for comparison
         */
        private struct Parameters
        {
            public string GroupName;
            public string Step;
            public string Desc;
            public string Category;
            public string ErrorString;
            public int ErrorCode;
            public string RecommendedState;
            public string CurrentState;
            public bool IsCollected;
            public string Result;
            public string Opterrorcode;
        }

        //Structure to be filled with values
        private static Parameters prms;

        /*
         * Filling the values to structure prms
         */
        private static void GetParametersFromParent(XmlNode child, ref Parameters prms)
        {
            switch (child.Name.ToUpper())
            {
                case "GROUP":
                    prms.GroupName = (child.Attributes?["name"] != null ? child.Attributes["name"].Value : "");
                    break;
                case "STEP":
                    // A step takes its group name from its parent element, so steps outside a
                    // group get the parent's name or "".
                    prms.GroupName = (child.ParentNode?.Attributes?["name"] != null ? child.ParentNode.Attributes["name"].Value : "");
                    prms.Step = (child.Attributes?["name"] != null ? child.Attributes["name"].Value : "");
                    prms.Desc = (child.Attributes?["description"] != null ? child.Attributes["description"].Value : "");
                    prms.Category = (child.Attributes?["category"] != null ? child.Attributes["category"].Value : "");
                    prms.ErrorString = "Setting Type : " + prms.Category;
                    break;
            }
        }

        /*
          * Filling the values to structure prms
          * Collecting custom strings
         */
        private static void GetErrorData(XmlNode errorChild, ref Parameters prms)
        {
            switch (errorChild.Name.ToUpper())
            {
                case "ERRORCODE":
                    if (errorChild.InnerText != "")
                    {
                        prms.ErrorCode = System.Convert.ToInt32(errorChild.InnerText);
                        // A non-numeric error code throws FormatException here.
                        prms.ErrorString = prms.ErrorString + "\nError Code :  " + errorChild.InnerText;
                    }
                    break;
                case "ERRORSTRING":
                    if (errorChild.InnerText != "")
                    {
                        prms.ErrorString = prms.ErrorString + "\nError String :  " + errorChild.InnerText;
                    }
                    break;
            }
        }

        /*
         * Filling the values to structure prms
         */
        private void ProcessCollection(XmlNode subchild, ref OptimizeDAL.Parameters prms)
        {
            prms.IsCollected = true;
            foreach (XmlNode childNode in subchild.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                    switch (childNode.Name.ToUpper())
                    {
                        case "EXPECTEDVALUE":
                            prms.RecommendedState = childNode.InnerText;
                            break;
                        case "ACTUALVALUE":
                            prms.CurrentState = childNode.InnerText;
                            break;
                        case "ERROR":
                            foreach (XmlNode errorChild in childNode.ChildNodes)
                            {
                                GetErrorData(errorChild, ref prms);
                            }
                            break;
                    }
            }
        }

        /*
         * Filling the optimization values to structure prms
         */
        private void ProcessOptimization(XmlNode subChild, ref OptimizeDAL.Parameters prms)
        {
            foreach (XmlNode childNode in subChild.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    switch (childNode.Name.ToUpper())
                    {
                        case "RESULT":
                            prms.Result = childNode.InnerText;
                            break;
                        case "ERRORCODE":
                            if (childNode.InnerText != "")
                            {
                                prms.Opterrorcode = childNode.InnerText;
                            }

                            break;
                        case "ERRORSTRING":
                            if (childNode.InnerText != "")
                            {
                                // An error string is appended after "|". For example, code "5"
                                // with string "Access denied" gives "5|Access denied". With no
                                // code, the value begins with "|".
                                prms.Opterrorcode += "|" + childNode.InnerText;
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the node list recursively and adds one optimization result per action node.
        /// </summary>
        /// <param name="objNodeListOptimize">Nodes to walk</param>
        /// <param name="optimizeCollectionModel">List the results are added to</param>
        public void GetOptimization(XmlNodeList objNodeListOptimize, ref List<OptimizeModel> optimizeCollectionModel)
        {
            foreach (XmlNode child in objNodeListOptimize)
            {
                // Everything an action reports is reset for each node, so an action never reports
                // the values of the previous one; the error string starts again from its step's.
                prms.RecommendedState = "N.A";
                prms.CurrentState = "N.A";
                prms.IsCollected = false;
                prms.ErrorString = "Setting Type : " + prms.Category;
                prms.ErrorCode = 0;
                prms.Result = string.Empty;
                prms.Opterrorcode = null;
                if (child.NodeType == XmlNodeType.Element)
                {
                    GetParametersFromParent(child, ref prms);
                    // Elements other than action are walked recursively, so nested groups and
                    // steps fill prms before their actions are reached.
                    if (!string.Equals(child.Name, "action", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        GetOptimization(child.ChildNodes, ref optimizeCollectionModel);
                        continue;
                    }

                    foreach (XmlNode subchild in child.ChildNodes)
                        if (subchild.NodeType == XmlNodeType.Element)
                        {
                            if (string.Equals(subchild.Name, "COLLECTION", System.StringComparison.CurrentCultureIgnoreCase))
                                ProcessCollection(subchild, ref prms);
                            else if (subchild.Name.ToUpper() == "OPTIMIZATION")
                                ProcessOptimization(subchild, ref prms);
                        }

                    // Throws a NullReferenceException if an action is reached before any step,
                    // because prms.Step is still null.
                    if (!prms.Step.Equals("Load HKCU for editing") && !prms.Step.Equals("Unload HKCU for editing"))
                    {

                        OptimizeModel value = new OptimizeModel
                        {
                            CurrentState = prms.CurrentState,
                            IsCollected = prms.IsCollected,
                            RecommendedState = prms.RecommendedState,
                            Errorstring = prms.ErrorString,
                            Errorcode = prms.ErrorCode,
                            Entity = prms.GroupName,
                            Step = prms.Step,
                            Description = prms.Desc,
                            Category = prms.Category,
                            Result = prms.Result,
                            Opterrorcode = prms.Opterrorcode
                        };
                        optimizeCollectionModel.Add(value);
                    }
                }
            }
        }
    }
}
