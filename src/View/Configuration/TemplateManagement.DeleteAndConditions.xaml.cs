/*
 * Handles the template management page's commit results, template deletion and OS selection, and
 * its editor for a step's enabling condition. The condition editor works in two directions.
 * FillConditionParam copies a step's condition XML into the controls, and SetStepConditionParams
 * turns the controls back into a dictionary that FillStepCondition merges into xmlDocAddStep. Each
 * editing control sets a focus flag on GotFocus and clears it on LostFocus. Its change handler
 * rewrites the step only while that flag is set, so values that code assigns to an unfocused
 * control, as FillConditionParam does, never trigger a write. Shared page state includes xmlDoc,
 * xmlDocAddStep, commitType, newVersion and currentVersion.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using System.Windows.Documents;
using System.Windows.Shell;
using Microsoft.Win32;
using RalmeTec.LocalTemplate;
using RalmeTec.View;
using System.Xml.XPath;
using RalmeTec.ViewModel.TemplateManagementViewModel;
using RalmeTec.ViewModel.GeneralizeModel;
using RalmeTec.Model;
using RalmeTec.DataAccess;
using RalmeTec.Common;
using RalmeTec.Properties;
using RalmeTec.BAL;
using System.Xml.Linq;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : Page
    {
        /// <summary>
        /// Handles the end of a publish or update commit by its integer result: 0 shows a failure,
        /// 1 saves the template and refreshes the page, and 2 reports a wrong author key. A null or
        /// non-int result skips everything, including the reset of newVersion at the end.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null && e.Result is int)
            {
                int result = (int)e.Result;

                switch (result)
                {
                    // The failure text depends on commitType, and a commitType other than Publish
                    // or Update shows no message.
                    case 0:
                        switch (commitType)
                        {
                            case CommitType.Publish:
                                System.Windows.Forms.MessageBox.Show("Publish template to community failed", OSOT.Common.CAction.StrError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;

                            case CommitType.Update:
                                System.Windows.Forms.MessageBox.Show("Update template to community failed", OSOT.Common.CAction.StrError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                        }
                        break;

                    case 1:
                        // The selected template's own path is the default save target; a path with
                        // the postfix is redirected below.
                        string filePath = SelectedTemplateFileViewModel.TemplateFile.Path;

                        // Templates whose path ends with the Renvivan postfix are not written back
                        // to that path. They are saved as "<Id>.xml" in the Renvivan template
                        // folder. For example, Id "abc" is saved as "<folder>\abc.xml".
                        if (filePath.EndsWith(TemplateCollectionManager.RENVIVAN_TEMPLATE_NAME_POSTFIX))
                        {
                            string renvivanTemplatePath = LocalTemplateManager.GetRenvivanTemplatePath();
                            string xmlFileName = SelectedTemplateFileViewModel.TemplateFile.TemplateInfo.Id + ".xml";
                            filePath = Path.Combine(renvivanTemplatePath, xmlFileName);
                        }

                        // The page's in-memory xmlDoc is what gets written, so the saved file
                        // reflects every edit made on the page before the commit.
                        xmlDoc.Save(filePath);

                        SelectedTemplateFileViewModel.Name = this.templateName.Text;
                        // TemplateInfo is rebuilt from the saved document so that the change log
                        // shown next, and any later lookups, see the committed content.
                        SelectedTemplateFileViewModel.TemplateFile.TemplateInfo = LocalTemplateManager.GetTemplateInfoFromXML(xmlDoc);
                        this.templateChangeLog.Text = this.FormatChangLog(SelectedTemplateFileViewModel.TemplateFile.TemplateInfo.ChangeLogs);
                        // A non-empty newVersion replaces both the shown version and
                        // currentVersion. For example, with newVersion "1.1" both become "1.1".
                        // Otherwise whatever the version box shows becomes currentVersion.
                        if (newVersion != null && newVersion != string.Empty)
                        {
                            this.templateVersion.Text = newVersion;
                            this.currentVersion = newVersion;
                        }
                        else
                        {
                            this.currentVersion = this.templateVersion.Text;
                        }
                        switch (commitType)
                        {
                            case CommitType.Publish:
                                System.Windows.Forms.MessageBox.Show("Publish template to community successfully", OSOT.Common.CAction.StrInformation, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                // Once published, the template is treated as existing, so the next
                                // commit on it runs as an Update.
                                commitType = CommitType.Update;
                                break;

                            case CommitType.Update:
                                System.Windows.Forms.MessageBox.Show("Update template to community successfully", OSOT.Common.CAction.StrInformation, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                break;
                        }
                        // The shared Configuration flag is raised here and again after a delete.
                        Configuration.FlagNewTemplateAdd = true;
                        break;

                    case 2:
                        System.Windows.Forms.MessageBox.Show("Author Key is not correct", OSOT.Common.CAction.StrError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
                // Cleared after every int result so that a version from this commit cannot be
                // applied by a later one.
                newVersion = string.Empty;
            }
        }

        /// <summary>
        /// Only a template file entry is acted on; selecting a directory, or nothing, makes
        /// DeleteAction do nothing.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteAction(this.treeViewTemplateFiles.SelectedItem);
        }

        /// <summary>
        /// Deletes a template after a Yes/No confirmation. It removes the file from its directory
        /// in both the model list and the view-model list, deletes a matching key file if one
        /// exists, and then deletes the template file from disk.
        /// </summary>
        private void DeleteAction(Object obj)
        {
            if (obj is TemplateFileViewModel)
            {
                TemplateFileViewModel templateFileViewModel = obj as TemplateFileViewModel;
                string templateName = templateFileViewModel.TemplateFile.Name;
                string templatePath = templateFileViewModel.TemplateFile.Path;
                TemplateDirectory templateDirectory = templateFileViewModel.TemplateFile.ParentNode;
                if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_delete_template_question + " " + templateName + " ?", OSOT.Common.CAction.StrWarning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                {
                    // Every directory is checked with Equals against the file's parent, and both
                    // lists are updated so that the tree and the model stay in step.
                    foreach (TemplateDirectoryViewModel templateDirectoryViewModel in this.TemplateDirectories)
                    {
                        if (templateDirectoryViewModel.TemplateDirectory.Equals(templateDirectory))
                        {
                            templateDirectoryViewModel.TemplateDirectory.TemplateFiles.Remove(templateFileViewModel.TemplateFile);
                            templateDirectoryViewModel.TemplateFiles.Remove(templateFileViewModel);
                        }
                    }

                    //Check if there is key file
                    string keyFileName = LocalTemplateManager.GetTemplateInfoFromXML(this.xmlDoc).Id + ".key";
                    // The key file name uses the Id in the page's loaded xmlDoc and is looked for
                    // in the template's own folder. For example, Id "abc" and path "C:\t\x.xml"
                    // give "C:\t\abc.key".
                    string tKeyFile = Path.Combine(Path.GetDirectoryName(templatePath), keyFileName);
                    string tTemplateName = string.Empty;
                    // The key file is deleted only when ExistKeyFile reports one for this template
                    // and the file is actually present.
                    if (ExistKeyFile(templateFileViewModel, out tTemplateName) && File.Exists(tKeyFile))
                    {
                        File.Delete(tKeyFile);
                    }

                    File.Delete(templatePath);
                    // Clearing the selection drops the page's link to the entry that was just
                    // removed.
                    this.Selected = null;
                    Configuration.FlagNewTemplateAdd = true;
                }
            }
        }

        /// <summary>
        /// Ticks each OS whose OSId appears in the template's comma-separated supported list and
        /// unticks all the others. For example, "Win7,Win10" gives two entries, and only the OSs
        /// with those exact ids are selected. Entries are not trimmed, so " Win10" would not match
        /// "Win10".
        /// </summary>
        private void btnAuto_Click(object sender, RoutedEventArgs e)
        {
            object obj = this.treeViewTemplateFiles.SelectedItem;
            if (obj is TemplateFileViewModel)
            {
                TemplateFileViewModel templateFileViewModel = obj as TemplateFileViewModel;
                string[] templateSupportedOSs = LocalTemplateManager.GetTemplateSupportedOS(templateFileViewModel.TemplateFile).Split(new char[] { ',' });
                foreach (OSInfo osInfo in OsCollection)
                {
                    bool checkedFlag = false;
                    foreach(string supportedOs in templateSupportedOSs) {
                        if (osInfo.OSId.Equals(supportedOs)){
                            checkedFlag = true;
                            break;
                        }
                    }
                    // Every OS is assigned, so any earlier manual selection is overwritten.
                    osInfo.IsSelected = checkedFlag ? true : false;
                }

            }
        }

        /// <summary>
        /// Collects template names from the model lists, directory by directory, in list order.
        /// Duplicates are kept and directories with no files add nothing.
        /// </summary>
        public List<string> GetAllTemplateNames()
        {
            List<string> templates = new List<string>();
            string tmpName = string.Empty;
            foreach (TemplateDirectoryViewModel templateCategoryViewModel in this.TemplateDirectories)
            {
                foreach (TemplateFile templateFile in templateCategoryViewModel.TemplateDirectory.TemplateFiles)
                {
                    tmpName = templateFile.Name;
                    templates.Add(tmpName);
                }
            }
            return templates;
        }

        /// <summary>
        /// Takes the link text from the hyperlink's first inline, read as a Run, and starts it as a
        /// process target.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            string text = (hyperlink.Inlines.FirstOrDefault() as Run).Text;
            // With empty text the event is left unhandled and nothing is started.
            if (text != null && text != "")
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(text));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Records the selected template's Id in viewId, then switches the main window's tab
        /// control to the tab named "tabPublicTemplate".
        /// </summary>
        private void btnView_Click(Object sender, RoutedEventArgs e)
        {
            object selectedItem = this.treeViewTemplateFiles.SelectedItem;
            if (selectedItem is TemplateFileViewModel)
            {
                viewId = (selectedItem as TemplateFileViewModel).TemplateFile.TemplateInfo.Id;
                MainWindow mainWindow = System.Windows.Window.GetWindow(sender as DependencyObject) as MainWindow;
                // The tab switch happens only when the page is hosted in a MainWindow; viewId is
                // set either way.
                if (mainWindow != null)
                {
                    System.Windows.Controls.TabControl tabControlTarget = mainWindow.tabControlEvteTo;
                    TabItem tabItemTarget = tabControlTarget.FindName("tabPublicTemplate") as TabItem;
                    tabControlTarget.SelectedItem = tabItemTarget;
                }
            }
        }

        /// <summary>
        /// Index 0 of cmbEnablerule is the state in which both condition grids collapse, so this
        /// reset means no condition. The text fields are emptied and both operator combos return to
        /// their first items.
        /// </summary>
        private void SetDefaultConditonParam()
        {
            cmbEnablerule.SelectedIndex = 0;
            txtConditionKey.Text = "";
            cmbConditionOperator.SelectedIndex = 0;
            txtConditionValue.Text = "";
            txtWMIQuery.Text = "";
            cmbWMIQueryOperator.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies key, operator and value from a condition into the common fields. Each ".//"
        /// lookup takes the first matching descendant, and a missing node leaves its field at the
        /// reset default.
        /// </summary>
        private void SetCommonCondition(XmlNode conditionNode)
        {
            XmlNode key = conditionNode.SelectSingleNode(".//key");
            if (key != null)
            {
                txtConditionKey.Text = key.InnerText;
            }
            XmlNode op = conditionNode.SelectSingleNode(".//operator");
            if (op != null)
            {
                // The case order must match the item order of cmbConditionOperator.
                // SetConditionOperator writes the item's text back, so these labels and the items'
                // text must agree for a step to round-trip. Unknown text keeps the current index.
                switch (op.InnerText)
                {
                    case "Contains":
                        cmbConditionOperator.SelectedIndex = 0;
                        break;
                    case "Equals":
                        cmbConditionOperator.SelectedIndex = 1;
                        break;
                    case "In":
                        cmbConditionOperator.SelectedIndex = 2;
                        break;
                    case "Not contain":
                        cmbConditionOperator.SelectedIndex = 3;
                        break;
                    case "Not equal":
                        cmbConditionOperator.SelectedIndex = 4;
                        break;
                    case "Not in":
                        cmbConditionOperator.SelectedIndex = 5;
                        break;
                }
            }
            XmlNode value = conditionNode.SelectSingleNode(".//value");
            if (value != null)
            {
                txtConditionValue.Text = value.InnerText;
            }
        }

        /// <summary>
        /// The WMI form of SetCommonCondition maps the two result operators to indexes 0 and 1; any
        /// other text leaves the combo unchanged.
        /// </summary>
        private void SetWMICondition(XmlNode conditionNode)
        {
            XmlNode query = conditionNode.SelectSingleNode(".//query");
            if (query != null)
            {
                txtWMIQuery.Text = query.InnerText;
            }
            XmlNode op = conditionNode.SelectSingleNode(".//operator");
            if (op != null)
            {
                switch (op.InnerText)
                {
                    case "Result is Empty":
                        cmbWMIQueryOperator.SelectedIndex = 0;
                        break;
                    case "Result is Not Empty":
                        cmbWMIQueryOperator.SelectedIndex = 1;
                        break;
                }
            }
        }

        /// <summary>
        /// Only the first condition under the first conditions node is loaded. A null step, a
        /// missing node, or an unknown type leaves the defaults, which means no condition.
        /// </summary>
        private void FillConditionParam(XmlNode stepNode)
        {
            //Set default values of condition
            SetDefaultConditonParam();
            if (stepNode != null)
            {
                XmlNode conditionsNode = stepNode.SelectSingleNode(".//conditions");
                if (conditionsNode != null)
                {
                    XmlNode conditionNode = conditionsNode.SelectSingleNode(".//condition");
                    if (conditionNode != null)
                    {
                        XmlNode conditionTypeNode = conditionNode.SelectSingleNode(".//type");
                        if (conditionTypeNode != null)
                        {
                            string conditionType = conditionTypeNode.InnerText;
                            switch (conditionType)
                            {
                                // These indexes must follow the order of cmbEnablerule's items,
                                // because cmbEnablerule_SelectionChanged uses the same numbers to
                                // choose the visible grid and the key label.
                                case "Command":
                                    cmbEnablerule.SelectedIndex = 1;
                                    SetCommonCondition(conditionNode);
                                    break;
                                case "Registry value":
                                    cmbEnablerule.SelectedIndex = 2;
                                    SetCommonCondition(conditionNode);
                                    break;
                                case "System environment":
                                    cmbEnablerule.SelectedIndex = 3;
                                    SetCommonCondition(conditionNode);
                                    break;
                                case "WMI query":
                                    cmbEnablerule.SelectedIndex = 4;
                                    SetWMICondition(conditionNode);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This and the other focus flags below mark a change as made by the user.
        /// </summary>
        private void cmbEnablerule_GotFocus(object sender, RoutedEventArgs e)
        {
            bEnableruleFocus = true;
        }

        private void cmbEnablerule_LostFocus(object sender, RoutedEventArgs e)
        {
            bEnableruleFocus = false;
        }

        /// <summary>
        /// Shows the grid for the chosen rule type: index 1 uses the command label, 2 and 3 use the
        /// key label, 4 shows the WMI grid, and 0 or anything else hides both.
        /// </summary>
        private void cmbEnablerule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The grids can be null if this fires before they are created. In that case only the
            // visibility update is skipped.
            if (gridCondition != null && gridWMIQuery != null)
            {
                switch (cmbEnablerule.SelectedIndex)
                {
                    case 0:
                    default:
                        gridCondition.Visibility = Visibility.Collapsed;
                        gridWMIQuery.Visibility = Visibility.Collapsed;
                        break;
                    case 1:
                        {
                            gridCondition.Visibility = Visibility.Visible;
                            gridWMIQuery.Visibility = Visibility.Collapsed;
                            lblKey.Content = _commandLabelText;
                            break;
                        }
                    case 2:
                        {
                            gridCondition.Visibility = Visibility.Visible;
                            gridWMIQuery.Visibility = Visibility.Collapsed;
                            lblKey.Content = _keyLabelText;
                            break;
                        }
                    case 3:
                        {
                            gridCondition.Visibility = Visibility.Visible;
                            gridWMIQuery.Visibility = Visibility.Collapsed;
                            lblKey.Content= _keyLabelText;
                            break;
                        }
                    case 4:
                        {
                            gridCondition.Visibility = Visibility.Collapsed;
                            gridWMIQuery.Visibility = Visibility.Visible;
                            break;
                        }
                }
            }

            // Even while the grids are still null, a focused change still rewrites the step.
            if (bEnableruleFocus)
            {
                SetStepConditionParams();
            }
        }

        /// <summary>
        /// Rebuilds the step's condition from the current controls and previews the result. For
        /// example, a Command rule with key "ver", operator Equals and an empty value sends {type:
        /// Command, key: ver, operator: Equals}; the empty value is left out.
        /// </summary>
        private void SetStepConditionParams()
        {
            Dictionary<string, string> dicConditionParams = new Dictionary<string, string>();
            SetConditionType(ref dicConditionParams);
            if (cmbEnablerule != null)
            {
                // A FieldValue outside these four sends only the type entry.
                switch ((cmbEnablerule.SelectedItem as ComboBoxOption).FieldValue)
                {
                    case "Command":
                    case "Registry value":
                    case "System environment":
                        SetConditionKey(ref dicConditionParams);
                        SetConditionOperator(ref dicConditionParams);
                        SetConditionValue(ref dicConditionParams);
                        break;
                    case "WMI query":
                        SetConditionWMI(ref dicConditionParams);
                        SetWMIOperator(ref dicConditionParams);
                        break;
                }
            }
            // FillStepCondition returns the document that replaces xmlDocAddStep, so later edits
            // build on it.
            xmlDocAddStep = objStepXMLBAL.FillStepCondition(xmlDocAddStep, dicConditionParams);
            // Parsing into an XDocument and calling ToString gives indented XML for the preview.
            XDocument doc = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
            txtPreview.Text = doc.ToString();
            btnAddStep.IsEnabled = true;
            btnAddStepClear.IsEnabled = true;
            // On an existing step the edit is marked, so it is written back into the template.
            if (!flagAddInTemplate)
            {
                bStepModified = true;
                btnReset.IsEnabled = true;
                ((Step)treeViewTemplate.SelectedItem).IsChanged = true;
            }
        }

        /// <summary>
        /// Falls back to the first rule when nothing is selected. Each call builds a fresh
        /// dictionary, and each key is added at most once, because Add throws on a duplicate key.
        /// Only one of the two "operator" writers runs per call.
        /// </summary>
        private void SetConditionType(ref Dictionary<string, string> dicConditionParams)
        {
            if (cmbEnablerule != null)
            {
                if (cmbEnablerule.SelectedItem == null)
                {
                    cmbEnablerule.SelectedIndex = 0;
                }
                ComboBoxOption conditionType = cmbEnablerule.SelectedItem as ComboBoxOption;
                dicConditionParams.Add("type", conditionType.FieldValue);
            }
        }

        /// <summary>
        /// An empty key is left out entirely. Whitespace is kept as typed.
        /// </summary>
        private void SetConditionKey(ref Dictionary<string, string> dicConditionParams)
        {
            if (txtConditionKey != null)
            {
                string key = txtConditionKey.Text;
                if (!key.Equals(string.Empty))
                {
                    dicConditionParams.Add("key", key);
                }
            }
        }

        /// <summary>
        /// Stores the selected item's text as the operator, selecting the first item when none is
        /// chosen.
        /// </summary>
        private void SetConditionOperator(ref Dictionary<string, string> dicConditionParams)
        {
            if (cmbConditionOperator != null)
            {
                if (cmbConditionOperator.SelectedItem == null)
                {
                    cmbConditionOperator.SelectedIndex = 0;
                }
                ComboBoxItem op = cmbConditionOperator.SelectedItem as ComboBoxItem;
                dicConditionParams.Add("operator", op.Content.ToString());
            }
        }

        private void SetConditionValue(ref Dictionary<string, string> dicConditionParams)
        {
            if (txtConditionValue != null)
            {
                string value = txtConditionValue.Text;
                if (!value.Equals(string.Empty))
                {
                    dicConditionParams.Add("value", value);
                }
            }
        }

        private void SetConditionWMI(ref Dictionary<string, string> dicConditionParams)
        {
            if (txtWMIQuery != null)
            {
                string query = txtWMIQuery.Text;
                if (!query.Equals(string.Empty))
                {
                    dicConditionParams.Add("query", query);
                }
            }
        }

        /// <summary>
        /// Uses the same "operator" key as the common condition; the type entry tells the two
        /// apart.
        /// </summary>
        private void SetWMIOperator(ref Dictionary<string, string> dicConditionParams)
        {
            if (cmbWMIQueryOperator != null)
            {
                if (cmbWMIQueryOperator.SelectedItem == null)
                {
                    cmbWMIQueryOperator.SelectedIndex = 0;
                }
                ComboBoxItem wmiOp = cmbWMIQueryOperator.SelectedItem as ComboBoxItem;
                dicConditionParams.Add("operator", wmiOp.Content.ToString());
            }
        }

        private void txtConditionKey_GotFocus(object sender, RoutedEventArgs e)
        {
            bConditionKeyFocus = true;
        }

        private void txtConditionKey_LostFocus(object sender, RoutedEventArgs e)
        {
            bConditionKeyFocus = false;
        }

        /// <summary>
        /// While focused, every keystroke rebuilds the step XML and the preview.
        /// </summary>
        private void conditionKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bConditionKeyFocus)
            {
                SetStepConditionParams();
            }
        }

        private void cmbConditionOperator_GotFocus(object sender, RoutedEventArgs e)
        {
            bOperatorFocus = true;
        }

        private void cmbConditionOperator_LostFocus(object sender, RoutedEventArgs e)
        {
            bOperatorFocus = false;
        }

        private void cmbConditionOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bOperatorFocus)
            {
                SetStepConditionParams();
            }
        }

        private void txtConditionValue_GotFocus(object sender, RoutedEventArgs e)
        {
            bConditionValueFocus = true;
        }

        private void txtConditionValue_LostFocus(object sender, RoutedEventArgs e)
        {
            bConditionValueFocus = false;
        }

        private void conditionValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bConditionValueFocus)
            {
                SetStepConditionParams();
            }
        }

        private void txtWMIQuery_GotFocus(object sender, RoutedEventArgs e)
        {
            bQueryFocus = true;
        }

        private void txtWMIQuery_LostFocus(object sender, RoutedEventArgs e)
        {
            bQueryFocus = false;
        }

        /// <summary>
        /// This runs on selection changes. Typing moves the caret and raises it, and so can caret
        /// moves with no text change, which rebuild the step with the same text.
        /// </summary>
        private void txtWMIQuery_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (bQueryFocus)
            {
                SetStepConditionParams();
            }
        }

        private void cmbWMIQueryOperator_GotFocus(object sender, RoutedEventArgs e)
        {
            bWMIOperatorFocus = true;
        }

        private void cmbWMIQueryOperator_LostFocus(object sender, RoutedEventArgs e)
        {
            bWMIOperatorFocus = false;
        }

        private void cmbWMIQueryOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bWMIOperatorFocus)
            {
                SetStepConditionParams();
            }
        }

        /// <summary>
        /// Each keystroke installs a new filter built from the lower-cased search text, so the step
        /// tree is re-filtered with the current text. The filter is only applied when the default
        /// view is an ItemCollection.
        /// </summary>
        private void txt_searchbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var collection = System.Windows.Data.CollectionViewSource.GetDefaultView(treeViewTemplate.Items) as ItemCollection;
            if (collection != null)
            {
                SearchStepByNameFilter f = new SearchStepByNameFilter(txt_searchbox.Text.ToLower());
                collection.Filter = f.FilterStep;
            }
        }

        /// <summary>
        /// Applies only to a selected group that passes validation. The checkbox state is written
        /// to the group as lower-case "true" or "false" under "expanded", and Reset is enabled.
        /// </summary>
        private void chkexp_Checked(object sender, RoutedEventArgs e)
        {
            object obj = this.treeViewTemplate.SelectedItem;
            if (obj is Group && ValidateStepOrGroupForProperties("Group"))
            {
                int intGroupId = (obj as Group).Id;
                SetPropertyForGroup(intGroupId, "expanded", chkexp.IsChecked.ToString().ToLower());
                btnReset.IsEnabled = true;
            }
            
        }
    }
}
