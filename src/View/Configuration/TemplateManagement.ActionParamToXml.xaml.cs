/*
 * Builds and previews the XML for one action step of the TemplateManagement page from the
 * parameter controls in gridActionParam, and reloads the parameter area for a step that already
 * exists. validateTypeDetails finds each control by its type and grid row and gathers the entered
 * values into a key/value dictionary. It passes that dictionary, with the selected cmbActionType
 * option, to objStepXMLBAL.FillStepParams, stores the result in xmlDocAddStep and prints it in
 * txtPreview. FillExistActionParamSet reads an existing node's type name from xmlDocAddStep and
 * passes it through ChangeTypeComboSelection to fillParam.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using RalmeTec.DAL;
using RalmeTec.Properties;
using RalmeTec.BAL;
using RalmeTec.ViewModel.GeneralizeModel;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using RalmeTec.Model;
using System.Xml.Linq;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : Page
    {
        #region ADD ACTION
        #region Validate Type Details

        /// <summary>
        /// Reads the parameter controls in gridActionParam by grid row, checks the required ones
        /// for the given action type, fills the step XML through FillStepParams and shows it in
        /// txtPreview. Returns false when a required field is empty or unselected; in that case
        /// btnAddStep is disabled and flagAddActionIsExist is cleared. Any exception is shown in a
        /// message box and the method then returns false as well.
        /// </summary>
        private bool validateTypeDetails(string type)
        {
            // Every exception thrown below lands in the single catch at the end, which reports it
            // and returns false. This includes a control missing from a row read with First() and
            // a failed cast of a SelectedItem.
            try
            {
                // A null type skips all work and the method returns true, so callers see no
                // failure and txtPreview keeps its previous text.
                if (type != null)
                {
                    // The selected action-type option supplies FieldValue, which is passed to
                    // FillStepParams in every branch. With nothing selected, the method also
                    // returns true without building anything.
                    object obj = cmbActionType.SelectedItem;
                    if (obj != null)
                    {
                        // The cast assumes cmbActionType holds ComboBoxOption items. Any other
                        // item type throws InvalidCastException, which the catch turns into a
                        // message and a false result.
                        ComboBoxOption cbo = (ComboBoxOption)obj;
                        // The type string must match a case label exactly, including letter case
                        // and the space in "Custom Check". Any other value falls through the
                        // switch, and the method returns true with no XML built.
                        switch (type)
                        {
                            // Registry reads a message-only CheckBox in row 0 and a command
                            // ComboBox in row 1. The chosen command then decides which further
                            // rows are read.
                            case "Registry":
                                {
                                    // Each case builds its own dictionary. Dictionary.Add throws
                                    // on a repeated key, so a key may be added at most once along
                                    // any path through a case.
                                    Dictionary<string, string> erParams = new Dictionary<string, string>();
                                    // Row 0 must hold a CheckBox. First() throws when none exists,
                                    // so the null check below never catches a missing control; the
                                    // throw goes to the catch block and the method returns false.
                                    var messageOnly = gridActionParam.Children
                                    .Cast<UIElement>()
                                    .OfType<CheckBox>()
                                    .Where(c => Grid.GetRow(c) == 0)
                                    .First();

                                    if (messageOnly != null)
                                    {
                                        // IsChecked is a bool?, so the stored text is "True" or
                                        // "False". It is an empty string when the box is in its
                                        // indeterminate state.
                                        erParams.Add("messageOnly", messageOnly.IsChecked.ToString());
                                    }

                                    // The action kind goes under Registrytype rather than type
                                    // because the ADD branch below adds the registry value type
                                    // under the key type. Using type twice would make Add throw.
                                    erParams.Add("Registrytype", "Registry");
                                    // Row 1 holds the command ComboBox. Its item text (ADD, LOAD,
                                    // DELETEVALUE, DELETEKEY or UNLOAD) selects the branch taken
                                    // below.
                                    var commandComboBox = gridActionParam.Children
                                   .Cast<UIElement>()
                                   .OfType<ComboBox>()
                                   .Where(c => Grid.GetRow(c) == 1)
                                   .First();
                                    if (commandComboBox != null)
                                    {
                                        // The cast requires the command list to consist of
                                        // ComboBoxItem objects. With no command selected,
                                        // commandItem is null, nothing is built and the method
                                        // still returns true.
                                        ComboBoxItem commandItem = (ComboBoxItem)commandComboBox.SelectedItem;
                                        if (commandItem != null)
                                        {
                                            string command = commandItem.Content.ToString();
                                            if (messageOnly != null)
                                            {
                                                // IsChecked is compared with false, so a checked or
                                                // an indeterminate box leaves the command out of the
                                                // parameters. Only an explicitly unchecked box
                                                // writes it.
                                                if (messageOnly.IsChecked == false)
                                                {
                                                    erParams.Add("command", command);
                                                }
                                            }
                                            // The grid row of the skip-for-HKU CheckBox depends on
                                            // the command: row 6 for ADD and row 4 for DELETEVALUE.
                                            // LOAD, DELETEKEY and UNLOAD have no such box, so no
                                            // skipForHku is written for them. Changing the control
                                            // layout of any command means updating these row
                                            // numbers.
                                            int line = -1;

                                            if (command.Equals("ADD"))
                                            {
                                                line = 6;
                                            }
                                            else if (command.Equals("DELETEVALUE"))
                                            {
                                                line = 4;
                                            }

                                            // Grid rows are never negative, so with line left at
                                            // -1 no CheckBox matches and FirstOrDefault returns
                                            // null. Using FirstOrDefault here, unlike the other
                                            // lookups, keeps that case from throwing.
                                            var skip = gridActionParam.Children
                                       .Cast<UIElement>()
                                       .OfType<CheckBox>()
                                       .Where(c => Grid.GetRow(c) == line)
                                       .FirstOrDefault();

                                            if (skip != null)
                                            {
                                                erParams.Add("skipForHku", skip.IsChecked.ToString());
                                            }

                                            // The params key is stored with a null value, which a
                                            // Dictionary<string, string> accepts. It is passed to
                                            // FillStepParams along with the other entries.
                                            erParams.Add("params", null);

                                            // These queries are deferred: they run only when
                                            // First() or Any() is called below, against the grid's
                                            // children at that moment.
                                            var keyNameTextBoxes = gridActionParam.Children
                                               .Cast<UIElement>()
                                               .OfType<TextBox>()
                                               .Where(c => Grid.GetRow(c) == 2);

                                            var valueNameTextBoxes = gridActionParam.Children
                                             .Cast<UIElement>()
                                             .OfType<TextBox>()
                                             .Where(c => Grid.GetRow(c) == 3);

                                            // Row 2 must contain a TextBox for every command;
                                            // otherwise First() throws into the catch and the
                                            // method returns false.
                                            var actionkeyNameText = keyNameTextBoxes.First();
                                            TextBox actionValueText = null;

                                            // When row 3 has no TextBox, actionValueText stays
                                            // null and every value-name check below is skipped.
                                            // The step is then built without a value name or file
                                            // name.
                                            if (valueNameTextBoxes.Any())
                                            {
                                                actionValueText = valueNameTextBoxes.First();
                                            }

                                            #region KeyName & ValueName 
                                            // Each command branch ends by calling FillStepParams
                                            // and refreshing txtPreview. An early return false
                                            // leaves xmlDocAddStep and the preview as they were.
                                            switch (command)
                                            {
                                                // ADD reads the key name (row 2), value name (row
                                                // 3), value type (row 4) and data (row 5). Key name,
                                                // value name and type are required; data is
                                                // optional.
                                                case "ADD":
                                                    if (actionkeyNameText != null)
                                                    {
                                                        // Only an exactly empty string is rejected here. A
                                                        // key name made of spaces passes and is written as
                                                        // it is.
                                                        if (actionkeyNameText.Text == string.Empty)
                                                        {
                                                            btnAddStep.IsEnabled = false;
                                                            flagAddActionIsExist = false;
                                                            // The Windows Forms message box is modal, so focus
                                                            // moves to the key name box only after the user
                                                            // closes it.
                                                            System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_key_name, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                            actionkeyNameText.Focus();
                                                            return false;
                                                        }
                                                        else
                                                        {
                                                            erParams.Add("keyName", actionkeyNameText.Text);
                                                        }
                                                    }
                                                    if (actionValueText != null)
                                                    {
                                                        // An empty value name disables btnAddStep and
                                                        // returns false without any message, unlike the key
                                                        // name above.
                                                        if (actionValueText.Text == string.Empty)
                                                        {
                                                            btnAddStep.IsEnabled = false;
                                                            flagAddActionIsExist = false;
                                                            return false;
                                                        }
                                                        else
                                                        {
                                                            erParams.Add("valueName", actionValueText.Text);
                                                        }
                                                    }
                                                    #region Type
                                                    // Rows 4 and 5 are read only on the ADD path: row 4
                                                    // holds the value type ComboBox and row 5 the data
                                                    // TextBox.
                                                    var valueTypeComboBox = gridActionParam.Children
                                                       .Cast<UIElement>()
                                                       .OfType<ComboBox>()
                                                       .Where(c => Grid.GetRow(c) == 4)
                                                       .First();
                                                    if (valueTypeComboBox != null)
                                                    {
                                                        // This throws when no type is selected, because
                                                        // SelectedItem is null. The exception goes to the
                                                        // catch block, so the method returns false and no
                                                        // step is built.
                                                        string SelectedValue = ((ComboBoxItem)valueTypeComboBox.SelectedItem).Content.ToString();
                                                        if (SelectedValue != null)
                                                        {
                                                            if (SelectedValue == string.Empty)
                                                            {
                                                                btnAddStep.IsEnabled = false;
                                                                flagAddActionIsExist = false;
                                                                return false;
                                                            }
                                                            else
                                                            {
                                                                erParams.Add("type", SelectedValue);
                                                            }
                                                        }
                                                    }
                                                    #endregion

                                                    #region Data
                                                    var actionData = gridActionParam.Children
                                                       .Cast<UIElement>()
                                                       .OfType<TextBox>()
                                                       .Where(c => Grid.GetRow(c) == 5)
                                                       .First();
                                                    if (actionData != null)
                                                    {
                                                        // Data is optional. An empty box leaves the data key
                                                        // out and the step is still built.
                                                        if ((actionData.Text != string.Empty))
                                                        {
                                                            erParams.Add("data", actionData.Text);
                                                        }
                                                    }
                                                    #endregion
                                                    // FillStepParams receives the current xmlDocAddStep
                                                    // and returns the document that replaces it. The
                                                    // same call ends every branch that builds a step.
                                                    xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, erParams, cbo.FieldValue, type);
                                                    // Re-parsing the InnerXml into an XDocument lets
                                                    // ToString produce indented text for the preview. If
                                                    // the text is not well-formed, Parse throws and the
                                                    // catch returns false, but xmlDocAddStep has already
                                                    // been replaced by then.
                                                    XDocument xAddXMLDoc = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                    txtPreview.Text = xAddXMLDoc.ToString();
                                                    break;
                                                // LOAD requires the key name. When the row-3 box
                                                // exists, its text is stored under fileName instead
                                                // of valueName. Both empty checks return false
                                                // without a message.
                                                case "LOAD":
                                                    if (actionkeyNameText != null)
                                                    {
                                                        if (actionkeyNameText.Text == string.Empty)
                                                        {
                                                            btnAddStep.IsEnabled = false;
                                                            flagAddActionIsExist = false;
                                                            return false;
                                                        }
                                                        else
                                                        {
                                                            erParams.Add("keyName", actionkeyNameText.Text);
                                                        }
                                                    }
                                                    if (actionValueText != null)
                                                    {
                                                        if (actionValueText.Text == string.Empty)
                                                        {
                                                            btnAddStep.IsEnabled = false;
                                                            flagAddActionIsExist = false;
                                                            return false;
                                                        }
                                                        else
                                                        {
                                                            erParams.Add("fileName", actionValueText.Text);
                                                        }
                                                    }
                                                    xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, erParams, cbo.FieldValue, type);
                                                    XDocument xAddXMLDocLOAD = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                    txtPreview.Text = xAddXMLDocLOAD.ToString();
                                                    break;
                                                // The key name and value name are both added, as
                                                // FillStepParams rebuilds the parameters. An empty
                                                // one is not checked while the other box is typed
                                                // in (bKeyNameFocus, bValueFocus); its entry is then
                                                // left out.
                                                case "DELETEVALUE":
                                                    if (actionkeyNameText != null)
                                                    {
                                                        // Example: with the key box empty and bValueFocus
                                                        // true, the test is false || false, so the block is
                                                        // skipped and no keyName is added. With the key box
                                                        // empty and bValueFocus false, the block is entered
                                                        // and the key-name message is shown.
                                                        if (actionkeyNameText.Text != string.Empty || !this.bValueFocus)
                                                        {
                                                            if (actionkeyNameText.Text == string.Empty)
                                                            {
                                                                btnAddStep.IsEnabled = false;
                                                                flagAddActionIsExist = false;
                                                                System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_key_name, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                                actionkeyNameText.Focus();
                                                                return false;
                                                            }
                                                            else
                                                            {
                                                                erParams.Add("keyName", actionkeyNameText.Text);
                                                            }
                                                        }
                                                    }
                                                    if (actionValueText != null)
                                                    {
                                                        // The same test for the value box uses
                                                        // bKeyNameFocus. With text such as "Path", the first
                                                        // operand is true, the empty check passes and
                                                        // valueName is added regardless of focus.
                                                        if (actionValueText.Text != string.Empty || !this.bKeyNameFocus)
                                                        {
                                                            if (actionValueText.Text == string.Empty)
                                                            {
                                                                btnAddStep.IsEnabled = false;
                                                                flagAddActionIsExist = false;
                                                                System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_value, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                                actionValueText.Focus();
                                                                return false;
                                                            }
                                                            else
                                                            {
                                                                erParams.Add("valueName", actionValueText.Text);
                                                            }
                                                        }
                                                    }
                                                    xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, erParams, cbo.FieldValue, type);
                                                    XDocument xAddXMLDocDELETEVALUE = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                    txtPreview.Text = xAddXMLDocDELETEVALUE.ToString();
                                                    break;
                                                // DELETEKEY and UNLOAD share one branch that uses
                                                // only the key name. A row-3 value box, if present,
                                                // is not read.
                                                case "DELETEKEY":
                                                case "UNLOAD":
                                                    if (actionkeyNameText != null)
                                                    {
                                                        if (actionkeyNameText.Text == string.Empty)
                                                        {
                                                            btnAddStep.IsEnabled = false;
                                                            flagAddActionIsExist = false;
                                                            System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_key_name, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                            actionkeyNameText.Focus();
                                                            return false;
                                                        }
                                                        else
                                                        {
                                                            erParams.Add("keyName", actionkeyNameText.Text);
                                                        }
                                                    }
                                                    xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, erParams, cbo.FieldValue, type);
                                                    XDocument xAddXMLDocDELETEKEY = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                    txtPreview.Text = xAddXMLDocDELETEKEY.ToString();
                                                    break;
                                            }

                                            #endregion

                                        }
                                        // This break leaves the type switch. A step was built on
                                        // this path only if a command was selected and every
                                        // required field was filled.
                                        break;
                                    }
                                    break;

                                }
                            // Service reads a message-only CheckBox in row 0, a required service
                            // name TextBox in row 1 and an optional start mode ComboBox in row 2.
                            case "Service":
                                {
                                    xmlDocAddStep.CreateNode(XmlNodeType.Element, "params", null);
                                    Dictionary<string, string> erParams = new Dictionary<string, string>();
                                    var messageOnly = gridActionParam.Children
                                    .Cast<UIElement>()
                                    .OfType<CheckBox>()
                                    .Where(c => Grid.GetRow(c) == 0)
                                    .First();

                                    if (messageOnly != null)
                                    {
                                        erParams.Add("messageOnly", messageOnly.IsChecked.ToString());
                                    }

                                    // The service name TextBox must exist in row 1; otherwise
                                    // First() throws into the catch.
                                    var serviceName = gridActionParam.Children
                                   .Cast<UIElement>()
                                   .OfType<TextBox>()
                                   .Where(c => Grid.GetRow(c) == 1)
                                   .First();

                                    if (serviceName != null)
                                    {
                                        // An empty service name shows a message, focuses the box
                                        // and returns false. The type, params and serviceName
                                        // entries are added only when a name is present.
                                        if (serviceName.Text == string.Empty)
                                        {
                                            btnAddStep.IsEnabled = false;
                                            flagAddActionIsExist = false;
                                            System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_service_name, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                            serviceName.Focus();
                                            return false;
                                        }
                                        else
                                        {
                                            erParams.Add("type", "Service");
                                            erParams.Add("params", null);
                                            erParams.Add("serviceName", serviceName.Text);
                                        }
                                    }

                                    var cmbstartMode = gridActionParam.Children
                                   .Cast<UIElement>()
                                   .OfType<ComboBox>()
                                   .Where(c => Grid.GetRow(c) == 2)
                                   .First();

                                    if (cmbstartMode != null)
                                    {
                                        object cmbstartModeSelection = cmbstartMode.SelectedItem;
                                        // Having no start mode selected is not an error. startMode
                                        // is simply left out and the step is still built.
                                        if (cmbstartModeSelection != null)
                                        {
                                            // The selection must be a ComboBoxItem. Its Content
                                            // text is what gets stored as the start mode.
                                            ComboBoxItem startModeItem = (ComboBoxItem)cmbstartModeSelection;
                                            if (startModeItem != null)
                                                erParams.Add("startMode", startModeItem.Content.ToString());
                                        }
                                    }

                                    xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, erParams, cbo.FieldValue, type);
                                    XDocument xAddXMLDocService = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                    txtPreview.Text = xAddXMLDocService.ToString();
                                    break;
                                }
                            // ShellExecute uses only the command TextBox in row 0. It writes no
                            // messageOnly entry and no params entry.
                            case "ShellExecute":
                                {
                                    Dictionary<string, string> erParams = new Dictionary<string, string>();

                                    var actionCommandTop = gridActionParam.Children
                                    .Cast<UIElement>()
                                    .OfType<TextBox>()
                                    .Where(c => Grid.GetRow(c) == 0)
                                    .First();

                                    if (actionCommandTop != null)
                                    {
                                        if (actionCommandTop.Text == string.Empty)
                                        {
                                            btnAddStep.IsEnabled = false;
                                            flagAddActionIsExist = false;
                                            System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_command, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                            actionCommandTop.Focus();
                                            return false;
                                        }
                                        else
                                        {
                                            erParams.Add("type", "ShellExecute");
                                            erParams.Add("command", actionCommandTop.Text);
                                        }
                                    }

                                    xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, erParams, cbo.FieldValue, type);
                                    XDocument xAddXMLDocShellExecute = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                    txtPreview.Text = xAddXMLDocShellExecute.ToString();
                                    break;
                                }
                            // SchTasks needs a task name in row 0 and a selected status in row 1.
                            // If either is missing, the method returns false without a message.
                            case "SchTasks":
                                {
                                    Dictionary<string, string> erParams = new Dictionary<string, string>();
                                    var taskName = gridActionParam.Children
                                    .Cast<UIElement>()
                                    .OfType<TextBox>()
                                    .Where(c => Grid.GetRow(c) == 0)
                                    .First();

                                    if (taskName != null)
                                    {
                                        if (taskName.Text == string.Empty)
                                        {
                                            btnAddStep.IsEnabled = false;
                                            flagAddActionIsExist = false;
                                            return false;
                                        }
                                        else
                                        {
                                            erParams.Add("type", "SchTasks");
                                            erParams.Add("params", null);
                                            erParams.Add("taskName", taskName.Text);
                                        }
                                    }

                                    var cmbtaskStatus = gridActionParam.Children
                                    .Cast<UIElement>()
                                    .OfType<ComboBox>()
                                    .Where(c => Grid.GetRow(c) == 1)
                                    .First();
                                    // taskStatusItem starts as null so that an empty selection
                                    // reaches the check below, which disables btnAddStep and
                                    // returns false.
                                    ComboBoxItem taskStatusItem = null;
                                    if (cmbtaskStatus != null)
                                    {
                                        object cmbtaskStatusSelection = cmbtaskStatus.SelectedItem;
                                        if (cmbtaskStatusSelection != null)
                                        {
                                            taskStatusItem = (ComboBoxItem)cmbtaskStatusSelection;
                                        }
                                        if (taskStatusItem == null)
                                        {
                                            btnAddStep.IsEnabled = false;
                                            flagAddActionIsExist = false;
                                            return false;
                                        }
                                        else
                                        {
                                            // The status is stored as the Content text of the
                                            // chosen ComboBoxItem.
                                            erParams.Add("status", taskStatusItem.Content.ToString());
                                        }
                                    }
                                    xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, erParams, cbo.FieldValue, type);
                                    XDocument xAddXMLDocSchTasks = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                    txtPreview.Text = xAddXMLDocSchTasks.ToString();
                                    break;
                                }
                            // Custom Check reads the check option from the row-0 ComboBox. Its
                            // text becomes the target and decides which rows are read next. With
                            // nothing selected, the method returns true without building a step.
                            case "Custom Check":
                                {
                                    Dictionary<string, string> erParams = new Dictionary<string, string>();
                                    var cmbCheckOption = gridActionParam.Children
                                    .Cast<UIElement>()
                                    .OfType<ComboBox>()
                                    .Where(c => Grid.GetRow(c) == 0)
                                    .First();
                                    if (cmbCheckOption != null)
                                    {
                                        ComboBoxItem checkOptionItem = (ComboBoxItem)cmbCheckOption.SelectedItem;
                                        if (checkOptionItem != null)
                                        {
                                            string target = checkOptionItem.Content.ToString();
                                            erParams.Add("type", "Custom Check");
                                            erParams.Add("target", target);
                                            erParams.Add("params", null);
                                            // Only Disk Count, Disk Space and Installed Program
                                            // build a step. Any other option leaves this inner
                                            // switch with type, target and params gathered but
                                            // FillStepParams not called, and the method returns
                                            // true.
                                            switch (checkOptionItem.Content.ToString())
                                            {
                                                case "Disk Count":
                                                case "Disk Space":
                                                    {
                                                        // Rows 1 and 2 hold the lower and upper bounds.
                                                        // First() throws into the catch when either TextBox
                                                        // is absent.
                                                        var actionCheckValueleast = gridActionParam.Children
                                                              .Cast<UIElement>()
                                                              .OfType<TextBox>()
                                                              .Where(c => Grid.GetRow(c) == 1)
                                                              .First();

                                                        var actionCheckValuemax = gridActionParam.Children
                                                              .Cast<UIElement>()
                                                              .OfType<TextBox>()
                                                              .Where(c => Grid.GetRow(c) == 2)
                                                              .First();

                                                        if (actionCheckValueleast != null)
                                                        {
                                                            // The bounds are checked only for being empty and
                                                            // are written as the entered text. No number parsing
                                                            // or comparison happens in this method.
                                                            if (actionCheckValueleast.Text == string.Empty)
                                                            {
                                                                btnAddStep.IsEnabled = false;
                                                                flagAddActionIsExist = false;
                                                                return false;
                                                            }
                                                            else
                                                            {
                                                                erParams.Add("noLess", actionCheckValueleast.Text);
                                                            }
                                                        }

                                                        if (actionCheckValuemax != null)
                                                        {
                                                            if (actionCheckValuemax.Text == string.Empty)
                                                            {
                                                                btnAddStep.IsEnabled = false;
                                                                flagAddActionIsExist = false;
                                                                return false;
                                                            }
                                                            else
                                                            {
                                                                erParams.Add("noGreater", actionCheckValuemax.Text);
                                                            }
                                                        }

                                                        xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, erParams, cbo.FieldValue, type);
                                                        XDocument xAddXMLDocCheckAction = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                        txtPreview.Text = xAddXMLDocCheckAction.ToString();
                                                        // This break leaves only the inner switch. The break
                                                        // after the enclosing if blocks then leaves the type
                                                        // switch.
                                                        break;
                                                    }
                                                case "Installed Program":
                                                    {
                                                        // Installed Program needs a non-empty program name
                                                        // in row 1, which is stored under programName.
                                                        var actionCheckValue = gridActionParam.Children
                                                              .Cast<UIElement>()
                                                              .OfType<TextBox>()
                                                              .Where(c => Grid.GetRow(c) == 1)
                                                              .First();

                                                        if (actionCheckValue != null)
                                                        {
                                                            if (actionCheckValue.Text == string.Empty)
                                                            {
                                                                btnAddStep.IsEnabled = false;
                                                                flagAddActionIsExist = false;
                                                                return false;
                                                            }
                                                            else
                                                            {
                                                                erParams.Add("programName", actionCheckValue.Text);
                                                            }
                                                        }

                                                        xmlDocAddStep = objStepXMLBAL.FillStepParams(xmlDocAddStep, erParams, cbo.FieldValue, type);
                                                        XDocument xAddXMLDocCheckAction = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                                                        txtPreview.Text = xAddXMLDocCheckAction.ToString();
                                                        break;
                                                    }
                                            }

                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch shows the exception text in a Windows Forms message box and returns
                // false. It does not touch btnAddStep or flagAddActionIsExist, so they keep the
                // state they had before the call.
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            // True is returned both when a step was built and when nothing matched: a null type,
            // no selection, an unknown type or an unhandled check option.
            return true;
        }
        #endregion

        #region Method
        /// <summary>
        /// Reloads the parameter area for the step held in xmlDocAddStep. The selected action
        /// type's FieldValue decides which node to look for: customOptimization, customRollback, or
        /// otherwise action. When that node is missing, the parameters are cleared; when it exists,
        /// its type text goes to ChangeTypeComboSelection.
        /// </summary>
        private void FillExistActionParamSet()
        {
            try
            {
                // These three controls are enabled before anything is read, so they stay enabled
                // even when nothing is selected or when the lookup below fails and the catch runs.
                btnActionParamSet.IsEnabled = true;
                btnAddStepRemove.IsEnabled = true;
                cmbAddType.IsEnabled = true;
                ComboBoxOption cbo = null;

                object cmbobj = cmbActionType.SelectedItem;
                if (cmbobj != null)
                {
                    cbo = (ComboBoxOption)cmbobj;
                }
                if (cbo != null)
                {
                    // Contains is an ordinal, case-sensitive test, so FieldValue must hold "Custom
                    // Optimization" spelled exactly this way. This test runs before the "Custom
                    // RollBack" test.
                    if (cbo.FieldValue.Contains("Custom Optimization"))
                    {
                        // The // path searches the whole document, so the first customOptimization
                        // element in document order is taken, wherever it sits.
                        XmlNode xmlnodeOptimization = xmlDocAddStep.SelectSingleNode("//customOptimization");
                        if (xmlnodeOptimization == null)
                        {
                            // ClearActionParam runs first and the three states are set afterwards,
                            // so these values win over whatever ClearActionParam sets. Setting and
                            // choosing a type stay enabled, while removing is disabled because
                            // there is no step to remove.
                            ClearActionParam();
                            btnActionParamSet.IsEnabled = true;
                            cmbAddType.IsEnabled = true;
                            btnAddStepRemove.IsEnabled = false;
                        }
                        else
                        {
                            // The type name is read from the first child of the found node. When
                            // that node has no children, FirstChild is null and the resulting
                            // exception is shown by the catch below.
                            XmlNode type = xmlnodeOptimization.FirstChild;
                            ChangeTypeComboSelection(type.InnerText);
                        }
                    }
                    else if (cbo.FieldValue.Contains("Custom RollBack"))
                    {
                        XmlNode xmlnodeRollback = xmlDocAddStep.SelectSingleNode("//customRollback");
                        if (xmlnodeRollback == null)
                        {
                            ClearActionParam();
                            btnActionParamSet.IsEnabled = true;
                            cmbAddType.IsEnabled = true;
                            btnAddStepRemove.IsEnabled = false;
                        }
                        else
                        {
                            // As in the optimization branch, the first child of the rollback node
                            // supplies the type name.
                            XmlNode type = xmlnodeRollback.FirstChild;
                            ChangeTypeComboSelection(type.InnerText);
                        }
                    }
                    else
                    {
                        XmlNode xmlnodeOptimization = xmlDocAddStep.SelectSingleNode("//action");
                        if (xmlnodeOptimization != null)
                        {
                            // The // prefix makes this path absolute, so it returns the first type
                            // element in document order anywhere in xmlDocAddStep, not just below
                            // the action node found above. A missing type element gives null, and
                            // reading InnerText then throws into the catch.
                            XmlNode type = xmlnodeOptimization.SelectSingleNode("//type");
                            ChangeTypeComboSelection(type.InnerText);
                        }
                        else
                        {
                            ClearActionParam();
                            btnActionParamSet.IsEnabled = true;
                            cmbAddType.IsEnabled = true;
                            btnAddStepRemove.IsEnabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the XML lookups are shown and swallowed. The enabled states set at
                // the start of the method remain as they were.
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Passes the stored type name straight to fillParam. Exceptions from fillParam are shown
        /// here and not rethrown, so FillExistActionParamSet's own catch never sees them and that
        /// method carries on normally.
        /// </summary>
        private void ChangeTypeComboSelection(string actionType)
        {
            try
            {
                fillParam(actionType);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        #endregion
        #endregion
    }
}
