using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using RalmeTec.Common;
using RalmeTec.DAL;
using RalmeTec.Model;
using RalmeTec.Model.AnalyzeModel;
using RalmeTec.ViewModel.AnalyzeViewModel;
using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;

namespace RalmeTec.BAL
{
    public class CommonOptionsBal : ICommonOptionsBal
    {
        private readonly ICommonOptionsDal _dal;

        public CommonOptionsBal(ICommonOptionsDal dal)
        {
            _dal = dal;
        }

        public CommonOptionsBal()
        {
            _dal = new CommonOptionsDal();
        }

        /// <summary>
        /// The order matters: the built-in app step reads WindowsSearch and may set
        /// BuildInApp.Cortana, so search settings must be known first. A failure in any step is
        /// logged and skips all steps after it.
        /// </summary>
        public void UpdateItemSelectionByCommonOptions(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, XmlDocument templateDocNode, CommonOptionsModel commonOptions)
        {
            try
            {
                UpdateVisualEffectItem(flatOptimizationDict, collection, commonOptions.VisualEffect);

                UpdateNotificationItem(flatOptimizationDict, collection, commonOptions.Notification);

                UpdateWindowsUpdateItem(flatOptimizationDict, collection, commonOptions.WindowsUpdate);

                UpdateOfficeUpdateItem(flatOptimizationDict, collection, commonOptions.OfficeUpdate);

                UpdateWindowsSearchItem(flatOptimizationDict, collection, commonOptions.WindowsSearch);

                UpdateBuildInAppItem(flatOptimizationDict, collection, templateDocNode, commonOptions.BuildInApp, commonOptions.WindowsSearch);

                UpdateBackgroundItem(flatOptimizationDict, collection, templateDocNode, commonOptions.Background);

                UpdateSecuritySelection(flatOptimizationDict, collection, commonOptions.Security);
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(ex);
            }
        }

        public void UpdateVisualEffectItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, VisualEffect visualEffect)
        {
            // For each profile the whole tab is set first, then the named subgroups are
            // overridden; reversing the two calls would undo the overrides.
            if (visualEffect.BestQuality)
            {
                _dal.UpdateCollection(flatOptimizationDict, collection, false, TabType.VisualEffect);
                _dal.UpdateCollection(flatOptimizationDict, collection, true, TabType.VisualEffect, "BestAppearance");
            }
            else if (visualEffect.Balanced)
            {
                _dal.UpdateCollection(flatOptimizationDict, collection, true, TabType.VisualEffect);
                _dal.UpdateCollection(flatOptimizationDict, collection, false, TabType.VisualEffect, "Balanced_Unselected");
                _dal.UpdateCollection(flatOptimizationDict, collection, false, TabType.VisualEffect, "BestAppearance");
            }
            else if (visualEffect.BestPerformance)
            {
                _dal.UpdateCollection(flatOptimizationDict, collection, true, TabType.VisualEffect);
                _dal.UpdateCollection(flatOptimizationDict, collection, false, TabType.VisualEffect, "BestPerformance_Unselected");
                _dal.UpdateCollection(flatOptimizationDict, collection, false, TabType.VisualEffect, "BestAppearance");
            }
            // Runs whatever the profile is, even when none of the three flags is set.
            _dal.UpdateCollection(flatOptimizationDict, collection, visualEffect.DisableHardwareAcceleration, TabType.HardwareAcceleration);
        }

        public void UpdateNotificationItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, Notification notification)
        {
            _dal.UpdateCollection(flatOptimizationDict, collection, notification.Disable, TabType.Notification);
        }

        public void UpdateWindowsUpdateItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, WindowsUpdate windowsUpdate)
        {
            _dal.UpdateCollection(flatOptimizationDict, collection, windowsUpdate.DisableWindowsUpdate, TabType.WindowsUpdate);
        }

        public void UpdateOfficeUpdateItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, OfficeUpdate officeUpdate)
        {
            _dal.UpdateCollection(flatOptimizationDict, collection, officeUpdate.DisableOffice2016Update, TabType.OfficeUpdate);
        }

        public void UpdateWindowsSearchItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, WindowsSearch windowsSearch)
        {
            _dal.UpdateCollection(flatOptimizationDict, collection, windowsSearch.SearchBoxAsIcon, TabType.WindowsSearch, TabType.SearchFuncInTaskbar.ToString());
            // Inverted: keeping Cortana search means its disabling step is left unselected.
            _dal.UpdateCollection(flatOptimizationDict, collection, !windowsSearch.KeepCortanaSearch, TabType.WindowsSearch, TabType.CortanaSearch.ToString());
        }

        public void UpdateBuildInAppItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, XmlDocument templateDocNode, BuildInApp buildInApp, WindowsSearch windowsSearch)
        {
            // Read before Cortana is changed, so forcing Cortana on never turns removal on by
            // itself.
            bool removeAppCheck = buildInApp.RemoveAllBuildInApps;

            if (windowsSearch.KeepCortanaSearch)
            {
                // Setting Cortana here makes UpdateBuildInAppXmlContent keep that app when removal
                // is selected; the caller's BuildInApp object is changed in place.
                buildInApp.Cortana = true;
            }
            if (removeAppCheck)
            {
                _dal.UpdateBuildInAppXmlContent(templateDocNode, buildInApp);
            }
            // The null check lets this run only to edit the template XML without touching the
            // selection.
            if (flatOptimizationDict != null && collection != null)
            {
                _dal.UpdateCollection(flatOptimizationDict, collection, removeAppCheck, TabType.BuildInApp);
            }
        }

        public void UpdateBackgroundItem(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, XmlDocument templateDocNode, Background background)
        {
            if (flatOptimizationDict != null && collection != null)
            {
                // Inverted: the step blocks user changes, so it is selected when changing is not
                // allowed.
                _dal.UpdateCollection(flatOptimizationDict, collection, !background.AllowUserChangeBackground, TabType.Background, "NotAllowUserChangeBackground");
                _dal.UpdateCollection(flatOptimizationDict, collection, background.AllowSolidBackground, TabType.Background, "SolidBackground");
            }

            // The theme XML is built whether or not the collections are supplied.
            if (background.AllowSolidBackground)
            {
                _dal.MakeBackgroundTheme(templateDocNode, background);
            }
        }

        /// <summary>
        /// Overload that only builds the theme template and leaves step selection unchanged.
        /// </summary>
        public void UpdateBackgroundItem(XmlDocument templateDocNode, CommonOptionsModel commonOptions)
        {
            if (commonOptions.Background.AllowSolidBackground)
            {
                _dal.MakeBackgroundTheme(templateDocNode, commonOptions.Background);
            }
        }

        public void UpdateSecuritySelection(Dictionary<string, StepItem> flatOptimizationDict, ObservableCollection<AnalyzeCollectionModel> collection, Security security)
        {
            _Logger.Logger.Write(_Logger.LogLevel.Information, "Processing Security options - Device Encryption and BitLocker");
            _Logger.Logger.Write(_Logger.LogLevel.Debug, $"DeviceEncryption selected: {security.DeviceEncryption}");
            _Logger.Logger.Write(_Logger.LogLevel.Debug, $"Bitlocker selected: {security.Bitlocker}");

            _dal.UpdateCollection(flatOptimizationDict, collection, security.Firewall, TabType.Security, "Firewall");
            _dal.UpdateCollection(flatOptimizationDict, collection, security.Antivirus, TabType.Security, "Antivirus");
            _dal.UpdateCollection(flatOptimizationDict, collection, security.SecurityCenter, TabType.Security, "SecurityCenter");
            // Inverted like search and background: the step is selected when SmartScreen is not
            // kept.
            _dal.UpdateCollection(flatOptimizationDict, collection, !security.Smartscreen, TabType.Security, "Smartscreen");
            _dal.UpdateCollection(flatOptimizationDict, collection, security.Hvci, TabType.Security, "HVCI");
            _dal.UpdateCollection(flatOptimizationDict, collection, security.OneDrive, TabType.Security, "OneDrive");
            _dal.UpdateCollection(flatOptimizationDict, collection, security.DeviceEncryption, TabType.Security, "DeviceEncryption");
            _dal.UpdateCollection(flatOptimizationDict, collection, security.Bitlocker, TabType.Security, "Bitlocker");
        }

        /// <summary>
        /// Builds one command document per diff path in list order; the Cortana flag is set on the
        /// model only for later callers, since BuildInApp is not used in this method.
        /// </summary>
        public List<XmlDocument> ComposeCommonOptionsCommand(List<string> diffList, CommonOptionsModel optionsModel)
        {
            var commandList = new List<XmlDocument>();
            foreach (string diffPath in diffList)
            {
                // Throws InvalidOperationException when no embedded template matches the path,
                // which ends the whole loop.
                XmlDocument doc = GetBuildInCommonOptionsTemplate(diffPath);

                if (diffPath.Equals("Background.AllowSolidBackground"))
                {
                    _dal.MakeBackgroundTheme(doc, optionsModel.Background);
                }

                if (diffPath.Equals("WindowsSearch.KeepCortanaSearch"))
                {
                    optionsModel.BuildInApp.Cortana = true;
                }

                // Substring test, so every "WindowsUpdate.*" path is configured; any path other
                // than Enable or Disable passes false for both flags.
                if (diffPath.Contains(TabType.WindowsUpdate.ToString()))
                {
                    var windowsUpdateDal = new WindowsUpdateDal();
                    bool windowsUpdateSelected = false;
                    bool onlyPauseAllWindowsUpdate = false;
                    
                    if (diffPath.Equals("WindowsUpdate.Enable"))
                    {
                        windowsUpdateSelected = true;
                    }
                    else if (diffPath.Equals("WindowsUpdate.Disable"))
                    {
                        windowsUpdateSelected = true;
                        onlyPauseAllWindowsUpdate = true;
                    }

                    windowsUpdateDal.ConfigureWindowsUpdatePlan(doc, windowsUpdateSelected, onlyPauseAllWindowsUpdate);
                }

                if (doc != null)
                {
                    // Collection values are filled in before the document is added, so each
                    // command carries its current state.
                    var collectorXmlParser = new CollectorXMLParser(doc, new WMICollectorFactory());
                    collectorXmlParser.SetCollectionValues();
                    commandList.Add(doc);
                }
            }

            return commandList;
        }

        private string GetDiffStr(TabType type, string diff)
        {
            if (!Enum.IsDefined(typeof(TabType), type))
                throw new InvalidEnumArgumentException("type", (int)type, typeof(TabType));

            // A null diff means no change and becomes an empty string, which
            // GenerateCommonOptionTemplate filters out. Example: VisualEffect with diff "Balanced"
            // gives "VisualEffect.Balanced".
            return diff != null ? $"{type}.{diff}" : string.Empty;
        }

        /// <summary>
        /// Each string is also the embedded template name used by ComposeCommonOptionsCommand, so
        /// the Type.Diff format must match the resource file names.
        /// </summary>
        public List<string> GenerateCommonOptionTemplate(CommonOptionsModel currentCfg, CommonOptionsModel previousCfg)
        {
            return new List<string>
                       {
                           GetDiffStr(TabType.VisualEffect, currentCfg.VisualEffect.FindVisualEffectDiff(previousCfg.VisualEffect)),
                           GetDiffStr(TabType.HardwareAcceleration, currentCfg.VisualEffect.FindHardwareAccelerationDiff(previousCfg.VisualEffect)),
                           GetDiffStr(TabType.Notification, currentCfg.Notification.FindNotificationDiff(previousCfg.Notification)),
                           GetDiffStr(TabType.WindowsUpdate, currentCfg.WindowsUpdate.FindWindowsUpdateDiff(previousCfg.WindowsUpdate)),
                           GetDiffStr(TabType.OfficeUpdate, currentCfg.OfficeUpdate.FindOfficeUpdateDiff(previousCfg.OfficeUpdate)),
                           GetDiffStr(TabType.WindowsSearch, currentCfg.WindowsSearch.FindCortanaSearchDiff(previousCfg.WindowsSearch)),
                           GetDiffStr(TabType.WindowsSearch, currentCfg.WindowsSearch.FindSearchBoxAsIconDiff(previousCfg.WindowsSearch)),
                           GetDiffStr(TabType.Background, currentCfg.Background.FindSolidBackgroundDiff(previousCfg.Background)),
                           GetDiffStr(TabType.Background, currentCfg.Background.FindUserChangeBackgroundDiff(previousCfg.Background)),
                           GetDiffStr(TabType.Security, currentCfg.Security.FindFirewallDiff(previousCfg.Security)),
                           GetDiffStr(TabType.Security, currentCfg.Security.FindAntivirusDiff(previousCfg.Security)),
                           GetDiffStr(TabType.Security, currentCfg.Security.FindSecurityCenterDiff(previousCfg.Security)),
                           GetDiffStr(TabType.Security, currentCfg.Security.FindSmartscreenDiff(previousCfg.Security)),
                           GetDiffStr(TabType.Security, currentCfg.Security.FindHvciDiff(previousCfg.Security))
                       }.Where(i => !String.IsNullOrEmpty(i)).ToList();
        }

        public bool CheckSearchComponentExisted()
        {
            return CommonHelper.UwpExisted("Microsoft.Windows.Cortana") || CommonHelper.UwpExisted("Microsoft.549981C3F5F10");
        }

        private XmlDocument GetBuildInCommonOptionsTemplate(string resourcePath)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            XmlDocument buildInTemplateDoc;
            // Example: for "Background.AllowSolidBackground" the resource is
            // "<AssemblyName>.Templates.CommonOptions.Background.AllowSolidBackground.xml".
            string fullName = assembly.GetName().Name + ".Templates.CommonOptions." + resourcePath + ".xml";

            using (var templateStream = assembly.GetManifestResourceStream(fullName))
            {
                buildInTemplateDoc = new XmlDocument();
                buildInTemplateDoc.Load(templateStream ?? throw new InvalidOperationException());
            }
            return buildInTemplateDoc;
        }
    }
}
