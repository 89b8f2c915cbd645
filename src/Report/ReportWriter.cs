/*
 * Builds an HTML report from one of three embedded templates, picked by report type, and fills it
 * in. Set puts HTML-encoded text in place of each "#{key}" placeholder. The Set*Details methods
 * build table rows and put them in place of the block between the EXAMPLE_START and EXAMPLE_END
 * markers. The rows come from a collection of analysis items, or from an XML document whose group
 * elements hold step children, read as analysis values, optimization results or template step
 * details. Each row builder writes a clickable category header per group, stripes alternate rows,
 * and takes its severity class and icon from GetStatusInfo. Because the markers are consumed, only
 * one Set*Details call works per writer, and WriteTo then saves the text.
 */
using RalmeTec.Model;
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Forms;
#nullable disable

namespace RalmeTec.Report
{
    /// <summary>
    /// Thin wrapper over a Template: every public method either edits the template text in place or
    /// writes it out, so the text accumulates all earlier Set and Set*Details calls.
    /// </summary>
    public class ReportWriter
    {
        /// <summary>
        /// Holds the template text for this writer's whole life; it is mutated by each Replace and
        /// read once by WriteTo.
        /// </summary>
        private Template tmpl;

        /// <summary>
        /// The report type chooses which embedded template text is loaded; the choice cannot be
        /// changed later on this writer.
        /// </summary>
        public ReportWriter(ReportType type)
        {
            // create the template
            tmpl = new Template(type);
        }

        /// <summary>
        /// Throws ArgumentException when the template has no "#{key}" placeholder, because
        /// Template.Replace treats an unchanged text as a missing key.
        /// </summary>
        public void Set(string key, string actual)
        {
            // replace in the template, as text
            tmpl.Replace(key, WebUtility.HtmlEncode(actual));
        }

        /// <summary>
        /// Turns the analysis items into table rows, one header per run of items with the same
        /// Entity, and checks each item's actual value against its expected value. Items are
        /// grouped only while consecutive, so the collection should already be ordered by Entity;
        /// an entity that appears in two separate runs gets two headers.
        /// </summary>
        public void SetAnalysisDetails(ObservableCollection<AnalyzeCollectionModel> collection)
        {   
            // All rows are gathered here and inserted in one Replace at the end, so the template
            // is touched once, even for an empty collection.
            StringBuilder rows = new StringBuilder();
            string entity = String.Empty;
            // Position of the current row within its entity, used only for striping; it restarts
            // at zero with each new header.
            int cntPerEntity = 0;
            for (int index = 0; index < collection.Count; index++)
            {
                AnalyzeCollectionModel analyzeCollectionModel = collection[index];
                // String.Empty doubles as "no entity seen yet", so the first item always opens a
                // header.
                if (entity == String.Empty || 
                    !entity.Equals(analyzeCollectionModel.Entity))
                {
                    entity = analyzeCollectionModel.Entity;

                    // append category as groups
                    rows.AppendLine("<tr class='category_header' onclick='javascript:toggleGroup(this)'>" +
                                    "<td colspan='10'>" +
                                    "<div class='expand'></div>" +
                                    WebUtility.HtmlEncode(entity) + "</td></tr>");
                    // reset entity count
                    cntPerEntity = 0;
                }

                // A matching value forces severity 0 whatever the category. For example, category
                // "mandatory" with actual "Enabled" and expected "enabled" matches ignoring case,
                // so the OK icon and class "sev0" are used. With expected "Disabled" it gives
                // severity 3 and the Mandatory icon.
                GetStatusInfo(analyzeCollectionModel.Category, 
                              MatchExpected(analyzeCollectionModel.ActualValue, 
                                            analyzeCollectionModel.ExpectedValue), 
                                            out int severity, out string statusIcon);

                // The class is "sev" plus 0 to 3, for example "sev2" for a recommended item that
                // does not match.
                string rowClass = "sev" + severity;

                // enable zebra-striping in report categories
                if (cntPerEntity++ % 2 == 0)
                {
                    // The counter is tested before it is incremented, so rows 0, 2 and 4 of each
                    // entity get "even" and rows 1, 3 and 5 do not.
                    rowClass += " even";
                }

                // Cell order must match the columns of the analysis template: status, step,
                // description, expected, actual. Values are inserted HTML-encoded, as text.
                rows.AppendFormat("<tr class='{0}'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td></tr>\n",
                        rowClass,
                        statusIcon,
                        WebUtility.HtmlEncode(analyzeCollectionModel.Step),
                        WebUtility.HtmlEncode(analyzeCollectionModel.Description),
                        WebUtility.HtmlEncode(analyzeCollectionModel.ExpectedValue),
                        WebUtility.HtmlEncode(analyzeCollectionModel.ActualValue));                   
            }

            // Everything from the start marker through the end marker, markers included, is
            // replaced by the rows. An empty collection simply removes the example block.
            tmpl.Replace("<!--EXAMPLE_START-->", "<!--EXAMPLE_END-->", rows.ToString());
        }

        /// <summary>
        /// Copies the actual and expected values from step/action/collection into the ref
        /// arguments. Any missing node along that path leaves both arguments as the caller set
        /// them, which is string.Empty at every call site.
        /// </summary>
        private static void ParseAnalysisStepNode(System.Xml.XmlNode stepNode,
                                                   ref string strExpectedValue,
                                                   ref string strActualValue)
        {
            // A null step is accepted and changes nothing.
            if (stepNode != null)
            {
                // retrieve the action node
                System.Xml.XmlNode actionNode = stepNode.SelectSingleNode("./action");

                if (actionNode != null)
                {
                    // retrieve the collection node
                    System.Xml.XmlNode collectionNode = actionNode.SelectSingleNode("./collection");

                    if (collectionNode != null)
                    {
                        // get the actual value on user's machine
                        System.Xml.XmlNode actualNode = collectionNode.SelectSingleNode("./actualValue");
                        if (actualNode != null)
                        {
                            // InnerText joins the text of all descendants, so a value with child
                            // markup is flattened to plain text.
                            strActualValue = actualNode.InnerText;
                        }

                        // get the optimal value
                        System.Xml.XmlNode expectedNode = collectionNode.SelectSingleNode("./expectedValue");
                        if (expectedNode != null)
                        {
                            strExpectedValue = expectedNode.InnerText;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes two rows per shown step: a visible row with result, status icon, name,
        /// description, expected and actual, followed by a hidden err_tr row carrying the error
        /// code and error string. A null document yields no rows, but the example block is still
        /// replaced.
        /// </summary>
        public void SetOptimizationResultDetails(System.Xml.XmlDocument xmlDoc)
        {
            StringBuilder rows = new StringBuilder();
            string category;

            if (xmlDoc != null)
            {
                // "//group" finds group elements at any depth in the document, while "step" below
                // selects only direct children of each group.
                System.Xml.XmlNodeList groupNodes = xmlDoc.SelectNodes("//group");
                if (groupNodes != null)
                {
                    foreach (System.Xml.XmlNode groupNode in groupNodes)
                    {
                        System.Xml.XmlNodeList stepNodes = groupNode.SelectNodes("step");

                        // A group without step children writes no header at all, so empty groups
                        // vanish from the report.
                        if (stepNodes != null && stepNodes.Count > 0)
                        {
                            // extract the group name
                            string strGroupName = string.Empty;

                            // A group without a name attribute still gets a header, with an empty
                            // label.
                            if (groupNode.Attributes?["name"] != null)
                            {
                                strGroupName = groupNode.Attributes["name"].Value;
                            }

                            // append group name as a category
                            rows.AppendLine("<tr class='category_header' onclick='javascript:toggleGroup(this)'>" +
                                            "<td colspan='10'>" +
                                            "<div class='expand'></div>" +
                                            WebUtility.HtmlEncode(strGroupName) + "</td></tr>");
                            // reset steo number
                            int sequenceIndex = 0;
                            // sequenceIndex is incremented only inside the HKCU filter below, so
                            // skipped steps do not affect the striping here.
                            foreach (System.Xml.XmlNode stepNode in stepNodes)
                            {
                                if (stepNode != null)
                                {
                                    // match is passed as false, so severity comes from the
                                    // category attribute alone. The out variable named category
                                    // receives the icon markup, not the category text.
                                    GetStatusInfo(
                                        RalmeTec.Common.CommonHelper.GetXmlNodeAttr(stepNode, "category"),
                                        false,
                                        out int severity,
                                        out category);

                                    //retrive step name
                                    string stepName = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(stepNode, "name");

                                    // skip loading template file
                                    if (!stepName.Equals("Load HKCU for editing") &&
                                        !stepName.Equals("Unload HKCU for editing"))
                                    {
                                        // retrieve the step description
                                        string description = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(stepNode, "description");

                                        // These three strings are null when any of action,
                                        // optimization or the target element is missing, because
                                        // each lookup is null-conditional.
                                        string result;
                                        string errorCode;
                                        string errorString;

                                        try
                                        {
                                            // A missing element produces null, not an exception. A
                                            // null result then prints as an empty status cell,
                                            // since AppendFormat writes null arguments as empty
                                            // text.
                                            result = stepNode.SelectSingleNode("action")?.SelectSingleNode("optimization")?.SelectSingleNode("result")?.InnerText;
                                            errorCode = stepNode.SelectSingleNode("action")?.SelectSingleNode("optimization")?.SelectSingleNode("errorCode")?.InnerText;
                                            errorString = stepNode.SelectSingleNode("action")?.SelectSingleNode("optimization")?.SelectSingleNode("errorString")?.InnerText;
                                        }
                                        catch (Exception)
                                        {
                                            // Used only when a lookup throws: the status shows
                                            // "N/A" and the hidden error row reads ": ".
                                            result = "N/A";
                                            errorCode = "";
                                            errorString = "";
                                        }

                                        // Same class scheme as the other builders: "sev" plus
                                        // severity, plus " even" on the first, third and later
                                        // odd-numbered rows shown in the group.
                                        string rowClass = "sev" + severity;
                                        // enable zebra-striping in report categories
                                        if (sequenceIndex++ % 2 == 0)
                                        {
                                            rowClass += " even";
                                        }

                                        // Optimization results reuse the analysis path
                                        // step/action/collection to fill the expected and actual
                                        // columns.
                                        string strActualValue = string.Empty;
                                        string strExpectedValue = string.Empty;
                                        ParseAnalysisStepNode(stepNode,
                                                               ref strExpectedValue,
                                                               ref strActualValue);

                                        // Only an exact, case-sensitive "FAILED" becomes a link. Its
                                        // onclick shows the hidden err_tr row that follows it,
                                        // which holds "errorCode: errorString".
                                        if (result != null && result.Equals("FAILED"))
                                        {
                                            // result goes into the row without HTML encoding,
                                            // which is what lets this anchor render as a link.
                                            // Every other value except the icon is encoded.
                                            result = "<a href='javascript: void(0)' onclick='toggleErrInfo(this)'>FAILED</a>";
                                        }
                                        // The hidden err_tr row is written for every step, failed
                                        // or not. When errorCode and errorString are null,
                                        // HtmlEncode returns them unchanged and the row reads ":
                                        // ".
                                        rows.AppendFormat("<tr class='{0}'>" +
                                            "<td>{1}</td>" +
                                            "<td>{2}</td>" +
                                            "<td>{3}</td>" +
                                            "<td>{4}</td>" +
                                            "<td>{5}</td>" +
                                            "<td>{6}</td>" +
                                            "</tr>\n" +
                                            "<tr class='err_tr' style='display: none'>" +
                                            "<td colspan='10'>{7}: {8}</td>" +
                                            "</tr>",
                                            rowClass,
                                            result,
                                            category,
                                            WebUtility.HtmlEncode(stepName),
                                            WebUtility.HtmlEncode(description),
                                            WebUtility.HtmlEncode(strExpectedValue),
                                            WebUtility.HtmlEncode(strActualValue),
                                            WebUtility.HtmlEncode(errorCode),
                                            WebUtility.HtmlEncode(errorString));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Consumes the markers, so calling another Set*Details method on this writer
            // afterwards throws for a missing start tag.
            tmpl.Replace("<!--EXAMPLE_START-->", "<!--EXAMPLE_END-->", rows.ToString());
        }

        /// <summary>
        /// XML form of the analysis report: one header per named group, then one five-cell row per
        /// step with icon, name, description, expected and actual. Severity here never depends on a
        /// value match, so actual and expected are shown but not compared.
        /// </summary>
        public void SetAnalysisDetails(System.Xml.XmlDocument xmlDoc)
        {
            StringBuilder rows = new StringBuilder();
            string category;

            if (xmlDoc != null)
            {
                System.Xml.XmlNodeList groupNodes = xmlDoc.SelectNodes("//group");

                foreach (System.Xml.XmlNode groupNode in groupNodes)
                {
                    System.Xml.XmlNodeList stepNodes = groupNode.SelectNodes("step");

                    int sequenceIndex = 0;
                    // Groups without direct step children produce no header.
                    if (stepNodes.Count > 0)
                    {
                        // extract the group name
                        string strGroupName = string.Empty;

                        // Unlike the optimization builder, Attributes is read without a null
                        // check. For an element node it is an attribute collection, possibly
                        // empty, and the indexer yields null for a missing name.
                        if (groupNode.Attributes["name"] != null)
                        {
                            strGroupName = groupNode.Attributes["name"].Value;
                        }

                        // append group name as a category
                        rows.AppendLine("<tr class='category_header' onclick='javascript:toggleGroup(this)'>" +
                                        "<td colspan='10'>" +
                                        "<div class='expand'></div>" +
                                        WebUtility.HtmlEncode(strGroupName) + "</td></tr>");
                        // reset steo number
                        sequenceIndex = 0;      // append steps in this group

                        foreach (System.Xml.XmlNode stepNode in stepNodes)
                        {
                            if (stepNode != null)
                            {
                                // Category text picks the icon: exactly "mandatory", "recommended"
                                // or "optional" give severities 3, 2 and 1. Any other value,
                                // including different casing, gives 0 and the OK icon.
                                GetStatusInfo(
                                    RalmeTec.Common.CommonHelper.GetXmlNodeAttr(stepNode, "category"),
                                    false,
                                    out int severity,
                                    out category);

                                //retrive step name
                                string stepName = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(stepNode, "name");

                                // retrieve the step description
                                string description = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(stepNode, "description");

                                string rowClass = "sev" + severity;
                                // enable zebra-striping in report categories
                                if (sequenceIndex++ % 2 == 0)
                                {
                                    // sequenceIndex has already advanced at this point, before the
                                    // HKCU name filter below, so a skipped Load/Unload step still
                                    // uses a stripe position. For steps A, Load, B, both A and B
                                    // get "even".
                                    rowClass += " even";
                                }

                                // actual and expected value
                                string strActualValue = string.Empty;
                                string strExpectedValue = string.Empty;
                                // Values are parsed even for steps that the filter below drops.
                                ParseAnalysisStepNode(stepNode,
                                                       ref strExpectedValue,
                                                       ref strActualValue);
                                // filtering the loading template
                                if (!stepName.Equals("Load HKCU for editing") &&
                                    !stepName.Equals("Unload HKCU for editing"))
                                {
                                    // The icon markup is written unencoded; the step texts are
                                    // HTML-encoded.
                                    rows.AppendFormat("<tr class='{0}'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td></tr>\n",
                                        rowClass,
                                        category,
                                        WebUtility.HtmlEncode(stepName),
                                        WebUtility.HtmlEncode(description),
                                        WebUtility.HtmlEncode(strExpectedValue),
                                        WebUtility.HtmlEncode(strActualValue));
                                }
                            }   
                        }
                    }
                }
            }

            // As with the other builders, an empty or null document still removes the example
            // block.
            tmpl.Replace("<!--EXAMPLE_START-->", "<!--EXAMPLE_END-->", rows.ToString());
        }

        /// <summary>
        /// Builds the expected result and the multi-line details text for a template step from its
        /// action. Only action/type may set strExpectedResult. The customOptimization and
        /// customRollback sections each add a heading and their own type details to strDetails, but
        /// their expected result goes into a local that is then dropped.
        /// </summary>
        private static void ParseStepNode(System.Xml.XmlNode stepNode,
                                           ref string strExpectedResult,
                                           ref string strDetails)
        {
            if (stepNode != null)
            {
                // retrieve the 'action' node
                System.Xml.XmlNode actionNode = stepNode.SelectSingleNode("./action");

                if (actionNode != null)
                {
                    // retrieve the 'type' node
                    ParseTypeNode(actionNode.SelectSingleNode("./type"), ref strExpectedResult, ref strDetails);

                    // extract the details of the 'customOptimization' node
                    System.Xml.XmlNode customOpNode = actionNode.SelectSingleNode("./customOptimization");
                    // Details are appended in a fixed order: the main action first, then the
                    // custom optimization section, then the custom rollback section.
                    if (customOpNode != null)
                    {
                        strDetails += "=== Custom Optimization ===" + "\n";
                        // retrieve the 'type' node
                        string customExpectedResult = string.Empty;
                        // A throwaway expected result is passed so that this section cannot
                        // overwrite the main action's value.
                        ParseTypeNode(customOpNode.SelectSingleNode("./type"), ref customExpectedResult, ref strDetails);
                    }

                    // extract the details of the 'customRollback' node
                    System.Xml.XmlNode customRBNode = actionNode.SelectSingleNode("./customRollback");
                    if (customRBNode != null)
                    {
                        strDetails += "=== Custom Rollback ===" + "\n";
                        // retrieve the 'type' node
                        string customExpectedResult = string.Empty;
                        // Same pattern for rollback: its params and command are read beside this
                        // type node, inside customRollback.
                        ParseTypeNode(customRBNode.SelectSingleNode("./type"), ref customExpectedResult, ref strDetails);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the operation type text and then the params and command elements that are siblings
        /// of the type node. It appends "Label: value" lines to strDetails and may set
        /// strExpectedResult. For example, registry with command "add", keyName K, valueName V,
        /// type T and data 1 appends Operation, Command, Key Name, Value, Type and Data lines, and
        /// sets the expected result to "1".
        /// </summary>
        private static void ParseTypeNode(System.Xml.XmlNode typeNode,
                                           ref string strExpectedResult,
                                           ref string strDetails)
        {
            // A null type node adds nothing and leaves both ref strings as they were.
            if (typeNode != null)
            {
                // retrieve the parent 'action' or 'customOptimatizaiton' or 'customRollback'
                System.Xml.XmlNode typeParentNode = typeNode.ParentNode;

                // params and command are looked up under the parent, that is the action,
                // customOptimization or customRollback element, not under the type node itself.
                if (typeParentNode != null)
                {
                    // append type info
                    if (!string.IsNullOrEmpty(typeNode.InnerText))
                    {
                        // Type text is matched ignoring case below, but it is printed here as
                        // written.
                        strDetails += string.Format("Operation: {0}\n", typeNode.InnerText);
                    }

                    // parse the document tree according to specific operation type
                    switch (typeNode.InnerText.ToLower())
                    {
                        // registry operation
                        case "registry":
                            {
                                // These collect the registry params. When a param name repeats,
                                // the last one wins, because each match overwrites.
                                string strKeyName = string.Empty;
                                string strValueName = string.Empty;
                                string strType = string.Empty;
                                string strData = string.Empty;

                                // retrieve params info
                                System.Xml.XmlNode paramNode = typeParentNode.SelectSingleNode("./params");
                                // Without params the registry fields stay empty, and the command
                                // cases below then print only what is present.
                                if (paramNode != null)
                                {
                                    System.Xml.XmlNodeList paramChildNodes = paramNode.ChildNodes;
                                    if (paramChildNodes != null)
                                    {
                                        foreach (System.Xml.XmlNode pNode in paramChildNodes)
                                        {
                                            switch (pNode.Name.ToLower())
                                            {
                                                case "keyname":
                                                    strKeyName = pNode.InnerText;
                                                    break;
                                                // valueName and fileName share one variable. Under
                                                // load, unload and deletevalue it is labelled "File
                                                // Name"; under add it is labelled "Value".
                                                case "valuename":
                                                case "filename":
                                                    strValueName = pNode.InnerText;
                                                    break;
                                                case "type":
                                                    strType = pNode.InnerText;
                                                    break;
                                                case "data":
                                                    strData = pNode.InnerText;
                                                    break;
                                            }
                                        }
                                    }
                                }

                                // retrieve command info
                                System.Xml.XmlNode commandNode = typeParentNode.SelectSingleNode("./command");
                                // Without a command node a registry step shows only its Operation
                                // line and leaves the expected result unchanged.
                                if (commandNode != null)
                                {
                                    // append command info
                                    if (!string.IsNullOrEmpty(commandNode.InnerText))
                                    {
                                        strDetails += string.Format("Command: {0}\n", commandNode.InnerText);
                                    }

                                    // load, unload
                                    // add
                                    // deletekey
                                    // deletevalue
                                    switch (commandNode.InnerText.ToLower())
                                    {
                                        // These commands have no expected data, so the expected
                                        // result becomes "N.A". They print Key Name and File Name
                                        // with no space after the colon, unlike the other cases.
                                        case "load":
                                        case "unload":
                                        case "deletevalue":
                                            strExpectedResult = "N.A";
                                            if (!string.IsNullOrEmpty(strKeyName))
                                            {
                                                strDetails += string.Format("Key Name:{0}\n", strKeyName);
                                            }
                                            if (!string.IsNullOrEmpty(strValueName))
                                            {
                                                strDetails += string.Format("File Name:{0}\n", strValueName);
                                            }
                                            break;

                                        // Only add carries an expected value: the data param.
                                        // Empty data sets the expected result to an empty string.
                                        case "add":
                                            strExpectedResult = strData;
                                            if (!string.IsNullOrEmpty(strKeyName))
                                            {
                                                strDetails += string.Format("Key Name: {0}\n", strKeyName);
                                            }
                                            if (!string.IsNullOrEmpty(strValueName))
                                            {
                                                strDetails += string.Format("Value: {0}\n", strValueName);
                                            }
                                            if (!string.IsNullOrEmpty(strType))
                                            {
                                                strDetails += string.Format("Type: {0}\n", strType);
                                            }
                                            if (!string.IsNullOrEmpty(strData))
                                            {
                                                strDetails += string.Format("Data: {0}\n", strData);
                                            }
                                            break;

                                        // deletekey reports only the key, even when a value name
                                        // was given.
                                        case "deletekey":
                                            strExpectedResult = "N.A";
                                            if (!string.IsNullOrEmpty(strKeyName))
                                            {
                                                strDetails += string.Format("Key Name: {0}\n", strKeyName);
                                            }
                                            break;
                                    }
                                }
                            }
                            break;

                        // service operation
                        case "service":
                            {
                                // A service step's expected result becomes the start mode only
                                // when one is present; otherwise it keeps its earlier value.
                                System.Xml.XmlNode paramNode = typeParentNode.SelectSingleNode("./params");
                                if (paramNode != null)
                                {
                                    System.Xml.XmlNodeList paramChildNodes = paramNode.ChildNodes;
                                    if (paramChildNodes != null)
                                    {
                                        string strServiceName = string.Empty;
                                        string strStartMode = string.Empty;
                                        foreach (System.Xml.XmlNode pNode in paramChildNodes)
                                        {
                                            switch (pNode.Name.ToLower())
                                            {
                                                case "servicename":
                                                    strServiceName = pNode.InnerText;
                                                    break;
                                                case "startmode":
                                                    strStartMode = pNode.InnerText;
                                                    break;
                                            }
                                        }

                                        // append param info
                                        if (!string.IsNullOrEmpty(strServiceName))
                                        {
                                            strDetails += string.Format("Service Name: {0}\n", strServiceName);
                                        }
                                        if (!string.IsNullOrEmpty(strStartMode))
                                        {
                                            strExpectedResult = strStartMode;
                                            strDetails += string.Format("Start Mode: {0}\n", strStartMode);
                                        }
                                    }
                                }
                            }
                            break;

                        // shell execute operation
                        case "shellexecute":
                            {
                                // shellexecute always reports "N.A" as the expected result once a
                                // command element exists, even an empty one.
                                System.Xml.XmlNode commandNode = typeParentNode.SelectSingleNode("./command");
                                if (commandNode != null)
                                {
                                    // retrieve the command
                                    string strCommand = commandNode.InnerText;

                                    strExpectedResult = "N.A";
                                    // append param info
                                    if (!string.IsNullOrEmpty(strCommand))
                                    {
                                        strDetails += string.Format("Command: {0}\n", strCommand);
                                    }
                                }
                            }
                            break;

                        // Scheduled Tasks operation
                        case "schtasks":
                            {
                                // Scheduled task steps print the command first, then the task
                                // name, and take the status param, when present, as the expected
                                // result.
                                System.Xml.XmlNode commandNode = typeParentNode.SelectSingleNode("./command");
                                if (commandNode != null)
                                {
                                    // retrieve the command
                                    string strCommand = commandNode.InnerText;

                                    // append param info
                                    if (!string.IsNullOrEmpty(strCommand))
                                    {
                                        strDetails += string.Format("Command: {0}\n", strCommand);
                                    }
                                }

                                // retrieve params info
                                System.Xml.XmlNode paramNode = typeParentNode.SelectSingleNode("./params");
                                if (paramNode != null)
                                {
                                    System.Xml.XmlNodeList paramChildNodes = paramNode.ChildNodes;
                                    if (paramChildNodes != null)
                                    {
                                        string strTaskName = string.Empty;
                                        string strTaskStatus = string.Empty;
                                        foreach (System.Xml.XmlNode pNode in paramChildNodes)
                                        {
                                            switch (pNode.Name.ToLower())
                                            {
                                                case "taskname":
                                                    strTaskName = pNode.InnerText;
                                                    break;
                                                case "status":
                                                    strTaskStatus = pNode.InnerText;
                                                    break;
                                            }
                                        }

                                        // append param info
                                        if (!string.IsNullOrEmpty(strTaskName))
                                        {
                                            strDetails += string.Format("Task Name: {0}\n", strTaskName);
                                        }
                                        if (!string.IsNullOrEmpty(strTaskStatus))
                                        {
                                            strExpectedResult = strTaskStatus;
                                            strDetails += string.Format("Status: {0}\n", strTaskStatus);
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the template report: one row per step with icon, name, description, expected
        /// result, a default-selection flag, and a "Details" cell whose tooltip lists the lines
        /// that ParseStepNode collected. A null document yields no rows, but the example block is
        /// still replaced.
        /// </summary>
        public void SetTemplateDetails(System.Xml.XmlDocument xmlDoc)
        {
            StringBuilder rows = new StringBuilder();
            string category;

            if (xmlDoc != null)
            {
                System.Xml.XmlNodeList groupNodes = xmlDoc.SelectNodes("//group");

                foreach (System.Xml.XmlNode groupNode in groupNodes)
                {
                    System.Xml.XmlNodeList stepNodes = groupNode.SelectNodes("step");

                    int sequenceIndex = 0;
                    // Groups without direct step children produce no header.
                    if (stepNodes.Count > 0)
                    {
                        // extract the group name
                        string strGroupName = string.Empty;

                        if (groupNode.Attributes["name"] != null)
                        {
                            strGroupName = groupNode.Attributes["name"].Value;
                        }

                        // append group name as a category
                        rows.AppendLine("<tr class='category_header' onclick='javascript:toggleGroup(this)'>" +
                                        "<td colspan='10'>" +
                                        "<div class='expand'></div>" +
                                        WebUtility.HtmlEncode(strGroupName) + "</td></tr>");
                        // reset steo number
                        sequenceIndex = 0;

                        // append steps in this group
                        foreach (System.Xml.XmlNode stepNode in stepNodes)
                        {
                            if (stepNode != null)
                            {
                                GetStatusInfo(
                                    RalmeTec.Common.CommonHelper.GetXmlNodeAttr(stepNode, "category"),
                                    false,
                                    out int severity,
                                    out category);

                                //retrive step name
                                string stepName = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(stepNode, "name");

                                // retrieve the step description
                                string description = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(stepNode, "description");

                                string rowClass = "sev" + severity;
                                // enable zebra-striping in report categories
                                if (sequenceIndex++ % 2 == 0)
                                {
                                    // As in the XML analysis builder, the counter advances before
                                    // the HKCU filter, so a skipped step still takes a stripe
                                    // slot.
                                    rowClass += " even";
                                }

                                string strExpectedResult = string.Empty;
                                string strDetails = string.Empty;
                                // defaultSelected is compared ignoring case: only "false" leaves
                                // the cell blank, and any other text, such as "true" or "False "
                                // with a space, shows "Yes".
                                string defaultSelected = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(stepNode, "defaultSelected");
                                string strdefaultSelected = string.Empty;
                                if (!defaultSelected.ToLower().Equals("false"))
                                {
                                    strdefaultSelected = "Yes"; 
                                }
                                // extract the details of the 'action' node
                                ParseStepNode(stepNode,
                                               ref strExpectedResult,
                                               ref strDetails);
                                
                                // filtering the loading template
                                if (!stepName.Equals("Load HKCU for editing") &&
                                    !stepName.Equals("Unload HKCU for editing"))
                                {
                                    // strDetails contains newline characters and sits, HTML-encoded,
                                    // inside a single-quoted title attribute. The tooltip shows one
                                    // detail per line.
                                    rows.AppendFormat("<tr class='{0}'>" +
                                        "<td>{1}</td>" +
                                        "<td>{2}</td>" +
                                        "<td>{3}</td>" +
                                        "<td>{4}</td>" +
                                        "<td>{5}</td>" +
                                        "<td title='{6}'style='cursor: help;'>{7}</td>" +
                                        "</tr>\n",
                                        rowClass,
                                        category,
                                        WebUtility.HtmlEncode(stepName),
                                        WebUtility.HtmlEncode(description), 
                                        WebUtility.HtmlEncode(strExpectedResult),
                                        strdefaultSelected,
                                        WebUtility.HtmlEncode(strDetails),
                                        "Details");
                                }
                            }
                        }
                    }
                }
            }

            // Consumes the markers, so this must be the only Set*Details call on this writer.
            tmpl.Replace("<!--EXAMPLE_START-->", "<!--EXAMPLE_END-->", rows.ToString());
        }

        /// <summary>
        /// Case-insensitive ordinal comparison in which two nulls count as equal. For example, "ON"
        /// and "on" match, null and "" do not, and null and null do.
        /// </summary>
        private static bool MatchExpected(string actual, string expected)
        {
            if (actual == null && expected == null) return true;
            if (actual == null || expected == null) return false;
            return actual.Equals(expected, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps a category to a severity from 0 to 3 and to the icon at that index. Match overrides
        /// the category with 0, the OK icon. The switch is case-sensitive, so "Mandatory" falls
        /// into the default case, severity 0.
        /// </summary>
        private static void GetStatusInfo(string category, bool match,
            out int severity, out string statusIcon)
        {
            // The array order must follow the severity numbers, because severity is used directly
            // as the index: 0 OK, 1 Optional, 2 Recommended, 3 Mandatory.
            string[] statusIcons = new[] {
                "<div title='OK'   class='st16 st16-normal'   ></div>",
                "<div title='Optional'    class='st16 st16-info'></div>",
                "<div title='Recommended' class='st16 st16-warn'></div>",
                "<div title='Mandatory'   class='st16 st16-err' ></div>",
            };

            switch (category)
            {
                case "mandatory": severity = 3; break;
                case "recommended": severity = 2; break;
                case "optional": severity = 1; break;
                default: severity = 0; break;
            }

            // Applied after the switch, so any category with a matching value ends at severity 0.
            if (match) severity = 0;
            statusIcon = statusIcons[severity];
        }

        /// <summary>
        /// Saves the current template text and reports the outcome in a message box. All errors are
        /// caught and shown, including the full exception text; nothing is thrown to the caller.
        /// </summary>
        public void WriteTo(string fileName, bool showInfo)
        {
            try
            {
                // WriteAllText creates the file or overwrites an existing one with the whole
                // report.
                System.IO.File.WriteAllText(fileName, tmpl.ToString());

                if(showInfo)
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Optimize.report_save_suc, OSOT.Common.CAction.StrInformation, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // The failure path uses the WPF MessageBox and shows the exception's full
                // ToString, while success uses the Windows Forms box.
                System.Windows.MessageBox.Show(Properties.Optimize.report_save_fail + ex.ToString());
            }
        }
    }

    /// <summary>
    /// Holds the report text and edits it in place, by placeholder key or by a marker-delimited
    /// block; ToString returns the current result.
    /// </summary>
    class Template
    {
        /// <summary>
        /// Current template text, replaced wholesale by each successful Replace.
        /// </summary>
        string tmpl;

        /// <summary>
        /// Any ReportType other than the three handled here leaves tmpl null, and the first Replace
        /// or IndexOf on it then throws.
        /// </summary>
        public Template(ReportType type)
        {
            switch (type)
            {
                case ReportType.REPORTANALYSIS:
                    tmpl = Properties.Resources.report_tmpl;
                    break;
                case ReportType.REPORTTEMPLATE:
                    tmpl = Properties.Resources.reportTemplate_tmpl;
                    break;
                case ReportType.OPTIMIZATION_RESULT:
                    tmpl = Properties.Resources.reportOptimizationResult_tmpl;
                    break;
            }
        }

        /// <summary>
        /// Replaces every occurrence of "#{key}". For example, key "Name" with "Disk" turns each
        /// "#{Name}" into "Disk".
        /// </summary>
        public void Replace(string key, string actual)
        {
            // make sure it matches the expected 'key' first
            string test = tmpl;

            // now replace
            tmpl = tmpl.Replace("#{" + key + "}", actual);

            // no replacement done
            if (test.Equals(tmpl))
            {
                // Detection works by comparing before and after, so a replacement equal to the
                // placeholder text also throws.
                throw new ArgumentException("Template - No replacement key found: " + key);
            }
        }

        /// <summary>
        /// Cuts the text from the first start marker through the first end marker after it and puts
        /// actual in that place. For example,
        /// "a&lt;!--EXAMPLE_START--&gt;b&lt;!--EXAMPLE_END--&gt;c" with "R" becomes "aRc".
        /// </summary>
        public void Replace(string startFlag, string endFlag, string actual)
        {
            // get start position
            int pos = tmpl.IndexOf(startFlag);

            // corrupt?
            if (pos < 0)
            {
                // A missing start marker also occurs when an earlier call has already consumed it.
                throw new ArgumentException("Possible corrupted template file: No start tag found");
            }

            // get end position
            int end = tmpl.IndexOf(endFlag, pos);

            // corrupt?
            if (end < 0)
            {
                throw new ArgumentException("Possible corrupted template file: No end tag found");
            }

            // get the pieces
            string start = tmpl.Substring(0, pos);
            // Skipping past endFlag.Length drops the end marker itself along with the start
            // marker, so neither survives in the output.
            string remainder = tmpl.Substring(end + endFlag.Length);

            // write the final output
            string final = start + actual;
            final += remainder;
            this.tmpl = final;
        }

        /// <summary>
        /// Returns the text with every replacement made so far; WriteTo writes exactly this string.
        /// </summary>
        public override string ToString()
        {
            return tmpl;
        }
    }
}
