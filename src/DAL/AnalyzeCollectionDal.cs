using RalmeTec.DataAccess;
using RalmeTec.Model;
using AnalyzeModel = RalmeTec.Model.AnalyzeModel;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RalmeTec.DAL
{
    public class AnalyzeCollectionDal
    {
        /// <summary>
        /// Provides optimization collection, it deserializes the group node to collection of optimization model
        /// </summary>
        /// <param name="templateXmlDoc"></param>
        /// <returns></returns>
        public ObservableCollection<AnalyzeModel.GroupItem> GetOptimizationCollection(XmlDocument templateXmlDoc)
        {
            // Each top-level /sequence/group is turned into a model, in template order.
            ObservableCollection<AnalyzeModel.GroupItem> groupItems = new ObservableCollection<AnalyzeModel.GroupItem>();

            foreach (XmlNode groupNode in templateXmlDoc.SelectNodes("/sequence/group"))
            {
                AnalyzeModel.GroupItem groupItem = DeserializeToObject<AnalyzeModel.GroupItem>(groupNode.OuterXml);
                AnalyzeModel.GroupItem.ExcludeStepByStepType(groupItem);
                AnalyzeModel.GroupItem.InitGroupSelection(groupItem);
                groupItems.Add(groupItem);
            }

            return groupItems;
        }

        /// <summary>
        /// Convert the xml content string into object of type T
        /// </summary>
        /// <typeparam name="T">Type of object to which xml string is converted</typeparam>
        /// <param name="xml">xml string</param>
        /// <returns></returns>
        public T DeserializeToObject<T>(string xml) where T : class
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (TextReader reader = new StringReader(xml))
            {
                return (T)ser.Deserialize(reader);
            }
        }

        /// <summary>
        /// Data model will contain all the xmldata, every 'step' in xml file is collection model
        /// </summary>
        /// <param name="templateXmlDoc"></param>
        /// <returns></returns>
        public ObservableCollection<AnalyzeCollectionModel> GetAnalyzeCollection(XmlDocument templateXmlDoc)
        {
            ObservableCollection<AnalyzeCollectionModel> collCollectionDet = new ObservableCollection<AnalyzeCollectionModel>();

            XmlNodeList nodeListAction = templateXmlDoc.SelectNodes("//action");
            String strTempGroupName = string.Empty;
            // Resets the shared chart counts on every call. The "Total" pair sums the passed
            // (First) and failed (Second) counts across all categories.
            CAction.AnalysisGraphData = new Dictionary<string, CAction.Pair<int, int>>();
            CAction.AnalysisGraphData.Add("Total", new CAction.Pair<int, int>(0, 0));
            int groupIndex = 0;

            if (nodeListAction != null)
            {
                foreach (XmlNode node in nodeListAction)
                {
                    AnalyzeCollectionModel detCollection = new AnalyzeCollectionModel();
                    XmlNode nodeStep = node.ParentNode;
                    XmlNode nodeGroup = nodeStep.ParentNode;
                    var messageOnly = false;
                    var attrMessageOnly = node.Attributes["messageOnly"];
                    if (attrMessageOnly != null) messageOnly = Convert.ToBoolean(attrMessageOnly.Value);
                    // The group and step values are kept in instance fields, so they carry over
                    // between iterations. This instance must not be shared across threads.
                    if (nodeStep != null && nodeGroup != null)
                    {
                        _strGroupName = nodeGroup.Attributes["name"] != null ? nodeGroup.Attributes["name"].Value : "";

                        // groupIndex goes up each time the group name changes between consecutive
                        // actions. For example, groups A, A, B, A give indexes 1, 1, 2, 3.
                        if (!_strGroupName.Equals(strTempGroupName))
                        {
                            groupIndex++;
                        }
                        strTempGroupName = _strGroupName;

                        _strStepName = nodeStep.Attributes["name"] != null ? nodeStep.Attributes["name"].Value : "";
                        // The HKCU load and unload steps are helper steps and get no row, no chart
                        // count and no group change.
                        if (_strStepName.Equals("Load HKCU for editing") || _strStepName.Equals("Unload HKCU for editing"))
                        {
                            continue;
                        }
                        _strStepDescription = nodeStep.Attributes["description"] != null ? nodeStep.Attributes["description"].Value : "";
                        _strStepCategory = nodeStep.Attributes["category"] != null ? nodeStep.Attributes["category"].Value.ToLower() : "";
                        _strErrorString = "Setting Type : " + _strStepCategory;
                        _defaultSelected = nodeStep.Attributes["defaultSelected"] == null || bool.Parse(nodeStep.Attributes["defaultSelected"].Value);
                        _strUseCaseCategory = nodeStep.Attributes["useCaseCategory"] != null ? nodeStep.Attributes["useCaseCategory"].Value : "";
                        _strUseCaseLevel = nodeStep.Attributes["useCaseLevel"] != null ? nodeStep.Attributes["useCaseLevel"].Value : "";
                        _strOsReleaseId = nodeStep.Attributes["osReleaseId"] != null ? nodeStep.Attributes["osReleaseId"].Value : "";
                        _strOsEdition = nodeStep.ParentNode.Attributes["osEdition"] != null ? nodeStep.ParentNode.Attributes["osEdition"].Value : "";
                        XmlNode nodeColl = node.SelectSingleNode("./collection");
                        if (nodeColl != null)
                        {
                            // A collection element must contain expectedValue, actualValue and
                            // meetCondition, otherwise this throws.
                            detCollection.RecommendedState = nodeColl.SelectSingleNode(".//expectedValue").InnerText;
                            detCollection.CurrentState = nodeColl.SelectSingleNode(".//actualValue").InnerText;
                            detCollection.MeetCondition = nodeColl.SelectSingleNode(".//meetCondition").InnerText;
                            XmlNode nodeError = nodeColl.SelectSingleNode(".//error");
                            if (nodeError != null)
                            {
                                detCollection.Errorcode = Convert.ToInt32(nodeError.SelectSingleNode(".//errorCode").InnerText);
                                XmlNode nodeErrorString = nodeError.SelectSingleNode(".//errorString");
                                if (nodeErrorString != null)
                                {
                                    _strErrorString = _strErrorString + "\n" + nodeErrorString.InnerText;
                                }
                            }

                            // A collected step with no category gets no chart count and no row at
                            // all.
                            if (_strStepCategory == "") {
                                continue;
                            }
                            if (!CAction.AnalysisGraphData.ContainsKey(_strStepCategory))
                            {
                                CAction.Pair<int, int> newPair = new CAction.Pair<int, int>();
                                newPair.First = 0;
                                newPair.Second = 0;
                                CAction.AnalysisGraphData.Add(_strStepCategory, newPair);
                            }

                            CAction.Pair<int, int> currentPair = CAction.AnalysisGraphData[_strStepCategory];
                            // A step counts as passed when its current state contains the
                            // recommended one, ignoring case, and collection did not fail. For
                            // example, "Disabled (4)" passes for "disabled". An empty recommended
                            // state always matches.
                            if (detCollection.CurrentState.ToLower().Contains(detCollection.RecommendedState.ToLower()) && detCollection.Errorcode != Convert.ToInt32(OSOT.CollectorMechanism.CollectionErrorCodes.COLLECTION_FAIL))
                            {
                                currentPair.First++;
                                CAction.AnalysisGraphData["Total"].First++;
                            }
                            else
                            {
                                currentPair.Second++;
                                CAction.AnalysisGraphData["Total"].Second++;
                            }
                        }
                        else
                        {
                            detCollection.RecommendedState = "N.A";
                            detCollection.CurrentState = "N.A";
                            detCollection.IsCollected = false;
                        }

                        if (!_defaultSelected)
                        {
                            detCollection.ValueChildIsChecked = false;
                        }

                        detCollection.Errorstring = _strErrorString;
                        detCollection.Entity = _strGroupName;
                        detCollection.EntityIndex = groupIndex;
                        detCollection.Step = _strStepName;
                        detCollection.Description = _strStepDescription;
                        detCollection.Category = _strStepCategory;
                        detCollection.UseCaseCategory = _strUseCaseCategory;
                        detCollection.UseCaseLevel = _strUseCaseLevel;
                        detCollection.OsReleaseId = _strOsReleaseId;
                        detCollection.OsEdition = _strOsEdition;
                        XmlNode nodeType = node.SelectSingleNode(".//type");
                        // The non-short-circuit | is harmless here, because both sides are plain
                        // bools. A Custom Check with no collection node has no pass to read.
                        if (nodeType.InnerText.Equals("Custom Check") | messageOnly)
                        {
                            detCollection.IsShouldOptimize = false;
                            detCollection.ValueChildIsChecked = false;
                            if (nodeType.InnerText == "Custom Check" && nodeColl != null && Convert.ToBoolean(nodeColl.SelectSingleNode(".//pass").InnerText))
                            {
                                detCollection.Category = "default";
                            }
                        }
                        else
                        {
                            XmlNode nodeCommand = node.SelectSingleNode(".//command");
                            // A DELETEVALUE step whose value is already absent (N.A) and whose
                            // recommended value is empty is done already, so it is shown as
                            // complete and not selected.
                            if (nodeCommand != null && nodeType.InnerText.Equals("Registry") &&
                                nodeCommand.InnerText.Equals("DELETEVALUE") && detCollection.CurrentState.Equals("N.A")
                                && string.IsNullOrEmpty(detCollection.RecommendedState))
                            {
                                detCollection.Status = true;
                                detCollection.IsShouldOptimize = false;
                                detCollection.ValueChildIsChecked = false;
                            }
                            else if (!detCollection.MeetCondition.Equals(string.Empty))
                            {
                                detCollection.IsShouldOptimize = false;
                                detCollection.ValueChildIsChecked = false;
                                detCollection.IsCollected = false;
                            }
                            else if (detCollection.ExpectedValue.ToLower().Equals(detCollection.ActualValue.ToLower()) || (!string.IsNullOrEmpty(detCollection.ExpectedValue) && detCollection.ActualValue.ToLower().Contains(detCollection.ExpectedValue.ToLower())))
                            {
                                if (detCollection.ExpectedValue.Equals("N.A"))
                                {
                                    detCollection.IsShouldOptimize = true;
                                    detCollection.IsCollected = false;
                                }
                                else if (Convert.ToInt32(OSOT.CollectorMechanism.CollectionErrorCodes.COLLECTION_FAIL) == detCollection.Errorcode)
                                {
                                    detCollection.IsShouldOptimize = true;
                                    detCollection.IsCollected = false;
                                }
                                else
                                {
                                    detCollection.IsShouldOptimize = false;
                                    detCollection.ValueChildIsChecked = false;
                                }
                            }
                            else
                            {
                                detCollection.IsShouldOptimize = true;
                            }
                        }

                        collCollectionDet.Add(detCollection);
                    }
                }
            }
            return collCollectionDet;
        }
        #region Private Variables

        private string _strGroupName = string.Empty;
        private string _strStepName = string.Empty;
        private string _strStepDescription = string.Empty;
        private string _strStepCategory = string.Empty;
        private string _strErrorString = string.Empty;
        private bool _defaultSelected = true;
        private string _strUseCaseCategory = string.Empty;
        private string _strUseCaseLevel = string.Empty;
        private string _strOsReleaseId = string.Empty;
        private string _strOsEdition = string.Empty;

        #endregion Private Variables
    }
}
