using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Newtonsoft.Json;
using OSOT.Common;
using RalmeTec.BAL;
using RalmeTec.DataAccess;
using RalmeTec.LocalTemplate;
using RalmeTec.Model;
using RalmeTec.Model.AnalyzeModel;
using RalmeTec.Report;
using RalmeTec.RestoreMechanism;
using RalmeTec.ViewModel.AnalyzeViewModel;
using GroupItem = RalmeTec.Model.AnalyzeModel.GroupItem;
using MessageBox = System.Windows.MessageBox;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// The Analyze page: analyses a template on this machine, lets the user choose the items
    /// (one by one, by the common options or from a saved selection), exports the analysis and
    /// the selection, and optimizes the chosen items. After a reboot in the middle of an
    /// optimization it takes back its state and the optimization from OptimizeAfterReboot.
    /// </summary>
    public partial class Configuration : Page, IActionReceiver
    {
        /// <summary>
        /// Set by the template management page when a template was added, changed or deleted:
        /// the template list is read again the next time it opens.
        /// </summary>
        public static bool FlagNewTemplateAdd { get; set; }

        /// <summary>
        /// Reads a saved selection record in either form (see OptimizationRecord.ConvertSelectionRecord).
        /// </summary>
        public static OptimizationRecord ConvertSelectionRecord(string json)
        {
            return OptimizationRecord.ConvertSelectionRecord(json);
        }

        private readonly ICommonOptionsBal _commonOptionsBal = new CommonOptionsBal();
        private List<TemplateFile> _templates = new List<TemplateFile>();
        private LocalTemplateInfo _templateInfo;
        private CommonOptionsModel _commonOptions = new CommonOptionsModel();

        // The analysed template, its rows, and its group tree with the flat lookups the
        // optimization results page reads (steps keyed by group name + step name).
        private XmlDocument _templateDoc;
        private ObservableCollection<AnalyzeCollectionModel> _rows;
        private ObservableCollection<GroupItem> _groups;
        private List<GroupItem> _flatGroups;
        private Dictionary<string, StepItem> _flatSteps;

        public Configuration()
        {
            InitializeComponent();
            expCommonOptions.DataContext = _commonOptions;
            LoadTemplateList(TemplateCollectionManager.GetDefaultTemplateByOs());
            // Registered at once, so a restore started when the main window loads finds the page.
            OptimizeAfterReboot.UpdateReceivers(OptimizeAfterReboot.ReceiverCollection.CONFIGURATION, this);
        }

        /// <summary>
        /// Fills the template list and selects the template at path, or the first one.
        /// </summary>
        private void LoadTemplateList(string path)
        {
            _templates = TemplateCollectionManager.GetAllTemplateFiles();
            cmbTemplate.ItemsSource = _templates;
            cmbTemplate.SelectedItem = _templates.FirstOrDefault(file => file.Path == path) ?? _templates.FirstOrDefault();
        }

        private void cmbTemplate_DropDownOpened(object sender, EventArgs e)
        {
            if (FlagNewTemplateAdd)
            {
                FlagNewTemplateAdd = false;
                LoadTemplateList((cmbTemplate.SelectedItem as TemplateFile)?.Path);
            }
        }

        /// <summary>
        /// Loads the chosen template, drops the steps not meant for this system, analyses it
        /// and shows the result.
        /// </summary>
        private void btnAnalyze_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(cmbTemplate.SelectedItem is TemplateFile templateFile))
                {
                    return;
                }
                XmlDocument doc = TemplateCollectionManager.LoadTemplate(templateFile.Path);
                if (doc == null)
                {
                    MessageBox.Show(templateFile.Path + CAction.ErrXMLNotLoad, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                SelectTemplate(templateFile, doc);
                new OSFilterBAL().GetFilteredTemplate(doc, false);

                ProgressBar progressBar = new ProgressBar(doc, ActionName.Analyse);
                progressBar.ShowDialog();
                if (!progressBar.IsAnalysisDone)
                {
                    MessageBox.Show("The analysis of " + templateFile.Name + " failed.", CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                ShowAnalysis(doc);
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, ex);
                MessageBox.Show(ex.Message, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Makes the template the current one, for the page and for the pages and reports that
        /// name the template (CAction).
        /// </summary>
        private void SelectTemplate(TemplateFile templateFile, XmlDocument doc)
        {
            cmbTemplate.SelectedItem = templateFile;
            _templateInfo = LocalTemplateManager.GetTemplateInfoFromXML(doc);
            CAction.TemplateName = _templateInfo.Name;
            CAction.TemplateNameWithPrefix = templateFile.NameWithPreFix;
            CAction.TemplateFullPath = templateFile.Path;
            // The common options choose only steps of templates made for them.
            expCommonOptions.IsEnabled = bool.TryParse(_templateInfo.SupportCommonOptions, out bool supported) && supported;
        }

        /// <summary>
        /// Shows an analysed template: its rows in the group tree, each step selected as its
        /// row is, and the summary per category.
        /// </summary>
        private void ShowAnalysis(XmlDocument doc)
        {
            _templateDoc = doc;
            _rows = new AnalyzeCollectionBAL().getAnalyzeCollection(doc);
            _groups = new AnalyzeCollectionBAL().GetOptimizationCollection(doc);
            _flatGroups = new List<GroupItem>();
            _flatSteps = new Dictionary<string, StepItem>();
            foreach (GroupItem group in _groups)
            {
                GroupItem.Flatten(group, _flatGroups, _flatSteps);
            }
            foreach (AnalyzeCollectionModel row in _rows)
            {
                if (_flatSteps.TryGetValue(row.Entity + row.Step, out StepItem step))
                {
                    step.Analysis = row;
                    step.IsChecked = row.ValueChildIsChecked;
                }
            }
            TreeListViewAnalysis.ItemsSource = _groups;
            RefreshSelection();
            lvSummary.ItemsSource = CAction.AnalysisGraphData;
        }

        /// <summary>
        /// Selects or deselects a step, or every step below a group, with its analysis row.
        /// </summary>
        private static void SetSelection(object item, bool selected)
        {
            if (item is StepItem step)
            {
                step.IsChecked = selected;
                if (step.Analysis != null)
                {
                    step.Analysis.ValueChildIsChecked = selected;
                }
            }
            else if (item is GroupItem group)
            {
                foreach (object child in group.Children)
                {
                    SetSelection(child, selected);
                }
            }
        }

        /// <summary>
        /// Works out each group's check box from its steps and redraws the tree.
        /// </summary>
        private void RefreshSelection()
        {
            foreach (GroupItem group in _groups)
            {
                GroupItem.InitGroupSelection(group);
            }
            TreeListViewAnalysis.Items.Refresh();
        }

        private void chkItem_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            SetSelection(checkBox.DataContext, checkBox.IsChecked == true);
            RefreshSelection();
        }

        private void btnApplyCommonOptions_Click(object sender, RoutedEventArgs e)
        {
            if (_templateDoc == null)
            {
                return;
            }
            _commonOptionsBal.UpdateItemSelectionByCommonOptions(_flatSteps, _rows, _templateDoc, _commonOptions);
            RefreshSelection();
        }

        private void chkSyncToDefaultUser_Click(object sender, RoutedEventArgs e)
        {
            CommonOptionsModel.SyncToDefaultUser = chkSyncToDefaultUser.IsChecked == true;
        }

        /// <summary>
        /// Writes the analysis as an HTML report at the path the user picks.
        /// </summary>
        private void btnExportReport_Click(object sender, RoutedEventArgs e)
        {
            if (_rows == null)
            {
                return;
            }
            using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.Filter = "HTML files (*.html)|*.html";
                saveFileDialog.FileName = CAction.SuggestReportName();
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                try
                {
                    ReportWriter writer = CLI.ConsoleModel.NewAnalysisReport(_templateInfo.Name);
                    writer.SetAnalysisDetails(_rows);
                    writer.WriteTo(saveFileDialog.FileName, true);
                }
                catch (Exception ex)
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Error, ex);
                    MessageBox.Show(ex.Message, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Saves the selection, as the command line's -ApplyOptimization reads it.
        /// </summary>
        private void btnExportSelection_Click(object sender, RoutedEventArgs e)
        {
            if (_rows == null)
            {
                return;
            }
            using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.Filter = "JSON files (*.json)|*.json";
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                OptimizationRecord record = new OptimizationRecord
                {
                    TemplateName = CAction.TemplateNameWithPrefix,
                    CommonOptions = expCommonOptions.IsEnabled ? _commonOptions : null,
                    SupportedOsList = _templateInfo.supportedOSList,
                    TemplateItemList = _rows.Select(row => new TemplateItem(row.Entity, row.Step, row.ValueChildIsChecked)).ToList()
                };
                try
                {
                    File.WriteAllText(saveFileDialog.FileName, JsonConvert.SerializeObject(record));
                    MessageBox.Show(Properties.MessageBox.content_export_selection_suc, CAction.StrInformation, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Error, ex);
                    MessageBox.Show(Properties.MessageBox.content_export_selection_fail + " " + ex.Message, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Selects the items as a saved selection record (of either form) has them, and takes
        /// its common options.
        /// </summary>
        private void btnImportSelection_Click(object sender, RoutedEventArgs e)
        {
            if (_rows == null)
            {
                return;
            }
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.Filter = "JSON files (*.json)|*.json";
                if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                try
                {
                    OptimizationRecord record = OptimizationRecord.ConvertSelectionRecord(File.ReadAllText(openFileDialog.FileName));
                    if (record.CommonOptions != null)
                    {
                        _commonOptions = record.CommonOptions;
                        expCommonOptions.DataContext = _commonOptions;
                    }
                    foreach (TemplateItem item in record.TemplateItemList)
                    {
                        if (_flatSteps.TryGetValue(item.Entity + item.Step, out StepItem step))
                        {
                            SetSelection(step, item.IsSelected);
                        }
                    }
                    RefreshSelection();
                    MessageBox.Show(Properties.MessageBox.content_import_selection_suc, CAction.StrInformation, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Error, ex);
                    MessageBox.Show(Properties.MessageBox.content_import_selection_fail + " " + ex.Message, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Optimizes the selected items. The page's state is saved first, so that a step that
        /// reboots the machine can resume the optimization on this page afterwards.
        /// </summary>
        private void btnOptimize_Click(object sender, RoutedEventArgs e)
        {
            if (_templateDoc == null)
            {
                return;
            }
            // The selection goes into the analysed template, then the unselected steps are left
            // out of the copy that is optimized.
            foreach (XmlElement stepNode in _templateDoc.SelectNodes("//step"))
            {
                string key = ((XmlElement)stepNode.ParentNode).GetAttribute("name") + stepNode.GetAttribute("name");
                if (_flatSteps.TryGetValue(key, out StepItem step))
                {
                    stepNode.SetAttribute("defaultSelected", step.IsChecked ? "true" : "false");
                }
            }
            XmlDocument optimizeDoc = (XmlDocument)_templateDoc.Clone();
            foreach (XmlNode stepNode in optimizeDoc.SelectNodes("//step[@defaultSelected='false']"))
            {
                stepNode.ParentNode.RemoveChild(stepNode);
            }
            if (optimizeDoc.SelectNodes("//step").Count == 0)
            {
                MessageBox.Show("No optimization item is selected.", CAction.StrWarning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            const OptimizeAfterReboot.ReceiverCollection receiver = OptimizeAfterReboot.ReceiverCollection.CONFIGURATION;
            XmlDocument analysisDoc = _templateDoc;
            OptimizeAfterReboot.Instance.SaveState(new ComboSelectionAction(receiver, "comboSelection", CAction.TemplateNameWithPrefix));
            OptimizeAfterReboot.Instance.SaveState(new RenderAnalysisResultAction(receiver, "renderAnalysisResult", ref analysisDoc));
            OptimizeAfterReboot.Instance.SaveState(new RestoreUserSelectionForOptimization(receiver, "restoreUserSelection", CommonOptionsModel.SyncToDefaultUser ? 1 : 0));
            RunOptimization(optimizeDoc);
        }

        /// <summary>
        /// Runs the optimization, hands the result to the optimization results page through the
        /// application's properties and shows a new results page, which saves it for History.
        /// </summary>
        private void RunOptimization(XmlDocument optimizeDoc)
        {
            new ProgressBar(optimizeDoc, ActionName.Optimize).ShowDialog();

            // A step of an earlier optimization of the same analysis shows no result of it.
            foreach (StepItem step in _flatSteps.Values)
            {
                step.Result = null;
                step.IsVisibleInResult = false;
            }
            Optimize.FlagIsFirstLoad = true;
            Application.Current.Properties["OptimizeResult"] = optimizeDoc;
            Application.Current.Properties["OptimizationTreeListResult"] = _groups;
            Application.Current.Properties["OptimizationTreeListFlatResult"] = _flatSteps;
            Application.Current.Properties["FlatGroupList"] = _flatGroups;

            if (Window.GetWindow(this)?.FindName("tabOptimize") is TabItem tabOptimize)
            {
                tabOptimize.IsSelected = true;
            }
        }

        /// <summary>
        /// Replays a saved action after a reboot, in the order the page saved them: the
        /// template, the analysis with the selection, the default-user choice, then the
        /// optimization where it stopped.
        /// </summary>
        public bool RestoreState(IActions actionObj)
        {
            try
            {
                switch (actionObj)
                {
                    case ComboSelectionAction comboSelection:
                        TemplateFile templateFile = _templates.FirstOrDefault(file => file.NameWithPreFix == comboSelection.TemplateName);
                        if (templateFile == null)
                        {
                            return false;
                        }
                        SelectTemplate(templateFile, TemplateCollectionManager.LoadTemplate(templateFile.Path));
                        return true;
                    case RenderAnalysisResultAction renderAnalysisResult:
                        ShowAnalysis(renderAnalysisResult.AnalysisResult);
                        return true;
                    case RestoreUserSelectionForOptimization userSelection:
                        CommonOptionsModel.SyncToDefaultUser = userSelection.CheckBoxStates == 1;
                        chkSyncToDefaultUser.IsChecked = CommonOptionsModel.SyncToDefaultUser;
                        return true;
                    case RestoreOptimization optimization:
                        RunOptimization(optimization.OptimizationResult);
                        return true;
                }
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, ex);
            }
            return false;
        }
    }
}
