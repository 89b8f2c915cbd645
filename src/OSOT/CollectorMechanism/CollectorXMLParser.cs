/*
 * Runs a collection pass over an optimization template held as an XML document and records the
 * machine's current state next to each setting. SetCollectionValues loads the Default user hive
 * under HKEY_USERS\temp and visits every action element. It hands each action, plus any
 * customOptimization nested inside it, to SetNodeCollection, and unloads the hive in a finally
 * block. SetNodeCollection reads the node's type and params children and asks a collector from the
 * injected factory for the live value. It then appends a collection element holding actualValue,
 * expectedValue and meetCondition, plus pass and error children when needed. The document given to
 * the constructor is changed in place and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using RalmeTec.Common;
using RalmeTec.ViewModel;
using RalmeTec.ViewModel.AnalyzeViewModel;
using RalmeTec.ConditionVerify;
using RalmeTec.OptimizerMechanism;

namespace OSOT.CollectorMechanism
{
    /// <summary>
    /// Class used to call actual collector methods
    /// </summary>
    class CollectorXMLParser
    {
        #region Data

        //Template status update handler
        private IProgressReporter _statusUpdate;

        /// <summary>
        /// True only when the constructor received a non-null document; while it is false
        /// SetCollectionValues returns null without collecting anything.
        /// </summary>
        private bool _isLoaded = false;

        //Collector factory and collectors
        private IAbstractCollectorFactory _collectorFactory;
        /// <summary>
        /// Registry, service and scheduler collectors are created from the factory on first use and
        /// reused for every later node this parser visits; if the factory returns null the field
        /// stays null and the next node of that type asks again.
        /// </summary>
        private IAbstractRegistryCollector registryCollector;
        private IAbstractServicesCollector servicesCollector;
        private IAbstractSchedulerCollector schedulerCollector;
        /// <summary>
        /// The disk and program collectors are replaced with a fresh factory instance on every
        /// custom check that needs them, so no state carries over between checks.
        /// </summary>
        private IAbstractDiskCollector diskCollector;
        private IAbstractProgramCollector programCollector;

        // Xml collection
        private XmlDocument _templateXMLDocNode;
        #endregion
        #region properties
        /// <summary>
        /// Whether the propeates are properly loaded.
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Default contstructor where we take xml doc from argument
        /// </summary>
        public CollectorXMLParser(XmlDocument xmlDocNode, IAbstractCollectorFactory collectorFactory)
        {
            // The factory is kept even when the document is null, but in that case no collection
            // ever happens.
            _collectorFactory = collectorFactory;
            // load xml doc if input param is not null
            if (xmlDocNode != null)
            {
                _templateXMLDocNode = xmlDocNode;
                _isLoaded = true;
            }
        }

        public void SetProgressUpdateHandler(IProgressReporter reporter)
        {
            // Optional; while no reporter is set, SetCollectionValues skips progress reporting
            // entirely, so it must be set before the pass to get updates.
            _statusUpdate = reporter;
        }
        #endregion
        #region methods
        /// <summary>
        /// method to collect values by reading and parsing xmldoc file
        /// we use XML as collection formats to lend it to use with stand alone collection module too
        /// </summary>
        public XmlDocument SetCollectionValues()
        {
            try
            {
                // Returning here still runs the finally block below, so the hive unload is issued
                // even though nothing was loaded.
                if (_isLoaded == false)
                    return null;

                //First select all the type nodes which tells us the collection type
                //1) Registry
                //2) Services
                //3) Schedule Task
                var customOptimizationActionNodes = _templateXMLDocNode.SelectNodes("//action");
                if (customOptimizationActionNodes == null)
                    return null;
                // With zero actions the loop never runs, so the percentage division below never
                // sees a zero total.
                int total = customOptimizationActionNodes.Count;
                int count = 0;

                int error;
                string errorMsg;

                // Loads the Default user hive file under HKEY_USERS\temp and is paired with the
                // Unload in the finally block; the error outputs are not read, so the loop runs
                // whether or not the load succeeded.
                RegistryHelper.Instance.Load(".", OptimizationManager.ModuleName, "HKEY_USERS\\temp", "C:\\Users\\Default\\NTUSER.DAT", out error, out errorMsg);

                // Actions are handled in document order, and each action is collected before its
                // nested customOptimization, so both end up with their own collection child.
                foreach (XmlNode actionNode in customOptimizationActionNodes)
                {
                    if (_statusUpdate != null)
                    {
                        // Progress is reported before the action is processed, so it runs from 0
                        // to (total-1)/total: with 4 actions the reports are 0, 25, 50 and 75, and
                        // 100 is never sent.
                        double div = ((double)count / total) * 100;
                        var name = actionNode.ParentNode?.Attributes["name"].Value;
                        // The progress label prefers the parent element's localName attribute and
                        // falls back to its name attribute.
                        var localName = actionNode.ParentNode?.Attributes["localName"]?.Value;
                        _statusUpdate.ReportProgress(Convert.ToInt32(div),localName??name );
                    }

                    // Each call appends a new collection element, so running the pass twice on the
                    // same document leaves two collection children under each action.
                    SetNodeCollection(actionNode);
                    ++count;

                    // custom optimizaion may meet condition when default optimizaiton is not pass
                    XmlNode customOptimizationNode = actionNode.SelectSingleNode(".//customOptimization");
                    // The customOptimization is found at any depth below the action and is
                    // collected on its own type and params, whatever the action's own result was.
                    if (customOptimizationNode != null)
                    {
                        SetNodeCollection(customOptimizationNode);
                    }
                }
            }
            catch (Exception)
            {
                // On any exception the stored document is dropped before rethrowing, so a
                // half-annotated document is never returned; the finally block still unloads the
                // hive.
                _templateXMLDocNode = null;
                throw;
            }
            finally
            {
                int unloadError;
                string unloadErrorMsg;
                // Runs on success, early return and exception alike, matching the Load before the
                // loop.
                RegistryHelper.Instance.Unload(".", OptimizationManager.ModuleName, "HKEY_USERS\\temp", out unloadError, out unloadErrorMsg);
            }

            return _templateXMLDocNode;
        }
        /// <summary>
        /// method to set collection values for given node
        /// </summary>
        private void SetNodeCollection(XmlNode actionNode)
        {
            if (actionNode == null)
                return;

            //1) Registry
            //2) Services
            //3) Schedule Task
            XmlNode typeNode = actionNode.SelectSingleNode("./type");
            // A node without a type child is left untouched and gets no collection element; the
            // params child is optional and each branch checks for it.
            if (typeNode == null)
                return;
            XmlNode paramNode = actionNode.SelectSingleNode("./params");



            //create a collection node
            XmlNode collectionRootNode = _templateXMLDocNode.CreateElement("collection");

            //generate collection nodes
            bool bIsCollected = true;
            // bIsCollected decides whether an error element is written at the end;
            // bIsServicesCollected is used only by the service branch, which never writes
            // bIsCollected.
            bool bIsServicesCollected = true;

            // Setting any of these three flags suppresses the error element, so that branch gets
            // actualValue text but no error child even when collection failed.
            bool bIsRegAction = false;
            bool bIsServiceAction = false;
            bool bIsScheduleTaskAction = false;

            // strResult ends up as the actualValue text, and as errorString when an error is
            // written; strExpected becomes expectedValue; meetRule becomes the pass element, which
            // only custom checks write.
            string strResult = "";
            string strExpected = "";
            bool meetRule = false;
            // Type text is matched case-insensitively; an unrecognised type writes N.A for both
            // values and, since bIsCollected stays true, no error element.
            switch (typeNode.InnerText.ToLower())
            {
                case "registry": //case 1)
                    if (registryCollector == null)
                        registryCollector = _collectorFactory.CreateRegistryCollector();
                    if (registryCollector != null)
                    {
                        if (paramNode != null)
                        {
                            XmlNodeList paramNodeChildren = paramNode.ChildNodes;
                            if (paramNodeChildren != null)
                            {
                                string strKeyName = string.Empty;
                                string strValueName = string.Empty;
                                string strValType = string.Empty;

                                // Params children are matched by lower-cased name: valuename and
                                // filename both fill the value name, data supplies the expected
                                // value, unknown children are ignored, and a repeated child
                                // overwrites the earlier one.
                                foreach (XmlNode node in paramNodeChildren)
                                {
                                    switch (node.Name.ToLower())
                                    {
                                        case "keyname":
                                            strKeyName = node.InnerText;
                                            break;
                                        case "valuename":
                                        case "filename":
                                            strValueName = node.InnerText;
                                            break;
                                        case "type":
                                            strValType = node.InnerText;
                                            break;
                                        case "data":
                                            strExpected = node.InnerText;
                                            break;

                                    }
                                }

                                //Get Value of registry key
                                var command = actionNode.SelectSingleNode("./command");
                                // With a command child the command decides how success is judged;
                                // without one the value is read once, with no default-user retry.
                                if (command != null)
                                { 
                                    switch (command.InnerText.ToLower())
                                    {
                                        case "add":
                                            bIsCollected = registryCollector.Collect(strKeyName, strValueName, strValType, ref strResult);

                                            //if collection failed and there is a HKEY_CURRENT_USER key,
                                            //maybe this key only doesn't exist in current user, but the value in Default user is default value
                                            //reset value to default user and collect again.

                                            if (bIsCollected == false)
                                            {
                                                if (CommonOptionsModel.SyncToDefaultUser)
                                                {
                                                    // The retry against the default-user path happens
                                                    // only when SyncToDefaultUser is on and the key text
                                                    // begins with HKCU or HKEY_CURRENT_USER as cased
                                                    // here, because StartsWith is case-sensitive; a key
                                                    // written as hkcu gets no retry.
                                                    if (strKeyName.StartsWith("HKCU") || strKeyName.StartsWith("HKEY_CURRENT_USER"))
                                                    {
                                                        bIsCollected = registryCollector.Collect(CommonHelper.UpdateKeyNameToDefaultUserPath(strKeyName), strValueName, strValType, ref strResult);
                                                    }
                                                }
                                            }

                                            break;

                                        case "deletevalue":
                                            //Try to get value from current user key
                                            bIsCollected=registryCollector.Collect(strKeyName, strValueName, strValType, ref strResult);

                                            //if collection failed and there is a HKEY_CURRENT_USER key,
                                            //maybe this key only doesn't exist in current user, but the value in Default user is default value
                                            //reset value to default user and collect again.

                                            if (bIsCollected==false)
                                            {
                                                if (CommonOptionsModel.SyncToDefaultUser)
                                                {
                                                    if (strKeyName.StartsWith("HKCU") || strKeyName.StartsWith("HKEY_CURRENT_USER"))
                                                    {
                                                        bIsCollected = registryCollector.Collect(CommonHelper.UpdateKeyNameToDefaultUserPath(strKeyName), strValueName, strValType, ref strResult);

                                                        //if continue failed, don't report error
                                                        if (bIsCollected == false)
                                                        {
                                                            strResult = string.Empty;
                                                        }

                                                        // Unlike add, deletevalue marks itself as a registry
                                                        // action, so a value that cannot be read in either
                                                        // hive never produces an error element; this break
                                                        // leaves the command switch and skips the duplicate
                                                        // steps that follow.
                                                        bIsRegAction = true;
                                                        break;
                                                    }
                                                }
                                            }

                                            if(bIsCollected==false)
                                            {
                                                strResult = string.Empty;
                                            }


                                            bIsRegAction = true;
                                            break;

                                        case "deletekey":
                                            // deletekey inverts the read: a key that cannot be
                                            // read counts as collected and keeps the collector's
                                            // message as the actual value, while a key that still
                                            // reads becomes N.A with an error element, since
                                            // bIsRegAction stays false here.
                                            bIsCollected = !registryCollector.Collect(strKeyName, strValueName, strValType, ref strResult);

                                            if (bIsCollected == false)
                                            {
                                                strResult = string.Empty;
                                            }
                                            break;

                                        case "load":
                                            int loadErrorCode;
                                                // load passes the key path and the value-name field,
                                                // filled from the filename param, to the collector
                                                // and takes the collector's message as the result;
                                                // unload passes only the key path.
                                                bIsCollected = registryCollector.LoadRegistryKey(strKeyName, strValueName, out loadErrorCode, out strResult);
                                            break;
                                        case "unload":
                                            int unloadErrorCode;
                                            bIsCollected = registryCollector.UnLoadRegistryKey(strKeyName, out unloadErrorCode, out strResult);
                                            break;

                                        default:
                                            // This message is replaced by N.A just below, so an
                                            // invalid command shows N.A in both actualValue and
                                            // errorString.
                                            strResult = "[Error -> TemplateParser Module] Inavlid Command specified for this registry setting.";
                                            bIsCollected = false;
                                            break;
                                    }

                                    // Whatever text a failed command left, the actual value
                                    // becomes N.A here; for deletevalue this replaces the empty
                                    // string set above.
                                    if (bIsCollected == false)
                                    {
                                        strResult = "N.A";
                                    }
                                   
                                }
                                else
                                {
                                    bIsCollected = registryCollector.Collect(strKeyName, strValueName, strValType, ref strResult);
                                    if (bIsCollected == false)
                                    {
                                        strResult = "N.A";
                                    }
                                }
                            }
                            else
                            {
                                // The missing-params paths skip the N.A replacement, so their
                                // descriptive message becomes both actualValue and errorString.
                                strResult = "[Error -> TemplateParser Module] Unable to find collection parameters for this registry setting";
                                bIsCollected = false;
                            }
                        }
                        else
                        {
                            strResult = "[Error -> TemplateParser Module] Unable to find collection parameters for this registry setting.";
                            bIsCollected = false;
                        }
                    }
                    else
                    {
                        strResult = "[Error -> TemplateParser Module] Unable to instantiate the Registry collector.";
                        bIsCollected = false;
                    }
                    break;

                case "service": //case 2
                    // Service actions never produce an error element, because this flag suppresses
                    // it and the branch leaves bIsCollected true.
                    bIsServiceAction = true;
                    if (servicesCollector == null)
                        servicesCollector = _collectorFactory.CreateServiceCollector();
                    if (servicesCollector != null)
                    {
                        if (paramNode != null)
                        {
                            XmlNodeList paramNodeChildren = paramNode.ChildNodes;
                            if (paramNodeChildren != null)
                            {
                                string serviceName = "";
                                string dataType = "";

                                // Apart from servicename, each child's element name, as cased in
                                // the template, is the attribute to read, and its text is the
                                // expected value; with several such children the last one wins.
                                foreach (XmlNode node in paramNodeChildren)
                                {
                                    if (node.Name.ToLower() == "servicename")
                                    {
                                        serviceName = node.InnerText;
                                    }
                                    else
                                    {
                                        dataType = node.Name;
                                        strExpected = node.InnerText;
                                    }
                                }

                                // A successful read is followed by a read of the state attribute,
                                // joined with " , ": a first result of Disabled and a state of
                                // Stopped give "Disabled , Stopped". If either read fails, the
                                // whole actual value is N.A.
                                bIsServicesCollected = servicesCollector.Collect(serviceName, dataType, ref strResult);
                                if (bIsServicesCollected)
                                {
                                    string strResult2 = "";
                                    bIsServicesCollected = servicesCollector.Collect(serviceName, "state", ref strResult2);
                                    strResult += " , " + strResult2;
                                }
                                if (!bIsServicesCollected)
                                {
                                    strResult = "N.A";
                                }
                            }
                            else
                            {
                                strResult = "[Error -> TemplateParser Module] Unable to find collection parameters for this setting.";
                            }
                        }
                        else
                        {
                            strResult = "[Error -> TemplateParser Module] Unable to find collection parameters for this setting.";
                        }
                    }
                    else
                    {
                        strResult = "[Error -> TemplateParser Module] Unable to instantiate the Services collector.";
                    }
                    break;

                case "schtasks":    //case 3
                    // Scheduled-task actions, like services, never get an error element.
                    bIsScheduleTaskAction = true;
                    if (schedulerCollector == null)
                        schedulerCollector = _collectorFactory.CreateSchedulerCollector();
                    if (schedulerCollector != null)
                    {
                        if (paramNode != null)
                        {
                            XmlNodeList paramNodeChildren = paramNode.ChildNodes;
                            if (paramNodeChildren != null)
                            {
                                string taskName = "";
                                string dataType = "";

                                foreach (XmlNode node in paramNodeChildren)
                                {
                                    // Only taskname and status children are read; the status
                                    // child's name as written becomes the attribute. Without a
                                    // status child the attribute is empty and the scheduler
                                    // collector rejects it.
                                    switch (node.Name.ToLower())
                                    {
                                        case "taskname":
                                            taskName = node.InnerText;
                                            break;

                                        case "status":
                                            dataType = node.Name;
                                            strExpected = node.InnerText;
                                            break;

                                    }
                                }

                                bIsCollected = schedulerCollector.Collect(taskName, dataType, ref strResult);
                                if (!bIsCollected)
                                {
                                    strResult = strExpected;
                                }
                            }
                            else
                            {
                                strResult = "[Error -> TemplateParser Module] Unable to find collection parameters for this setting.";
                            }
                        }
                        else
                        {
                            strResult = "[Error -> TemplateParser Module] Unable to find collection parameters for this setting.";
                        }
                    }
                    else
                    {
                        strResult = "[Error -> TemplateParser Module] Unable to instantiate the Schedule collector.";
                    }
                    break;

                case "custom check":
                    {
                        // The custom-check kind comes from the element directly after type and is
                        // compared case-sensitively; an unlisted kind runs no collector and
                        // records pass as False.
                        switch (typeNode.NextSibling.InnerText)
                        {
                            case "Disk Count":
                                diskCollector = _collectorFactory.CreateDiskCollector();
                                // The actual value is the raw drive count, for example "2".
                                int count = diskCollector.GetDiskCount();
                                strResult = count.ToString();
                                if (paramNode != null)
                                {
                                    List<string> listExpected = new List<string>();
                                    XmlNodeList paramNodeChildren = paramNode.ChildNodes;
                                    if (paramNodeChildren != null)
                                    {
                                        // A bound that is absent stays at the extreme of long and
                                        // so never limits: with noLess 1 and no noGreater, any
                                        // count of 1 or more passes. Bound text that is not a
                                        // number makes Convert.ToInt64 throw, which aborts the
                                        // whole pass through SetCollectionValues.
                                        long noGreater = long.MaxValue, noLess = long.MinValue;

                                        foreach (XmlNode node in paramNodeChildren)
                                        {
                                            switch (node.Name)
                                            {
                                                case "noGreater":
                                                    noGreater = Convert.ToInt64(node.InnerText);
                                                    break;

                                                case "noLess":
                                                    noLess = Convert.ToInt64(node.InnerText);
                                                    break;
                                            }

                                            // Every child, not only the two bounds, is added to
                                            // the expected text as its name with the first letter
                                            // upper-cased plus its text, in document order: noLess
                                            // 1 and noGreater 4 become "NoLess 1,NoGreater 4".
                                            listExpected.Add(node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1) + " " + node.InnerText);
                                        }

                                        var userCount = Convert.ToInt64(strResult);

                                        if (userCount <= noGreater && userCount >= noLess)
                                        {
                                            meetRule = true;
                                        }
                                    }

                                strExpected = string.Join(",", listExpected.ToArray());
                            }
                                break;

                            case "Disk Space":
                                diskCollector = _collectorFactory.CreateDiskCollector();
                                // The collector fills strResult with its per-drive summary and
                                // returns the scaled sizes used for the range test below.
                                List<double> listDisk = diskCollector.GetDiskSpace(ref strResult);
                                if (paramNode != null)
                                {
                                    List<string> listExpected = new List<string>();
                                    XmlNodeList paramNodeChildren = paramNode.ChildNodes;
                                    if (paramNodeChildren != null)
                                    {
                                        long noGreater = long.MaxValue, noLess = long.MinValue;

                                        foreach (XmlNode node in paramNodeChildren)
                                        {
                                            switch (node.Name)
                                            {
                                                case "noGreater":
                                                    noGreater = Convert.ToInt64(node.InnerText);
                                                    break;

                                                case "noLess":
                                                    noLess = Convert.ToInt64(node.InnerText);
                                                    break;
                                            }

                                            // Same expected text as Disk Count with a GB suffix,
                                            // for example "NoLess 100 GB".
                                            listExpected.Add(node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1) + " " + node.InnerText + " GB");
                                        }
                                        // Every drive must lie within the bounds, and the loop
                                        // stops at the first one outside: sizes 120 and 500 with
                                        // noGreater 400 leave meetRule false, and with no drives
                                        // it stays false.
                                        foreach (var cur in listDisk)
                                        {
                                            if (cur <= noGreater && cur >= noLess)
                                            {
                                                meetRule = true;
                                            }
                                            else
                                            {
                                                meetRule = false;
                                                break;
                                            }
                                        }

                                    }

                                    strExpected = string.Join(",", listExpected.ToArray());
                                }

                                break;

                            case "Installed Program":
                                programCollector = _collectorFactory.CreateProgramCollector();
                                if (paramNode != null)
                                {
                                    // The program name is the first programName element at any
                                    // depth below params; finding the program counts as a pass,
                                    // with its version as the actual value.
                                    string programName = paramNode.SelectSingleNode(".//programName").InnerText;
                                    bIsCollected = programCollector.Collect(programName, ref strResult);
                                    // A missing program writes N.A and, since custom checks set no
                                    // suppressing flag, also an error element.
                                    if (bIsCollected == false)
                                    {
                                        strResult = "N.A";
                                    }
                                    else
                                    {
                                        meetRule = true;
                                    }
                                }

                                break;
                        }

                        // Only custom checks get a pass element, appended before actualValue,
                        // expectedValue and meetCondition; its text is True or False from
                        // bool.ToString.
                        XmlNode passNode = _templateXMLDocNode.CreateElement("pass");
                        passNode.InnerText = meetRule.ToString();
                        collectionRootNode.AppendChild(passNode);

                        break;
                    }

                default:
                    strResult = "N.A";
                    strExpected = "N.A";
                    break;
            }

            //  ---------- condition meet   ----------
            var helper = new ConditionHelper(new ConditionVerifyFactory());
            // The condition check runs for every type, including unknown ones, and is evaluated on
            // the node itself, apart from whether the collected value matched.
            bool meetCondition = helper.MeetCondition(actionNode);

            XmlNode actualValueNode = _templateXMLDocNode.CreateElement("actualValue");
            XmlNode expectedValueNode = _templateXMLDocNode.CreateElement("expectedValue");
            XmlNode meetConditionNode = _templateXMLDocNode.CreateElement("meetCondition");
            expectedValueNode.InnerText = strExpected;

            collectionRootNode.AppendChild(actualValueNode);
            collectionRootNode.AppendChild(expectedValueNode);
            // An empty meetCondition means the node's condition holds; text is written only when
            // it fails.
            meetConditionNode.InnerText = meetCondition ? string.Empty : "condition not met";
            collectionRootNode.AppendChild(meetConditionNode);


            //add result value only when only one type is to be collected
            if ((bIsCollected == false) && (!bIsRegAction) && (!bIsServiceAction) && (!bIsScheduleTaskAction))
            {
                // Reached only for failures outside deletevalue, service and scheduler actions:
                // other registry commands, plain registry reads, missing params or collector, and
                // a program not found.
                XmlNode errNode = _templateXMLDocNode.CreateElement("error");

                XmlNode errorCodeNode = _templateXMLDocNode.CreateElement("errorCode");
                XmlNode errorStringNode = _templateXMLDocNode.CreateElement("errorString");

                // The code is the numeric value of COLLECTION_FAIL, and the string is the final
                // strResult, usually N.A or one of the module's messages.
                errorCodeNode.InnerText = Convert.ToInt32(CollectionErrorCodes.COLLECTION_FAIL).ToString();
                errorStringNode.InnerText = strResult;

                errNode.AppendChild(errorCodeNode);
                errNode.AppendChild(errorStringNode);
                collectionRootNode.AppendChild(errNode);

                if (typeNode.InnerText.ToLower() == "service")
                {
                    actualValueNode.InnerText = strResult;
                }
            }
            // The actual value is set on every path here, after any error element has been built.
            actualValueNode.InnerText = strResult;
            actionNode.AppendChild(collectionRootNode);
        }
        #endregion
    }
}
