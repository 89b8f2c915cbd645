/*
 * Turns an optimization run's result document into what the result view and report show.
 * FillOptimizeCollection reads the result entries through OptimizeDAL and copies each non-empty
 * result onto the matching StepItem. FillGroupedItemTable takes the list it returns and marks the
 * groups holding results, and their ancestors, as shown, then hides groups left without visible
 * steps or subgroups. WriteReport fills an optimization report with system information and the
 * result details, and SaveOptimizationResult stores the document in history under a time-stamped
 * name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using OSOT.Common;
using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;
using RalmeTec.Model;
using RalmeTec.DAL;
using RalmeTec.DataAccess;
using RalmeTec.Model.AnalyzeModel;
using RalmeTec.Report;
using System.Windows.Documents;
using RalmeTec.Common;

namespace RalmeTec.BAL
{
    public class OptimizeBAL
    {
        /// <summary>
        /// Private wrapper: a new OptimizeDAL fills the caller's list through the ref parameter.
        /// </summary>
        private void GetOptimization(XmlNodeList objNodeListOptimize, ref List<OptimizeModel> optimizeCollectionModel)
        {
            OptimizeDAL optimizeDal = new OptimizeDAL();
            optimizeDal.GetOptimization(objNodeListOptimize, ref optimizeCollectionModel);
        }

        /// <summary>
        /// Names the file after the current template with the local time in brackets, as
        /// Template[yyyy_MM_dd_HH_mm_ss].xml. Invariant culture keeps the digits and separators
        /// fixed whatever the user's locale.
        /// </summary>
        public bool SaveOptimizationResult(XmlDocument xmlDoc)
        {
            String templateName = OSOT.Common.CAction.TemplateName;
            String currentTime = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture);

            return BAL.HistoryBAL.SaveOptimizeResult(templateName + "[" + currentTime + "].xml", xmlDoc);
        }

        /// <summary>
        /// Reads every child of the root sequence element into models. For each model whose Result
        /// is anything but the empty string, it copies Result and Opterrorcode onto the StepItem
        /// keyed by Entity followed by Step and makes that item visible in the result. Returns all
        /// models, including those with empty results.
        /// </summary>
        public List<OptimizeModel> FillOptimizeCollection(ref XmlDocument xmlDoc, Dictionary<string, StepItem> flatStepDict)
        {
            List<OptimizeModel> optimizeModelList = new List<OptimizeModel>();
            try
            {
                XmlNodeList objNodeListOptimize = xmlDoc.SelectNodes("sequence/*");
                GetOptimization(objNodeListOptimize, ref optimizeModelList);
                foreach (OptimizeModel opt in optimizeModelList)
                {
                    if (!String.Empty.Equals(opt.Result))
                    {
                        // The key is the two strings concatenated, e.g. Entity "A" and Step "B"
                        // give "AB". A missing key throws KeyNotFoundException, which is logged
                        // and rethrown.
                        StepItem item = flatStepDict[opt.Entity + opt.Step];
                        item.Result = opt.Result;
                        item.Opterrorcode = opt.Opterrorcode;
                        item.IsVisibleInResult = true;
                    }

                }
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace, then rethrows with the original stack intact.
                _Logger.Logger.Write(ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }
            return optimizeModelList;
        }

        /// <summary>
        /// Each result's Entity names a group. FindParentGroup collects that group and its
        /// ancestors, and ExpandGroups shows and expands exactly those, hiding every other group in
        /// flatGroupList.
        /// </summary>
        public void FillGroupedItemTable(List<OptimizeModel> optimizeModelList, List<GroupItem> flatGroupList)
        {
            try
            {
                //// find the groups those are to be displayed
                List<String> visibleitemList = new List<string>();
                foreach (OptimizeModel opt in optimizeModelList)
                {
                    visibleitemList.Add(opt.Entity);
                }

                List<String> visibleGroupInfoList = new List<string>();
                foreach (String item in visibleitemList)
                {
                    FindParentGroup(item, flatGroupList, visibleGroupInfoList);
                }

                ExpandGroups(flatGroupList, visibleGroupInfoList);
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Adds groupName if a group has that name. Then, for every group that lists it as a
        /// subgroup, it adds that group and recurses on its name, walking up to the top. Names can
        /// be added more than once. The recursion ends only if no group is, directly or through
        /// others, its own subgroup.
        /// </summary>
        private void FindParentGroup(String groupName, List<GroupItem> flatGroupList, List<String> visibleGroupList)
        {
            foreach (GroupItem group in flatGroupList)
            {
                if (groupName.Equals(group.Name))
                {
                    visibleGroupList.Add(group.Name);
                }
                foreach (GroupItem subGroup in group.SubGroups)
                {
                    if (groupName.Equals(subGroup.Name))
                    {
                        visibleGroupList.Add(group.Name);
                        FindParentGroup(group.Name, flatGroupList, visibleGroupList);
                    }
                }
            }
        }

        /// <summary>
        /// Resets both flags on every group first, so any flags set before this call are cleared.
        /// It then sets them for the collected names and prunes the empty ones.
        /// </summary>
        private void ExpandGroups(List<GroupItem> flatGroupList, List<String> visibleGroupList)
        {
            foreach (GroupItem item in flatGroupList)
            {
                item.ExpandedInResult = false;
                item.IsVisibleInResult = false;

                if (visibleGroupList.Contains(item.Name))
                {
                    item.ExpandedInResult = true;
                    item.IsVisibleInResult = true;
                }
            }
            RemoveEmptyGroup(flatGroupList);
        }

        /// <summary>
        /// Hides a shown group that has no visible subgroup and no visible step, then starts over,
        /// since hiding it can empty its parent. E.g. A holds only subgroup B, and B has no visible
        /// steps: B is hidden, the restart finds A with no visible subgroups, and A is hidden too
        /// unless it has visible steps.
        /// </summary>
        private void RemoveEmptyGroup(List<GroupItem> flatGroupList)
        {
            // ToList takes a snapshot, so the flags can change while the loop runs.
            foreach (GroupItem item in flatGroupList.Where(item => item.IsVisibleInResult && item.ExpandedInResult).ToList())
            {
                List<StepItem> visibleStepList = item.Steps.Where(step => step.IsVisibleInResult).ToList();

                if (item.SubGroups.Where(group => group.IsVisibleInResult).ToList().Count == 0 && visibleStepList.Count == 0)
                {
                    item.IsVisibleInResult = false;
                    RemoveEmptyGroup(flatGroupList);
                }
            }
        }
        /// <summary>
        /// Same as the three-argument overload with showInfo set to true.
        /// </summary>
        public void WriteReport(String fileName, XmlDocument optimizeResultXmlDocument)
        { 
            WriteReport(fileName, optimizeResultXmlDocument, true);
        }
        
        public void WriteReport(String fileName, XmlDocument optimizeResultXmlDocument, Boolean showInfo)
        {
            try
            {
                // The placeholder values below are set by name on a writer for the
                // optimization-result report. Titles come from localized resources, and values
                // come from a fresh SystemInfoModel plus the environment's machine and user names.
                ReportWriter reportWriter = new ReportWriter(ReportType.OPTIMIZATION_RESULT);
                SystemInfoBAL systemInfoBal = new SystemInfoBAL();

                SystemInfoModel systemInfoModel = systemInfoBal.GetSystemInfo();
                {
                    reportWriter.Set("result_head", Properties.Result.result);
                    reportWriter.Set("system_info", Properties.Optimize.system_info);
                    reportWriter.Set("OS.title", Properties.Optimize.system_info_os);
                    reportWriter.Set("OS", systemInfoModel.OsName);
                    reportWriter.Set("win.dir.title", Properties.Optimize.system_info_windows_directory);
                    reportWriter.Set("win.dir", systemInfoModel.WinDirectory);
                    reportWriter.Set("sys.ver.title", Properties.Optimize.system_info_version);
                    reportWriter.Set("sys.ver", systemInfoModel.VersionName);
                    reportWriter.Set("network.adapter.title", Properties.Optimize.system_info_network_adapter);
                    reportWriter.Set("network.adapter", systemInfoModel.NetworkAdapter);
                    reportWriter.Set("display.controller.title", Properties.Optimize.system_info_display_controller);
                    reportWriter.Set("display.controller", systemInfoModel.DisplayControl);
                    reportWriter.Set("display.ram.title", Properties.Optimize.system_info_display_adapter_ram);
                    reportWriter.Set("display.ram", systemInfoModel.DisplayAdapterRam);
                    reportWriter.Set("sys.name.title", Properties.Optimize.system_info_system_name);
                    reportWriter.Set("sys.name", Environment.MachineName);
                    reportWriter.Set("processor.title", Properties.Optimize.system_info_processor);
                    reportWriter.Set("processor", systemInfoModel.Processor);
                    reportWriter.Set("sys.type.title", Properties.Optimize.system_info_system_type);
                    reportWriter.Set("sys.type", systemInfoModel.SystemType);
                    reportWriter.Set("ram.title", Properties.Optimize.system_info_physical_memory);
                    reportWriter.Set("ram", systemInfoModel.Ram);
                    reportWriter.Set("user.name.title", Properties.Optimize.system_info_user_name);
                    reportWriter.Set("user.name", Environment.UserName);
                    reportWriter.Set("locale.title", Properties.Optimize.system_info_windows_locale);
                    reportWriter.Set("locale", systemInfoModel.Locale);
                    reportWriter.Set("timestamp.title", Properties.History.date);
                    // Invariant culture keeps the timestamp format the same on every locale.
                    reportWriter.Set("timestamp", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    reportWriter.Set("template.title", Properties.Optimize.template);
                    // The template value is the description attribute of the document's root
                    // sequence element.
                    reportWriter.Set("template", CommonHelper.GetXmlNodeAttr(
                        optimizeResultXmlDocument.SelectSingleNode("sequence"), "description"));
                    reportWriter.Set("details", Properties.Template.step_details);
                    reportWriter.Set("step_th", Properties.Result.optimizations);
                    reportWriter.Set("description_th", Properties.Optimize.description);
                    reportWriter.Set("exp_val_th", Properties.Optimize.expected_value);
                    reportWriter.Set("act_val_th", Properties.Optimize.actual_value);
                }

                // Details are filled after the header placeholders, and WriteTo saves the output
                // to fileName, passing showInfo through.
                reportWriter.SetOptimizationResultDetails(optimizeResultXmlDocument);
                reportWriter.WriteTo(fileName, showInfo);
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Reads a value from the WPF application's Properties dictionary and casts it straight to
        /// T, so a stored value of another type throws InvalidCastException.
        /// </summary>
        public static T GetPropertyInApplicationScope<T>(String propertyName)
        {
            return (T)System.Windows.Application.Current.Properties[propertyName];
        }

    }
}
