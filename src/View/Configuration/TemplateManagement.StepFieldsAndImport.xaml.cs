/*
 * Handles the step editor and the template import and export buttons of the template management
 * page. Each step field has a focus flag that gates its change handler, so that only user edits
 * call SetStep. SetStep writes the fields into the single step element of xmlDocAddStep, then
 * refreshes the XML preview and the button states. The OS and release-version buttons seed dialogs
 * from the current values and feed the results back through FillRunOnOsCombo or
 * FillRunOnReleaseVersionCombo before calling SetStep. When an existing step is being edited
 * (flagAddInTemplate false), each edit also marks the tree's selected Step as changed and enables
 * Reset, while AddStep_Click switches to add mode with a fresh document. Import copies a chosen
 * XML file into My Templates and keeps the uid and version of a template that has a key file;
 * export writes either the template XML or an HTML report.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;
using OSOT.Common;
using System.Xml.Linq;
using RalmeTec.Model;
using RalmeTec.ViewModel;
using TemplateManagementViewModel = RalmeTec.ViewModel.TemplateManagementViewModel;
using RalmeTec.LocalTemplate;
using Microsoft.Win32.TaskScheduler;
using RalmeTec.Common;
using System.ServiceProcess;
using System.Management;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : Page
    {

        /*
         * WPF Combobox 채우기
         * 동작 OS 리스트 채우기
         */
        private void FillRunOnOsCombo(string strRunOnOsValue)
        {
            // Rebuilds cmbRunOnOS from a dialog result string. Entries are separated by U+0002,
            // and each entry holds a tag and a caption separated by U+0004. For example,
            // "t1<U+0004>A<U+0002>t2<U+0004>B" yields two items tagged t1 and t2 that show A and
            // B.
            try
            {
                // Clearing first means an empty result leaves the combo empty, which SetStep then
                // turns into removing the runOnOs attribute.
                this.cmbRunOnOS.Items.Clear();

                if (strRunOnOsValue != string.Empty)
                {
                    List<string> strOsList = new List<string>(strRunOnOsValue.Split('\u0002')); //delimeter unified to U+0002
                    if (strOsList != null)
                    {
                        foreach (String strOs in strOsList)
                        {
                            ComboBoxItem cbo = new ComboBoxItem();
                            // An entry without U+0004 makes index 1 out of range. The exception
                            // lands in the catch below, and any items added before that entry stay
                            // in the combo.
                            cbo.Content = strOs.Split('\u0004')[1];
                            // The Tag is the value that SetStep and btnEditOS_Click join with
                            // commas into runOnOs; the Content is only the caption shown to the
                            // user.
                            cbo.Tag = strOs.Split('\u0004')[0];
                            this.cmbRunOnOS.Items.Add(cbo);
                        }
                        // The first entry is shown as selected. Callers run SetStep themselves
                        // after this method, so this selection does not write the XML on its own.
                        this.cmbRunOnOS.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception error)
            {
                // The error is only reported and the method returns normally, so the caller goes
                // on to SetStep with whatever the combo holds at that point.
                System.Windows.Forms.MessageBox.Show(error.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Keeps only the text before the first U+0004. A result without U+0004 is used whole, and
        /// an empty result clears the box, because splitting an empty string still yields one empty
        /// element.
        /// </summary>
        private void FillRunOnReleaseVersionCombo(string strRunOnOsValue)
        {
            try
            {
                // The dialog gives one rule and its caption, separated by U+0004, or nothing for
                // no rule; the rule goes into the release id box, which SetStep writes.
                this.txtaddStepOsReleaseId.Text = strRunOnOsValue.Split('\u0004')[0];
            }
            catch (Exception error)
            {
                System.Windows.Forms.MessageBox.Show(error.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the release-version dialog for the step under edit, seeded with the rule currently
        /// typed, and on OK copies the chosen rule back into the text box and the step XML.
        /// </summary>
        private void btnEditReleaseVer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selection is a Step while an existing step is edited, and a Group while a
                // new step is being added under it.
                var obj = this.treeViewTemplate.SelectedItem;
                XmlNode xmlNodeStep = null;

                if (obj is Step)
                {
                    Step step = (Step)this.treeViewTemplate.SelectedItem;
                    // The selected Step's Id is put into the XPath as a number; for example, Id 7
                    // gives //step[@Id=7]. Without a Step selection, the first step element in the
                    // document is used.
                    xmlNodeStep = xmlDocAddStep.SelectSingleNode("//step[@Id=" + step.Id.ToString() + "]");
                }
                else
                {
                    xmlNodeStep = xmlDocAddStep.SelectSingleNode("//step");
                }

                XmlAttribute xmlAttribOsReleaseId = null;
                if (xmlNodeStep != null)
                {
                    xmlAttribOsReleaseId = xmlNodeStep.Attributes["osReleaseId"];
                }

                // As with the OS dialog, the dialog gets a newly created attribute holding the
                // rule shown in txtaddStepOsReleaseId.
                xmlAttribOsReleaseId = xmlDocAddStep.CreateAttribute("osReleaseId");
                if (xmlAttribOsReleaseId != null)
                {
                    // The seed is whatever text the box holds, valid or not; the dialog
                    // constructor decides whether it can use it.
                    String strOsValues = this.txtaddStepOsReleaseId.Text;
                    xmlAttribOsReleaseId.Value = strOsValues;
                }

                ReleaseVersionSelection relVerSelDlg = null;

                try
                {
                    // A CustomException from the constructor is shown with the OS filter error
                    // caption, and the handler ends without changing the field or the XML.
                    relVerSelDlg = new ReleaseVersionSelection(xmlAttribOsReleaseId);
                }
                catch (CustomException ex)
                {
                    MessageBox.Show(ex.Message, Properties.MessageBox.content_os_filter_error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Only OSSELECTION_OK applies the result; any other outcome leaves the text box
                // and the XML as they were.
                if (relVerSelDlg.ShowDialog() == ReleaseVersionSelection.WindowAction.OSSELECTION_OK)
                {
                    FillRunOnReleaseVersionCombo(relVerSelDlg.GetResult());

                    // While the name is empty, the rule stays only in the text box, because
                    // SetStep treats a nameless step as incomplete and locks the action controls.
                    if (txtaddStepName.Text.Equals(""))
                        return;

                    // SetStep copies the text box into the osReleaseId attribute and refreshes the
                    // preview.
                    SetStep();
                    // While a new step is added a group is selected: only an existing step is marked.
                    if (!flagAddInTemplate)
                    {
                        Step step = (Step)this.treeViewTemplate.SelectedItem;
                        step.IsChanged = true;

                        // Every edit of an existing step in this file sets bStepModified and
                        // enables Reset together.
                        bStepModified = true;
                        btnReset.IsEnabled = true;
                    }
                }
            }
            catch (Exception error)
            {
                // Any other exception is shown in a message box instead of leaving the handler.
                System.Windows.Forms.MessageBox.Show(error.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the OS selection dialog seeded with the tags currently in cmbRunOnOS, and on OK
        /// rebuilds the combo from the dialog result and rewrites the step XML.
        /// </summary>
        private void btnEditOS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var obj = this.treeViewTemplate.SelectedItem;
                XmlNode xmlNodeStep = null;

                if (obj is Step)
                {
                    Step step = (Step)this.treeViewTemplate.SelectedItem;
                    xmlNodeStep = xmlDocAddStep.SelectSingleNode("//step[@Id=" + step.Id.ToString() + "]");
                }
                else
                {
                    xmlNodeStep = xmlDocAddStep.SelectSingleNode("//step");
                }

                XmlAttribute xmlAttribRunOnOs = null;
                if (xmlNodeStep != null)
                {
                    xmlAttribRunOnOs = xmlNodeStep.Attributes["runOnOs"];
                }

                // The seed is a new runOnOs attribute filled from the combo items, so the dialog
                // starts from what the editor currently shows.
                xmlAttribRunOnOs = xmlDocAddStep.CreateAttribute("runOnOs");
                if (xmlAttribRunOnOs != null)
                {
                    String strOsValues = string.Empty;
                    // Tags are joined with commas: items tagged a and b give "a,b", and an empty
                    // combo gives an empty value.
                    foreach (ComboBoxItem item in this.cmbRunOnOS.Items)
                    {
                        if (strOsValues == string.Empty)
                            strOsValues = item.Tag.ToString();
                        else
                            strOsValues = strOsValues + "," + item.Tag.ToString();
                    }
                    xmlAttribRunOnOs.Value = strOsValues;
                }

                OSSelection osSelDlg = null;

                try
                {
                    // As with the release-version dialog, a CustomException from the constructor
                    // ends the handler after the error is shown.
                    osSelDlg = new OSSelection(xmlAttribRunOnOs);
                }
                catch (CustomException ex)
                {
                    MessageBox.Show(ex.Message, Properties.MessageBox.content_os_filter_error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (osSelDlg.ShowDialog() == OSSelection.WindowAction.OSSELECTION_OK)
                {
                    // FillRunOnOsCombo parses the result, so it must use the U+0002 entry and
                    // U+0004 tag/caption format.
                    FillRunOnOsCombo(osSelDlg.GetResult());

                    // Without a name, only the combo changes and the step XML waits for SetStep.
                    if (txtaddStepName.Text.Equals(""))
                        return;

                    SetStep();
                    if (!flagAddInTemplate)
                    {
                        Step step = (Step)this.treeViewTemplate.SelectedItem;
                        step.IsChanged = true;

                        // Marking the tree Step as changed is skipped in add mode, where the tree
                        // selection is a Group.
                        bStepModified = true;
                        btnReset.IsEnabled = true;
                    }
                }
            }
            catch (Exception error)
            {
                System.Windows.Forms.MessageBox.Show(error.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The focus flags let each change handler tell user edits from changes made by code while
        /// the control is not focused, such as the resets in AddStep_Click; such changes neither
        /// rewrite the XML nor mark a step as changed.
        /// </summary>
        private void txtaddStepName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.bAddStepNameFocus = true;
        }

        private void txtaddStepName_LostFocus(object sender, RoutedEventArgs e)
        {
            this.bAddStepNameFocus = false;
        }

        /// <summary>
        /// Each keystroke in the name box rewrites the step XML through SetStep, even when the name
        /// becomes empty, in which case SetStep locks the action controls and returns focus here.
        /// </summary>
        private void txtaddStepName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.bAddStepNameFocus)
            {
                SetStep();
                // 필수 입력 항목 체크
                if (!txtaddStepName.Text.Equals("") && flagAddActionIsExist)
                {
                    // Add becomes available once a name exists and an action has been set. SetStep
                    // applies the same check but additionally requires add mode.
                    btnAddStep.IsEnabled = true;
                }
                if (!flagAddInTemplate)
                {
                    Step step = (Step)this.treeViewTemplate.SelectedItem;
                    // The tree item's name follows the text box as it is typed.
                    step.Name = txtaddStepName.Text;
                    step.IsChanged = true;

                    bStepModified = true;
                    btnReset.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Accepts a release rule of one of four shapes built from four-digit versions. For
        /// example, "1903+" matches form (1), "1809-2004" form (3), and "1809-2004, !(1903, 1909)"
        /// form (4). "1903" or "190+" match none and give false.
        /// </summary>
        private bool ValidateOsReleaseIdTextSyntax(string value)
        {
            // allows true, even if osReleaseId is empty
            if (string.IsNullOrEmpty(value))
                return true;

            /* syntax check of osReleaseId tag
             * the forms as below
             * (1) BeginVersion+
             * (2) BeginVersion+ , !(EmVer1,EmVer2,EmVer3,...)
             * (3) BeginVersion-EndVersion
             * (4) BeginVersion-EndVersion, !(EmVer1,EmVer2,EmVer3,...)
             * */

            string regexPattern1 = @"^\d{4,4}[+]$";   // form (1)
            // The lead of form (2) ends at the opening parenthesis of the exclusion list; the
            // shared tail supplies the versions and the closing parenthesis.
            string regexPattern2Lead = @"^\d{4,4}[+][\s]*[,][\s]*[!][(]";   // form (2), first part
            // Each repetition is one four-digit version with optional spaces and an optional comma
            // after it, so the list needs at least one version, as in "!(1903,1909)".
            string regexPattern2Tail = @"([\s]*\d{4,4}[\s]*[,]?[\s]*)+[)]$";  // form (2), last part
            string regexPattern3 = @"^\d{4,4}[-]\d{4,4}$";  // form (3)
            string regexPattern4Lead = @"^\d{4,4}[-]\d{4,4}[\s]*[,][\s]*[!][(]";   // form (4), first part
            string regexPattern4Tail = regexPattern2Tail; // form (4), last part

            // Each lead starts with ^ and the tail ends with $, so the joined pattern must cover
            // the whole string, and extra text before or after makes it fail.
            string regexPattern2 = regexPattern2Lead + regexPattern2Tail;
            string regexPattern4 = regexPattern4Lead + regexPattern4Tail;

            // returns false if none of the four patterns matches on the supplied string
            if (!(Regex.IsMatch(value, regexPattern1) || Regex.IsMatch(value, regexPattern2) ||
                  Regex.IsMatch(value, regexPattern3) || Regex.IsMatch(value, regexPattern4)))
                return false;

            return true;
        }

        /// <summary>
        /// Flips the caption group box between collapsed and visible. Any state other than
        /// Collapsed, including Hidden, becomes Collapsed.
        /// </summary>
        private void ToggleOsReleaseIdCaption(object sender, RoutedEventArgs e)
        {
            if (this.gbOsReleaseIdCaption.Visibility.Equals(System.Windows.Visibility.Collapsed))
                this.gbOsReleaseIdCaption.Visibility = System.Windows.Visibility.Visible;
            else
                this.gbOsReleaseIdCaption.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void txtaddStepOsReleaseId_GotFocus(object sender, RoutedEventArgs e)
        {
            this.bAddStepOsReleaseIdFocus = true;
        }

        private void txtaddStepOsReleaseId_LostFocus(object sender, RoutedEventArgs e)
        {
            // The rule is checked when the box loses focus: an invalid rule shows
            // gbOsReleaseIdCaption, and a valid or empty one hides it.
            if (!ValidateOsReleaseIdTextSyntax((sender as TextBox).Text))
                gbOsReleaseIdCaption.Visibility = System.Windows.Visibility.Visible;
            else
                gbOsReleaseIdCaption.Visibility = System.Windows.Visibility.Collapsed;

            // Clearing the flag after the check stops later programmatic text changes from
            // reaching SetStep through the change handler.
            this.bAddStepOsReleaseIdFocus = false;
        }

        private void txtaddStepOsReleaseId_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.bAddStepOsReleaseIdFocus)
            {
                // Text that fails the syntax check is not written by this handler, so the XML
                // keeps the value from the last SetStep call; the step is still marked as changed
                // below.
                if (ValidateOsReleaseIdTextSyntax((sender as TextBox).Text))
                    SetStep();

                // 필수 입력 항목 체크
                if (!txtaddStepName.Text.Equals("") && flagAddActionIsExist)
                {
                    btnAddStep.IsEnabled = true;
                }
                if (!flagAddInTemplate)
                {
                    Step step = (Step)this.treeViewTemplate.SelectedItem;
                    step.IsChanged = true;

                    bStepModified = true;
                    btnReset.IsEnabled = true;
                }
            }
        }

        private void txtaddStepDesc_GotFocus(object sender, RoutedEventArgs e)
        {
            this.bAddStepDescFocus = true;
        }

        private void txtaddStepDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            this.bAddStepDescFocus = false;
        }

        /// <summary>
        /// Unlike the name handler, this handler and the combo handlers below skip SetStep while
        /// the name is empty, so none of them writes a nameless step.
        /// </summary>
        private void txtaddStepDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.bAddStepDescFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                    return;

                SetStep();
                if (!flagAddInTemplate)
                {
                    Step step = (Step)this.treeViewTemplate.SelectedItem;
                    step.IsChanged = true;

                    bStepModified = true;
                    btnReset.IsEnabled = true;
                }
            }
        }

        private void cmbAddStepType_GotFocus(object sender, RoutedEventArgs e)
        {
            this.bAddStepTypeFocus = true;
        }

        private void cmbAddStepType_LostFocus(object sender, RoutedEventArgs e)
        {
            this.bAddStepTypeFocus = false;
        }

        /// <summary>
        /// Changing the step type rewrites the category attribute, which SetStep takes from the
        /// FieldValue of the selected ComboBoxOption.
        /// </summary>
        private void cmbAddStepType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.bAddStepTypeFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                    return;

                SetStep();
                if (!flagAddInTemplate)
                {
                    Step step = (Step)this.treeViewTemplate.SelectedItem;
                    step.IsChanged = true;

                    bStepModified = true;
                    btnReset.IsEnabled = true;
                }
            }
        }

        private void cmbIsRebootRequired_GotFocus(object sender, RoutedEventArgs e)
        {
            bIsRebootRequiredFocus = true;
        }

        private void cmbIsRebootRequired_LostFocus(object sender, RoutedEventArgs e)
        {
            bIsRebootRequiredFocus = false;
        }

        /// <summary>
        /// SetStep maps reboot index 0 to isRebootRequired="true" and index 1 to no attribute at
        /// all.
        /// </summary>
        private void cmbIsRebootRequired_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.bIsRebootRequiredFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                    return;

                SetStep();
                if (!flagAddInTemplate)
                {
                    Step step = (Step)this.treeViewTemplate.SelectedItem;
                    step.IsChanged = true;

                    bStepModified = true;
                    btnReset.IsEnabled = true;
                }
            }
        }

        private void cmbRunOnOS_GotFocus(object sender, RoutedEventArgs e)
        {
            this.bRunOnOsFocus = true;
        }

        private void cmbRunOnOS_LostFocus(object sender, RoutedEventArgs e)
        {
            this.bRunOnOsFocus = false;
        }

        /// <summary>
        /// Picking a different entry does not change runOnOs, because SetStep joins the tags of
        /// every item whatever is selected; the step is still marked as changed.
        /// </summary>
        private void cmbRunOnOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.bRunOnOsFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                    return;

                SetStep();
                if (!flagAddInTemplate)
                {
                    Step step = (Step)this.treeViewTemplate.SelectedItem;
                    step.IsChanged = true;

                    bStepModified = true;
                    btnReset.IsEnabled = true;
                }
            }
        }

        private void cmbDefaultSelected_GotFocus(object sender, RoutedEventArgs e)
        {
            this.bDefaultSelectedFocus = true;
        }

        private void cmbDefaultSelected_LostFocus(object sender, RoutedEventArgs e)
        {
            this.bDefaultSelectedFocus = false;
        }

        /// <summary>
        /// The Content text of the selected item in cmbDefaultSelected is copied as is into the
        /// defaultSelected attribute.
        /// </summary>
        private void cmbDefaultSelected_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.bDefaultSelectedFocus)
            {
                if (txtaddStepName.Text.Equals(""))
                    return;

                SetStep();
                if (!flagAddInTemplate)
                {
                    Step step = (Step)this.treeViewTemplate.SelectedItem;
                    step.IsChanged = true;

                    bStepModified = true;
                    btnReset.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Copies every step field into the single step element of xmlDocAddStep, building that
        /// element with its attributes on first use. It then refreshes txtPreview and enables or
        /// locks the action controls depending on whether a name is present.
        /// </summary>
        private void SetStep()
        {
            try
            {
                // addStepType is only used when the step element is created; the update branch
                // reads the combo again for category.
                ViewModel.GeneralizeModel.ComboBoxOption addStepType = null;
                object cboaddstepType = this.cmbAddStepType.SelectedItem;
                if (cboaddstepType != null)
                {
                    addStepType = (ViewModel.GeneralizeModel.ComboBoxOption)cboaddstepType;
                }
                // xml 문서 seqXml 만들기

                XmlNode xmlAddStepNode = xmlDocAddStep.SelectSingleNode("//step");
                if (xmlAddStepNode != null)
                {
                    // When updating, name, description and category are written only if the
                    // attribute already exists, while osReleaseId and defaultSelected are added
                    // when missing.
                    if (xmlAddStepNode.Attributes["name"] != null)
                        xmlAddStepNode.Attributes["name"].Value = txtaddStepName.Text;
                    if (xmlAddStepNode.Attributes["description"] != null)
                        xmlAddStepNode.Attributes["description"].Value = txtaddStepDesc.Text;

                    // An empty rule is still written as an empty osReleaseId, which
                    // ValidateOsReleaseIdTextSyntax also accepts.
                    if (xmlAddStepNode.Attributes["osReleaseId"] != null)
                        xmlAddStepNode.Attributes["osReleaseId"].Value = txtaddStepOsReleaseId.Text;
                    else
                    {
                        XmlAttribute xmlAddStepOsReleaseId = xmlDocAddStep.CreateAttribute("osReleaseId");
                        if (xmlAddStepOsReleaseId != null)
                        {
                            xmlAddStepOsReleaseId.Value = txtaddStepOsReleaseId.Text;
                            xmlAddStepNode.Attributes.Append(xmlAddStepOsReleaseId);
                        }
                    }


                    if (xmlAddStepNode.Attributes["category"] != null)
                    {
                            ViewModel.GeneralizeModel.ComboBoxOption cboCategory = null;
                            object objAddStepType = this.cmbAddStepType.SelectedItem;
                            if (objAddStepType != null)
                            {
                                cboCategory = (ViewModel.GeneralizeModel.ComboBoxOption)objAddStepType;
                                xmlAddStepNode.Attributes["category"].Value = cboCategory.FieldValue;
                            }
                    }

                    if (xmlAddStepNode.Attributes["defaultSelected"] != null)
                    {
                            if (this.cmbDefaultSelected.SelectedItem != null)
                            {
                                // SelectedValue is taken as a ComboBoxItem, and its Content text,
                                // not its index, becomes the attribute value.
                                string defaultSelected = (this.cmbDefaultSelected.SelectedValue as ComboBoxItem).Content.ToString();
                                xmlAddStepNode.Attributes["defaultSelected"].Value = defaultSelected;
                            }
                    }
                    else
                    {
                        XmlAttribute xmlAddStepDefaultSelected = xmlDocAddStep.CreateAttribute("defaultSelected");
                        if (xmlAddStepDefaultSelected != null)
                        {
                            string defaultSelected = (this.cmbDefaultSelected.SelectedValue as ComboBoxItem).Content.ToString();
                            xmlAddStepDefaultSelected.Value = defaultSelected;
                            xmlAddStepNode.Attributes.Append(xmlAddStepDefaultSelected);
                        }
                    }

                    if (xmlAddStepNode.Attributes["isRebootRequired"] != null)
                    {
                        // Index 1 means no reboot and removes the attribute, while index 0 stores
                        // "true". A step without the attribute is handled after this branch.
                        if (this.cmbIsRebootRequired.SelectedIndex == 1)
                        {
                            xmlAddStepNode.Attributes.Remove(xmlAddStepNode.Attributes["isRebootRequired"]);
                        }
                        else
                        {
                            xmlAddStepNode.Attributes["isRebootRequired"].Value = "true";
                        }
                    }
                }
                else
                {
                    // A fresh document, as left by AddStep_Click, has no step element. One is
                    // built with name, description, osReleaseId, category and defaultSelected;
                    // runOnOs and isRebootRequired are added after the branch.
                    xmlAddStepNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, "step", null);
                    XmlAttribute xmlAddStepName = xmlDocAddStep.CreateAttribute("name");
                    if (xmlAddStepName != null)
                    {
                        xmlAddStepName.Value = txtaddStepName.Text;
                        xmlAddStepNode.Attributes.Append(xmlAddStepName);
                    }
                    XmlAttribute xmlAddStepDesc = xmlDocAddStep.CreateAttribute("description");
                    if (xmlAddStepDesc != null)
                    {
                        xmlAddStepDesc.Value = txtaddStepDesc.Text;
                        xmlAddStepNode.Attributes.Append(xmlAddStepDesc);
                    }

                    XmlAttribute xmlAddStepOsReleaseId = xmlDocAddStep.CreateAttribute("osReleaseId");
                    if (xmlAddStepOsReleaseId != null)
                    {
                        xmlAddStepOsReleaseId.Value = txtaddStepOsReleaseId.Text;
                        xmlAddStepNode.Attributes.Append(xmlAddStepOsReleaseId);
                    }

                    XmlAttribute xmlAddStepCategory = xmlDocAddStep.CreateAttribute("category");
                    if (xmlAddStepCategory != null)
                    {
                        // The category value is the FieldValue of the step type chosen in
                        // cmbAddStepType.
                        xmlAddStepCategory.Value = addStepType.FieldValue;
                        xmlAddStepNode.Attributes.Append(xmlAddStepCategory);
                    }

                    XmlAttribute xmlAddStepDefaultSelected = xmlDocAddStep.CreateAttribute("defaultSelected");
                    if (xmlAddStepDefaultSelected != null)
                    {
                        string defaultSelected = (this.cmbDefaultSelected.SelectedValue as ComboBoxItem).Content.ToString();
                        xmlAddStepDefaultSelected.Value = defaultSelected;
                        xmlAddStepNode.Attributes.Append(xmlAddStepDefaultSelected);
                    }

                }


                // With index 0, a new isRebootRequired="true" attribute is appended.
                // XmlAttributeCollection.Append first removes an attribute of the same name, so an
                // existing one is replaced, not duplicated.
                if (this.cmbIsRebootRequired.SelectedIndex == 0)
                {

                    XmlAttribute xmlAddStepIsRebootRequired = xmlDocAddStep.CreateAttribute("isRebootRequired");
                    if (xmlAddStepIsRebootRequired != null)
                    {
                        if (this.cmbIsRebootRequired.SelectedIndex == 1)
                        {
                            xmlAddStepIsRebootRequired.Value = "none";
                        }
                        else
                        {
                            xmlAddStepIsRebootRequired.Value = "true";
                        }
                        xmlAddStepNode.Attributes.Append(xmlAddStepIsRebootRequired);
                    }
                }

                // runOnOs holds every combo tag joined with commas; tags a and b give "a,b". An
                // empty combo removes the attribute entirely instead of leaving it empty.
                if (cmbRunOnOS.Items.Count != 0)
                {
                    String strOsValues = string.Empty;
                    foreach (ComboBoxItem osItem in cmbRunOnOS.Items)
                    {
                        if (strOsValues == string.Empty) {
                            strOsValues = osItem.Tag.ToString();
                        } else {
                            strOsValues = strOsValues + "," + osItem.Tag.ToString();
                        }
                    }

                    if (xmlAddStepNode.Attributes["runOnOs"] != null)
                        xmlAddStepNode.Attributes["runOnOs"].Value = strOsValues;
                    else
                    {
                        XmlAttribute xmlAddStepRunOnOs = xmlDocAddStep.CreateAttribute("runOnOs");
                        if (xmlAddStepRunOnOs != null)
                        {
                            xmlAddStepRunOnOs.Value = strOsValues;
                            xmlAddStepNode.Attributes.Append(xmlAddStepRunOnOs);
                        }
                    }
                }
                else
                {
                    if (xmlAddStepNode.Attributes["runOnOs"] != null)
                    {
                        xmlAddStepNode.Attributes.Remove(xmlAddStepNode.Attributes["runOnOs"]);
                    }
                }

                // A newly built element becomes the document element here. For a step element that
                // already is the document element, AppendChild removes it and adds it back.
                xmlDocAddStep.AppendChild(xmlAddStepNode);

                // 설정된 step xml preview 로 보여주기
                System.Xml.Linq.XDocument xdoc = System.Xml.Linq.XDocument.Parse(xmlDocAddStep.InnerXml.ToString());

                txtPreview.Text = xdoc.ToString();

                // An empty name locks the action type, parameter, rule and Add controls and sends
                // focus back to the name box, so actions can't be set for a nameless step.
                if (txtaddStepName.Text.Equals(""))
                {
                    cmbActionType.IsEnabled = false;
                    cmbAddType.IsEnabled = false;
                    btnActionParamSet.IsEnabled = false;
                    btnAddStep.IsEnabled = false;
                    btnAddStepClear.IsEnabled = false;
                    cmbEnablerule.IsEnabled = false;
                    txtaddStepName.Focus();
                }
                else
                {
                    // With a name present the action controls open up, but Add itself still
                    // depends on the check below.
                    cmbActionType.IsEnabled = true;
                    cmbAddType.IsEnabled = true;
                    cmbEnablerule.IsEnabled = true;
                    btnActionParamSet.IsEnabled = true;
                    btnAddStepClear.IsEnabled = true;
                    // Add is enabled only in add mode, where it adds the step, and when an action
                    // already exists.
                    if (flagAddActionIsExist && flagAddInTemplate)
                    {
                        btnAddStep.IsEnabled = true;
                    }
                }
            }
            catch (Exception error)
            {
                System.Windows.Forms.MessageBox.Show(error.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Validates the parameters for the chosen action type, then updates flagAddActionIsExist
        /// and the Add button from the action element in xmlDocAddStep, and marks an edited step as
        /// changed.
        /// </summary>
        private void SetStepActionParams()
        {
            try
            {
                object objAddType = this.cmbAddType.SelectedItem;
                if (objAddType != null)
                {
                    // Each of the five listed types is checked by validateTypeDetails, and a
                    // failed check ends the method with nothing changed; any other type text skips
                    // validation.
                    switch ((objAddType as ComboBoxItem).Content.ToString())
                    {
                        case "Registry":
                            if (!validateTypeDetails("Registry"))
                            {
                                return;
                            }
                            break;
                        case "Service":
                            if (!validateTypeDetails("Service"))
                            {
                                return;
                            }
                            break;
                        case "ShellExecute":
                            if (!validateTypeDetails("ShellExecute"))
                            {
                                return;
                            }
                            break;
                        case "SchTasks":
                            if (!validateTypeDetails("SchTasks"))
                            {
                                return;
                            }
                            break;
                        case "Custom Check":
                            if (!validateTypeDetails("Custom Check"))
                            {
                                return;
                            }
                            break;
                    }
                    // Once validation passes, Remove and Clear become available whether or not an
                    // action was found.
                    btnAddStepRemove.IsEnabled = true;
                    btnAddStepClear.IsEnabled = true;

                    //제대로 된 Action을 넣지 않으면 설정을 누르면 리셋을 누른 것처럼
                    //action 엘리멘트가 xml문서에 없으니 flag 초기화 후 에러
                    
                    XmlNode xmlNode = this.xmlDocAddStep.SelectSingleNode("//action");
                    // Any child of the action element other than customRollback and
                    // customOptimization counts as an action. This method only raises
                    // flagAddActionIsExist; AddStep_Click is where it is cleared.
                    if (xmlNode != null)
                    {
                        foreach (XmlNode xmlChildNode in xmlNode.ChildNodes)
                        {
                            if (!xmlChildNode.Name.Equals("customRollback") && !xmlChildNode.Name.Equals("customOptimization"))
                            {
                               
                                flagAddActionIsExist = true;
                                btnAddStep.IsEnabled = true;
                            }
                        }
                    }
                    // When the flag is still clear after the scan, Add is disabled, for example
                    // when the action element is missing or holds only the two custom children.
                    if (!flagAddActionIsExist)
                    {
                       
                        btnAddStep.IsEnabled = false;
                        
                    }
                    // Outside add mode, setting parameters counts as an edit of the selected tree
                    // Step.
                    if (!flagAddInTemplate)
                    {
                        bStepModified = true;
                        btnReset.IsEnabled = true;
                        Step step = (Step)this.treeViewTemplate.SelectedItem;
                        step.IsChanged = true;
                    }

                }
            }
            catch (Exception error)
            {
                System.Windows.Forms.MessageBox.Show(error.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Switches the pane from the step or group details to the add-step form for the selected
        /// group. It resets every field, starts a new empty xmlDocAddStep and enters add mode; when
        /// anything other than a Group is selected, it does nothing.
        /// </summary>
        private void AddStep_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.treeViewTemplate.SelectedItem is Group)
                {
                    // A new document means the next SetStep call builds a fresh step element.
                    xmlDocAddStep = new XmlDocument();
                    Group group = (Group)this.treeViewTemplate.SelectedItem;
                    group.IsSelected = true;

                    this.groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                    this.groupboxAddStep.Visibility = Visibility.Visible;
                    this.lblGroupName.Content = group.Name;

                    // Field values are reset after IsEnabledStepDetailsEdit runs, while the
                    // controls are not focused, so their change handlers leave the XML alone.
                    IsEnabledStepDetailsEdit(true);

                    this.txtaddStepName.Text = "";
                    this.txtaddStepDesc.Text = "";
                    this.txtaddStepOsReleaseId.Text = "";
                    this.cmbAddStepType.SelectedIndex = 0;
                    this.btnStepSet.IsEnabled = true;
                    this.btnAddStepClear.IsEnabled = false;
                    this.btnAddStepRemove.IsEnabled = false;

                    cmbActionType.SelectedIndex = 0;
                    cmbAddType.SelectedIndex = 0;
                    this.btnAddStep.Visibility = Visibility.Visible;
                    this.btnAddStep.Content = "Add";
                    this.btnAddStep.IsEnabled = false;
                    // In add mode the field handlers stop treating the tree selection as a Step,
                    // and SetStep may enable Add once an action exists.
                    flagAddInTemplate = true;
                    this.btnAddStepClear.Content = "Clear";

                    this.btnActionParamSet.IsEnabled = false;
                    this.btnAddStepRemove.IsEnabled = false;
                    this.cmbActionType.IsEnabled = false;
                    this.cmbAddType.IsEnabled = false;
                    // Index 1 is the no-reboot choice, which SetStep expresses by leaving
                    // isRebootRequired out.
                    this.cmbIsRebootRequired.SelectedIndex = 1;
                    this.cmbEnablerule.IsEnabled = false;

                    cmbRunOnOS.Items.Clear();

                    // Only the first combo named cmbCmdType is reset. The next loop then enables
                    // every parameter control and clears every text box.
                    foreach (UIElement child in gridActionParam.Children)
                    {
                        if (child is ComboBox)
                        {
                            ComboBox cmbTemp = (ComboBox)child;
                            if (cmbTemp.Name.Equals("cmbCmdType"))
                            {
                                cmbTemp.SelectedIndex = 0;
                                break;
                            }
                        }
                    }

                    foreach (UIElement child in gridActionParam.Children)
                    {
                        child.IsEnabled = true;
                        if (child is TextBox)
                        {
                            ((TextBox)child).Text = "";
                        }
                    }
                    SetDefaultConditonParam();

                    this.txtPreview.Text = "";
                    // No action exists yet, so Add stays disabled until SetStepActionParams finds
                    // one.
                    flagAddActionIsExist = false;
                }
            }

            catch (Exception error)
            {
                System.Windows.Forms.MessageBox.Show(error.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Reports whether the template at templateFilePath has a key file beside it named after
        /// its id; for example, id abc checks abc.key in the same folder. Only then is
        /// localTemplInfo replaced with the template's info; otherwise the caller's value is left
        /// as it was.
        /// </summary>
        private bool ExistKeyFile(string templateFilePath, ref LocalTemplateInfo localTemplInfo)
        {
            bool existKeyFile = false;
            // check direcotry path
            string dirPath = Path.GetDirectoryName(templateFilePath);
            XmlDocument templateDoc = new XmlDocument();
            // Load throws for a missing or malformed file. The import caller checks File.Exists
            // first and catches other errors.
            templateDoc.Load(templateFilePath);

            LocalTemplateInfo templInfo = LocalTemplateManager.GetTemplateInfoFromXML(templateDoc);

            string templateId = templInfo.Id;
            // An empty id skips the file check and returns false.
            if (templateId != string.Empty)
            {
                // check key file
                string keyFilename = templateId + ".key";
                if (File.Exists(Path.Combine(dirPath, keyFilename)))
                {
                    localTemplInfo = templInfo;
                    existKeyFile = true;
                }
            }
            return existKeyFile;
        }

        /// <summary>
        /// Gives the node a fresh uid from LocalTemplateManager.GenerateUID, overwriting any uid
        /// already present.
        /// </summary>
        private void addId2Node(XmlDocument xmlDoc, XmlNode node)
        {
            string generatedId = LocalTemplateManager.GenerateUID();
            if (node.Attributes["uid"] != null)
                node.Attributes["uid"].Value = generatedId;
            else
            {
                XmlAttribute xmlAttribId = xmlDoc.CreateAttribute("uid");
                xmlAttribId.Value = generatedId;
                node.Attributes.Append(xmlAttribId);
            }
        }

        /// <summary>
        /// Asks for an XML file and passes its bare file name and its full path on; cancelling ends
        /// the handler.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            string filePath = string.Empty;
            string fileName = string.Empty;
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                InitialDirectory = Environment.CurrentDirectory,
                Filter = "XML files (*.xml)|*.xml",
                FilterIndex = 1,
                RestoreDirectory = true
            })
            {
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filePath = openFileDialog.FileName;
                    // SafeFileName has no folder part; it decides the file name of the copy in My
                    // Templates.
                    fileName = openFileDialog.SafeFileName;
                }
                else
                {
                    return;
                }
            }

            BtnImport_ClickAction(fileName, filePath);
        }

        /// <summary>
        /// Copies an external template into the My Templates folder under the same file name, sets
        /// its uid and version, and saves it. It then removes any list entry for that path and
        /// calls Copy2MyTemplate with the saved file.
        /// </summary>
        private void BtnImport_ClickAction(string fileName, string filePath)
        {
            string myTemplatePath = Path.Combine(LocalTemplateManager.GetMyTemplatesPath(), fileName);
            // The overwrite question comes before the try block, so answering No leaves everything
            // untouched.
            if (File.Exists(myTemplatePath))
            {
                string msg = string.Format(Properties.MessageBox.content_replace_existence, fileName);
                if (MessageBoxResult.No == MessageBox.Show(msg, CAction.StrWarning, MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
                {
                    return;
                }
            }

            try
            {
                XmlDocument xdoc = new XmlDocument();
                // A null XmlResolver keeps Load from fetching external resources, such as a DTD,
                // referenced by the file.
                xdoc.XmlResolver = null;
                xdoc.Load(filePath);

                // Selecting "sequence" from the document finds a root element of that name.
                // validateXML decides whether anything below runs.
                XmlNode sequenceNode = xdoc.SelectSingleNode("sequence");
                if (validateXML(xdoc))
                {
                    // When an existing template with a key file is replaced, its uid and version
                    // are copied onto the imported root, and a fresh uid is used if the stored id
                    // is empty. Without a key file, the imported uid and version stay as they
                    // came.
                    if (File.Exists(myTemplatePath))
                    {
                        // existence check of Key file
                        LocalTemplateInfo localTemplInfo = new LocalTemplateInfo();
                        // ExistKeyFile reads the existing file before Save below overwrites it, so
                        // this check must come first.
                        if (ExistKeyFile(myTemplatePath, ref localTemplInfo))
                        {
                            if (localTemplInfo.Id != string.Empty)
                            {
                                if (sequenceNode.Attributes["uid"] != null)
                                    sequenceNode.Attributes["uid"].Value = localTemplInfo.Id;
                                else
                                {
                                    XmlAttribute xmlAttribId = xdoc.CreateAttribute("uid");
                                    xmlAttribId.Value = localTemplInfo.Id;
                                    sequenceNode.Attributes.Append(xmlAttribId);
                                }
                            }
                            else
                            {
                                addId2Node(xdoc, sequenceNode);
                            }

                            if (localTemplInfo.Version != string.Empty)
                            {
                                if (sequenceNode.Attributes["version"] != null)
                                    sequenceNode.Attributes["version"].Value = localTemplInfo.Version;
                                else
                                {
                                    XmlAttribute xmlAttribVersion = xdoc.CreateAttribute("version");
                                    xmlAttribVersion.Value = localTemplInfo.Version;
                                    sequenceNode.Attributes.Append(xmlAttribVersion);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A template that is new to My Templates always gets a fresh uid.
                        addId2Node(xdoc, sequenceNode);
                    }

                    // save as new xml file in local
                    xdoc.Save(myTemplatePath);

                    //find the tempalte's list view in viewcontroller, and remove item
                    foreach (TemplateManagementViewModel.TemplateDirectoryViewModel templateDirVM in TemplateDirectories)
                    {
                        if (templateDirVM.TemplateDirectory.Type == TemplateType.MyTemplates)
                        {
                            var obj = templateDirVM;
                            // Walking backwards and stopping at the first match removes one entry
                            // for this path from both the view model list and the model list. The
                            // outer loop stops after the My Templates directory.
                            for (int idx = obj.TemplateFiles.Count - 1; idx >= 0; idx--)
                            {
                                TemplateManagementViewModel.TemplateFileViewModel templateFileVM = obj.TemplateFiles[idx];
                                TemplateFile templateFile = templateFileVM.TemplateFile;
                                if (templateFile.Path == myTemplatePath)
                                {
                                    obj.TemplateFiles.Remove(templateFileVM);
                                    obj.TemplateDirectory.TemplateFiles.Remove(templateFile);
                                    break;
                                }
                            }
                            break;
                        }
                    }

                    LocalTemplateInfo templInfo = LocalTemplateManager.GetTemplateInfoFromXML(xdoc);
                    // The template name comes from the document as saved, with its new or kept
                    // uid.
                    Copy2MyTemplate(SelectedTemplateFileViewModel, templInfo.Name, myTemplatePath);

                    // FlagNewTemplateAdd is set after every import that passes validation and is
                    // saved.
                    Configuration.FlagNewTemplateAdd = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Exports the template selected in the file tree. Selecting a directory only shows a
        /// warning, and with nothing selected neither branch runs.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            object objTreeViewSelected = this.treeViewTemplateFiles.SelectedItem;

            if (objTreeViewSelected is TemplateManagementViewModel.TemplateDirectoryViewModel)
            {
                System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_select_template_to_export, CAction.StrWarning, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return;
            }
            else if (objTreeViewSelected is TemplateManagementViewModel.TemplateFileViewModel)
            {
                TemplateFile templateFile = (objTreeViewSelected as TemplateManagementViewModel.TemplateFileViewModel).TemplateFile;
                string templateFileName = templateFile.Name;

                // The dialog starts with the template's name as the file name and XML as the
                // chosen type.
                using (System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog()
                {
                    Filter = "XML files (*.xml)|*.xml|HTML files (*.html)|*.html",
                    FilterIndex = 1,
                    RestoreDirectory = true,
                    FileName = templateFileName
                })
                {
                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string destPath = sfd.FileName;

                        // FilterIndex counts from 1: index 1 is XML, written by ExportTemplate,
                        // and index 2 is HTML, written by WriteReport.
                        switch (sfd.FilterIndex)
                        {
                            case 1:
                                // destPath is passed by ref, so the file opened below is whatever
                                // path ExportTemplate leaves in it.
                                ExportTemplate(ref destPath, templateFile);
                                break;
                            case 2:
                                WriteReport(destPath, templateFile);
                                break;
                        }

                        // Process.Start opens the written file with the program associated with
                        // its extension.
                        System.Diagnostics.Process.Start(destPath);
                    }
                }
            }



        }
    }
}
