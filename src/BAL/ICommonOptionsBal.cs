/*
 * Declares the business-layer contract that applies a CommonOptionsModel to analysis items and to
 * template XmlDocuments. Most update methods share a flat StepItem dictionary keyed by string and
 * an observable AnalyzeCollectionModel collection, so one call can change both. Those that also
 * take an XmlDocument work on the template as well. GenerateCommonOptionTemplate takes a current
 * and a previous CommonOptionsModel and returns strings. ComposeCommonOptionsCommand takes a
 * string list plus a model and returns a list of XmlDocuments.
 */
using RalmeTec.Model;
using RalmeTec.Model.AnalyzeModel;
using RalmeTec.ViewModel.AnalyzeViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace RalmeTec.BAL
{
    public interface ICommonOptionsBal
    {
        void UpdateItemSelectionByCommonOptions(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, XmlDocument templateDocNode, CommonOptionsModel commonOptions);
        void UpdateVisualEffectItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, VisualEffect visual);
        void UpdateNotificationItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, Notification notification);
        void UpdateWindowsUpdateItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, WindowsUpdate windowsUpdate);
        void UpdateOfficeUpdateItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, OfficeUpdate officeUpdate);
        void UpdateWindowsSearchItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, WindowsSearch windowsSearch);
        /// <summary>
        /// The only per-option update that also receives a second option object, the WindowsSearch
        /// settings.
        /// </summary>
        void UpdateBuildInAppItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, XmlDocument templateDocNode, BuildInApp buildInApp, WindowsSearch windowsSearch);
        void UpdateBackgroundItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, XmlDocument templateDocNode, Background background);
        /// <summary>
        /// Overload taking no dictionary or collection, only the template document and the whole
        /// CommonOptionsModel.
        /// </summary>
        void UpdateBackgroundItem(XmlDocument templateDocNode, CommonOptionsModel commonOptions);
        void UpdateSecuritySelection(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, Security security);
        List<XmlDocument> ComposeCommonOptionsCommand(List<string> diffList, CommonOptionsModel optionsModel);
        List<string> GenerateCommonOptionTemplate(CommonOptionsModel currentCfg, CommonOptionsModel previousCfg);
        bool CheckSearchComponentExisted();
    }
}
