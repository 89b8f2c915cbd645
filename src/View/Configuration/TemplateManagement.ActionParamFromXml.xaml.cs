/*
 * Loads one saved template action from XML into the editing grid of the template page.
 * FillActionParam reads the text of the action-type node and picks the matching entry in
 * cmbAddType. It then walks that node's siblings and parent and copies each parameter into a
 * control in gridActionParam, found by control type and grid row. Custom Check actions pass their
 * parameter node to FillDiskCheckProperties or FillProgramCheckProperties. After filling, the
 * enabled state of the grid's children is set from the type of the selected template's parent
 * node. The fill reads and updates the fields flagAddTypeStar and registryType, and any exception
 * becomes an error message box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace RalmeTec.View.Configuration
{
    public partial class TemplateManagement : Page
    {
        /// <summary>
        /// Expects the node whose inner text names the action type. Its parent carries the
        /// messageOnly and skipForHku attributes, and its next sibling holds either a command
        /// element or the parameters. A null node does nothing at all, not even the enabling pass.
        /// Controls are found by filtering gridActionParam children on control type and
        /// Grid.GetRow, so the row numbers here must match the grid laid out for the selected type.
        /// First throws when no such control exists, and that exception ends the fill in the catch
        /// below.
        /// </summary>
        private void FillActionParam(System.Xml.XmlNode xmlNodefillAction)
        {
            // Any failure, such as a bad boolean attribute or a missing control, stops the fill
            // part way. Controls already set keep their new values, so the grid can show a
            // half-filled action.
            try
            {
                if (xmlNodefillAction != null)
                {
                    bool messageOnly = false;
                    // The attribute is read from the parent of the type node, not from the type
                    // node itself. Convert.ToBoolean accepts "true" or "false" in any letter case;
                    // other text throws FormatException and lands in the catch.
                    XmlAttribute messageOnlyAttribute = xmlNodefillAction.ParentNode.Attributes["messageOnly"];
                    if (messageOnlyAttribute != null)
                    {
                        messageOnly = Convert.ToBoolean(messageOnlyAttribute.Value);
                    }
                    // Shared by the Registry and ShellExecute cases; in both it is the element
                    // directly after the type node.
                    XmlNode commandNode;
                    // Matching is exact and case-sensitive. An unknown type text selects nothing
                    // in cmbAddType and goes straight to the enabling loop.
                    switch (xmlNodefillAction.InnerText)
                    {
                        case "Registry":
                            // cmbAddType indices follow this switch: Registry 0, Service 1,
                            // ShellExecute 2, SchTasks 3, Custom Check 4. Each case then reads the
                            // grid with its own row layout, e.g. row 1 is a combo box for Registry
                            // but a text box for Service.
                            this.cmbAddType.SelectedIndex = 0;
                            commandNode = xmlNodefillAction.NextSibling;
                            // The row 0 check box mirrors messageOnly for Registry actions,
                            // whatever the command.
                            this.gridActionParam.Children.Cast<UIElement>().OfType<CheckBox>().Where(c => Grid.GetRow(c) == 0).First().IsChecked = messageOnly;
                            // Defaults to false when the parent has no skipForHku attribute;
                            // otherwise it is parsed the same way as messageOnly.
                            bool skipForHku = false;
                            if (xmlNodefillAction.ParentNode != null)
                            {
                                XmlAttribute skipForHkuAttribute = xmlNodefillAction.ParentNode.Attributes["skipForHku"];
                                if (skipForHkuAttribute != null)
                                {
                                    skipForHku = Convert.ToBoolean(skipForHkuAttribute.Value);
                                }
                            }
                            // The row 1 combo box holds the registry command. Its indices are ADD
                            // 0, DELETEKEY 1, DELETEVALUE 2, LOAD 3, UNLOAD 4.
                            ComboBox commandComboBox = this.gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>().Where(c => Grid.GetRow(c) == 1).First();
                            // Two XML shapes are handled. In one, a command element is followed by
                            // a params sibling. In the other there is no command element: the
                            // params element is looked up under the parent and filled as an ADD.
                            if (commandNode.Name.Equals("command"))
                            {
                                if (commandComboBox == null)
                                    break;
                                // Command text that matches no case leaves the combo box and the
                                // fields as they were.
                                switch (commandNode.InnerText)
                                {
                                    case "ADD":
                                        commandComboBox.SelectedIndex = 0;
                                        // The params element is taken as the sibling right after
                                        // command. Its children are found by relative XPath, so
                                        // their order inside params does not matter.
                                        XmlNode addParamsNode = commandNode.NextSibling;
                                        XmlNode addKeyNameNode = addParamsNode.SelectSingleNode("./keyName");
                                        TextBox addKeyNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 2).First();
                                        // keyName is written only when present. Unlike valueName
                                        // and data, a missing keyName does not clear the box.
                                        if (addKeyNameNode != null && addKeyNameNode.Name.Equals("keyName") && addKeyNameTextBox != null)
                                            addKeyNameTextBox.Text = addKeyNameNode.InnerText;
                                        XmlNode addValueNameNode = addParamsNode.SelectSingleNode("./valueName");
                                        TextBox addValueNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 3).First();
                                        // A present valueName fills row 3. An absent one clears
                                        // the box, so a value name from a previously shown action
                                        // does not remain.
                                        if (addValueNameNode != null)
                                        {
                                            if (addValueNameNode.Name.Equals("valueName") && addValueNameTextBox != null)
                                            {
                                                addValueNameTextBox.Text = addValueNameNode.InnerText;
                                                // flagAddTypeStar limits the grid to one red star
                                                // label at row 4, column 2. Once it is true, later
                                                // fills add no second label, and nothing in this
                                                // file sets it back to false.
                                                if (!this.flagAddTypeStar)
                                                {
                                                    System.Windows.Controls.Label label = new System.Windows.Controls.Label();
                                                    label.Content = "*";
                                                    label.Name = "lblStarFlag";
                                                    label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                                    label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                                    label.Margin = new System.Windows.Thickness(0.0, 0.0, 3.0, 0.0);
                                                    label.Foreground = System.Windows.Media.Brushes.Red;
                                                    label.FontSize = 20.0;
                                                    Grid.SetRow(label, 4);
                                                    Grid.SetColumn(label, 2);
                                                    this.gridActionParam.Children.Add(label);
                                                    this.flagAddTypeStar = true;
                                                }
                                            }
                                        }
                                        else if (addValueNameTextBox != null)
                                            addValueNameTextBox.Text = "";
                                        XmlNode addTypeNode = addParamsNode.SelectSingleNode("./type");
                                        ComboBox addTypeComboBox = this.gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>().Where(c => Grid.GetRow(c) == 4).First();
                                        // Without a type element, the row 4 combo box returns to
                                        // index 0.
                                        if (addTypeNode != null)
                                        {
                                            if (addTypeNode.Name.Equals("type"))
                                            {
                                                // registryType keeps the raw text even when it
                                                // matches none of the cases below.
                                                this.registryType = addTypeNode.InnerText;
                                                // Maps onto the row 4 combo box as REG_BINARY 1,
                                                // REG_DWORD 2, REG_SZ 3, REG_MULTI_SZ 4. Any other
                                                // text, for example REG_QWORD, falls back to 0.
                                                switch (this.registryType)
                                                {
                                                    case "REG_BINARY":
                                                        addTypeComboBox.SelectedIndex = 1;
                                                        break;
                                                    case "REG_DWORD":
                                                        addTypeComboBox.SelectedIndex = 2;
                                                        break;
                                                    case "REG_SZ":
                                                        addTypeComboBox.SelectedIndex = 3;
                                                        break;
                                                    case "REG_MULTI_SZ":
                                                        addTypeComboBox.SelectedIndex = 4;
                                                        break;
                                                    default:
                                                        addTypeComboBox.SelectedIndex = 0;
                                                        break;
                                                }
                                            }
                                        }
                                        else if (addTypeComboBox != null)
                                            addTypeComboBox.SelectedIndex = 0;
                                        XmlNode addDataNode = addParamsNode.SelectSingleNode("./data");
                                        // The data element fills the row 5 text box as plain text;
                                        // a missing data element clears it.
                                        TextBox addDataTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 5).First();
                                        // skipForHku is shown for ADD in the row 6 check box and
                                        // for DELETEVALUE in row 4. The other registry commands
                                        // have no such box.
                                        this.gridActionParam.Children.Cast<UIElement>().OfType<CheckBox>().Where(c => Grid.GetRow(c) == 6).First().IsChecked = skipForHku;
                                        if (addDataNode != null)
                                        {
                                            if (!addDataNode.Name.Equals("data") || addDataTextBox == null)
                                                break;
                                            addDataTextBox.Text = addDataNode.InnerText;
                                            break;
                                        }
                                        if (addDataTextBox == null)
                                            break;
                                        addDataTextBox.Text = "";
                                        break;
                                    case "DELETEKEY":
                                        // DELETEKEY fills only the key name at row 2 and clears it
                                        // when keyName is absent.
                                        commandComboBox.SelectedIndex = 1;
                                        XmlNode deleteKeyNameNode = commandNode.NextSibling.SelectSingleNode("./keyName");
                                        TextBox deleteKeyNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 2).First();
                                        if (deleteKeyNameNode != null)
                                        {
                                            if (!deleteKeyNameNode.Name.Equals("keyName") || deleteKeyNameTextBox == null)
                                                break;
                                            deleteKeyNameTextBox.Text = deleteKeyNameNode.InnerText;
                                            break;
                                        }
                                        if (deleteKeyNameTextBox == null)
                                            break;
                                        deleteKeyNameTextBox.Text = "";
                                        break;
                                    case "DELETEVALUE":
                                        commandComboBox.SelectedIndex = 2;
                                        // Set before the params are read, so the check box is
                                        // updated even if a later lookup throws.
                                        this.gridActionParam.Children.Cast<UIElement>().OfType<CheckBox>().Where(c => Grid.GetRow(c) == 4).First().IsChecked = skipForHku;
                                        XmlNode deleteValueParamsNode = commandNode.NextSibling;
                                        XmlNode deleteValueKeyNameNode = deleteValueParamsNode.SelectSingleNode("./keyName");
                                        TextBox deleteValueKeyNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 2).First();
                                        // Key and value names are written only when present;
                                        // missing elements leave rows 2 and 3 unchanged rather
                                        // than cleared.
                                        if (deleteValueKeyNameNode != null && deleteValueKeyNameNode.Name.Equals("keyName") && deleteValueKeyNameTextBox != null)
                                            deleteValueKeyNameTextBox.Text = deleteValueKeyNameNode.InnerText;
                                        XmlNode deleteValueNameNode = deleteValueParamsNode.SelectSingleNode("./valueName");
                                        TextBox deleteValueNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 3).First();
                                        if (deleteValueNameNode != null && deleteValueNameNode.Name.Equals("valueName") && deleteValueNameTextBox != null)
                                            deleteValueNameTextBox.Text = deleteValueNameNode.InnerText;
                                        break;
                                    case "LOAD":
                                        // LOAD fills the key name at row 2 and the file name at
                                        // row 3, each cleared when its element is absent.
                                        commandComboBox.SelectedIndex = 3;
                                        XmlNode loadParamsNode = commandNode.NextSibling;
                                        XmlNode loadKeyNameNode = loadParamsNode.SelectSingleNode("./keyName");
                                        TextBox loadKeyNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 2).First();
                                        if (loadKeyNameNode != null)
                                        {
                                            if (loadKeyNameNode.Name.Equals("keyName") && loadKeyNameTextBox != null)
                                                loadKeyNameTextBox.Text = loadKeyNameNode.InnerText;
                                        }
                                        else if (loadKeyNameTextBox != null)
                                            loadKeyNameTextBox.Text = "";
                                        XmlNode loadFileNameNode = loadParamsNode.SelectSingleNode("./fileName");
                                        TextBox loadFileNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 3).First();
                                        if (loadFileNameNode != null)
                                        {
                                            if (!loadFileNameNode.Name.Equals("fileName") || loadFileNameTextBox == null)
                                                break;
                                            loadFileNameTextBox.Text = loadFileNameNode.InnerText;
                                            break;
                                        }
                                        if (loadFileNameTextBox == null)
                                            break;
                                        loadFileNameTextBox.Text = "";
                                        break;
                                    case "UNLOAD":
                                        // UNLOAD behaves like DELETEKEY: only the row 2 key name
                                        // is filled or cleared.
                                        commandComboBox.SelectedIndex = 4;
                                        XmlNode unloadKeyNameNode = commandNode.NextSibling.SelectSingleNode("./keyName");
                                        TextBox unloadKeyNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 2).First();
                                        if (unloadKeyNameNode != null)
                                        {
                                            if (!unloadKeyNameNode.Name.Equals("keyName") || unloadKeyNameTextBox == null)
                                                break;
                                            unloadKeyNameTextBox.Text = unloadKeyNameNode.InnerText;
                                            break;
                                        }
                                        if (unloadKeyNameTextBox == null)
                                            break;
                                        unloadKeyNameTextBox.Text = "";
                                        break;
                                }
                                // Ends the Registry case after a command element was handled. The
                                // no-command branch below therefore runs only when the sibling is
                                // not named command.
                                break;
                            }
                            // No command element: the combo box is set to ADD and the fields below
                            // repeat the ADD fill, reading from the parent's params child.
                            // skipForHku is not written to any check box on this path.
                            commandComboBox.SelectedIndex = 0;
                            // showCommandRow is passed false only on this path; the command
                            // branches above never call it.
                            this.showCommandRow(false);
                            // params is found by relative path under the parent. If it is absent,
                            // the next lookup throws and the catch reports the error.
                            XmlNode paramsNode = xmlNodefillAction.ParentNode.SelectSingleNode("./params");
                            XmlNode keyNameNode = paramsNode.SelectSingleNode("./keyName");
                            TextBox keyNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 2).First();
                            // As for ADD, keyName is written only when present and is not cleared
                            // otherwise.
                            if (keyNameNode != null && keyNameNode.Name.Equals("keyName") && keyNameTextBox != null)
                                keyNameTextBox.Text = keyNameNode.InnerText;
                            XmlNode valueNameNode = paramsNode.SelectSingleNode("./valueName");
                            TextBox valueNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 3).First();
                            if (valueNameNode != null)
                            {
                                if (valueNameNode.Name.Equals("valueName") && valueNameTextBox != null)
                                {
                                    valueNameTextBox.Text = valueNameNode.InnerText;
                                    if (!this.flagAddTypeStar)
                                    {
                                        System.Windows.Controls.Label label = new System.Windows.Controls.Label();
                                        label.Content = "*";
                                        label.Name = "lblStarFlag";
                                        label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                        label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                        label.Margin = new System.Windows.Thickness(0.0, 0.0, 3.0, 0.0);
                                        label.Foreground = System.Windows.Media.Brushes.Red;
                                        label.FontSize = 20.0;
                                        Grid.SetRow(label, 4);
                                        Grid.SetColumn(label, 2);
                                        this.gridActionParam.Children.Add(label);
                                        this.flagAddTypeStar = true;
                                    }
                                }
                            }
                            else if (valueNameTextBox != null)
                                valueNameTextBox.Text = "";
                            XmlNode typeNode = paramsNode.SelectSingleNode("./type");
                            // Uses the same type mapping as ADD, and also stores the raw text in
                            // registryType.
                            ComboBox typeComboBox = this.gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>().Where(c => Grid.GetRow(c) == 4).First();
                            if (typeNode != null)
                            {
                                if (typeNode.Name.Equals("type"))
                                {
                                    this.registryType = typeNode.InnerText;
                                    switch (this.registryType)
                                    {
                                        case "REG_BINARY":
                                            typeComboBox.SelectedIndex = 1;
                                            break;
                                        case "REG_DWORD":
                                            typeComboBox.SelectedIndex = 2;
                                            break;
                                        case "REG_SZ":
                                            typeComboBox.SelectedIndex = 3;
                                            break;
                                        case "REG_MULTI_SZ":
                                            typeComboBox.SelectedIndex = 4;
                                            break;
                                        default:
                                            typeComboBox.SelectedIndex = 0;
                                            break;
                                    }
                                }
                            }
                            else if (typeComboBox != null)
                                typeComboBox.SelectedIndex = 0;
                            // data fills row 5 when present and clears it when absent.
                            XmlNode dataNode = paramsNode.SelectSingleNode("./data");
                            TextBox dataTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 5).First();
                            if (dataNode != null)
                            {
                                if (!dataNode.Name.Equals("data") || dataTextBox == null)
                                    break;
                                dataTextBox.Text = dataNode.InnerText;
                                break;
                            }
                            if (dataTextBox == null)
                                break;
                            dataTextBox.Text = "";
                            break;
                        case "Service":
                            // Service layout: the messageOnly check box is at row 0, the service
                            // name text box at row 1 and the start mode combo box at row 2.
                            this.cmbAddType.SelectedIndex = 1;
                            XmlNode serviceParamsNode = xmlNodefillAction.NextSibling;
                            // Service parameters are read by position: first child serviceName,
                            // second startMode. XmlNodeList returns null for an index past its
                            // end, so fewer children leave the controls unchanged. The name checks
                            // reject the children when they appear in the other order.
                            XmlNode serviceNameNode = serviceParamsNode.ChildNodes[0];
                            this.gridActionParam.Children.Cast<UIElement>().OfType<CheckBox>().Where(c => Grid.GetRow(c) == 0).First().IsChecked = messageOnly;
                            TextBox serviceNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 1).First();
                            if (serviceNameNode != null && serviceNameNode.Name.Equals("serviceName") && serviceNameTextBox != null)
                                serviceNameTextBox.Text = serviceNameNode.InnerText;
                            XmlNode startModeNode = serviceParamsNode.ChildNodes[1];
                            ComboBox startModeComboBox = this.gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>().Where(c => Grid.GetRow(c) == 2).First();
                            if (startModeNode != null && startModeNode.Name.Equals("startMode") && startModeComboBox != null)
                            {
                                // Upper-casing makes the match case-insensitive, so "auto" becomes
                                // AUTO and selects 0. Any other mode, such as "BOOT", keeps the
                                // current selection.
                                switch (startModeNode.InnerText.ToUpper())
                                {
                                    case "AUTO":
                                        startModeComboBox.SelectedIndex = 0;
                                        break;
                                    case "DISABLED":
                                        startModeComboBox.SelectedIndex = 1;
                                        break;
                                    case "MANUAL":
                                        startModeComboBox.SelectedIndex = 2;
                                        break;
                                }
                            }
                            break;
                        case "ShellExecute":
                            this.cmbAddType.SelectedIndex = 2;
                            // ShellExecute needs the element right after the type node to be named
                            // command. Its text fills the row 0 text box; a missing or differently
                            // named sibling writes nothing.
                            commandNode = xmlNodefillAction.NextSibling;
                            if (commandNode == null)
                                break;
                            TextBox shellCommandTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 0).First();
                            if (!commandNode.Name.Equals("command") || shellCommandTextBox == null)
                                break;
                            shellCommandTextBox.Text = commandNode.InnerText;
                            break;
                        case "SchTasks":
                            this.cmbAddType.SelectedIndex = 3;
                            // SchTasks: taskName fills the row 0 text box. status is upper-cased
                            // and assigned as the Text of the row 1 combo box, so "ready" is set
                            // as READY. Whether an item is selected depends on the combo box
                            // holding an item with that text.
                            XmlNode taskParamsNode = xmlNodefillAction.NextSibling;
                            XmlNode taskNameNode = taskParamsNode.SelectSingleNode("./taskName");
                            TextBox taskNameTextBox = this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 0).First();
                            if (taskNameNode != null && taskNameNode.Name.Equals("taskName") && taskNameTextBox != null)
                                taskNameTextBox.Text = taskNameNode.InnerText;
                            XmlNode taskStatusNode = taskParamsNode.SelectSingleNode("./status");
                            ComboBox taskStatusComboBox = this.gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>().Where(c => Grid.GetRow(c) == 1).First();
                            if (taskStatusNode != null && taskStatusNode.Name.Equals("status") && taskStatusComboBox != null)
                                taskStatusComboBox.Text = taskStatusNode.InnerText.ToUpper();
                            break;
                        case "Custom Check":
                            this.cmbAddType.SelectedIndex = 4;
                            // Custom Check uses two siblings in order: first the target name, then
                            // the params element passed to the fill helper. The params may be
                            // null, and both helpers return early in that case.
                            XmlNode checkTargetNode = xmlNodefillAction.NextSibling;
                            string innerText = checkTargetNode.InnerText;
                            XmlNode checkParamsNode = checkTargetNode.NextSibling;
                            ComboBox checkTargetComboBox = this.gridActionParam.Children.Cast<UIElement>().OfType<ComboBox>().Where(c => Grid.GetRow(c) == 0).First();
                            // Disk Count and Disk Space share the disk helper and differ only in
                            // the row 0 selection (0 and 1); Installed Program selects 2. An
                            // unknown target selects and fills nothing.
                            switch (innerText)
                            {
                                case "Disk Count":
                                    checkTargetComboBox.SelectedIndex = 0;
                                    this.FillDiskCheckProperties(checkParamsNode);
                                    break;
                                case "Disk Space":
                                    checkTargetComboBox.SelectedIndex = 1;
                                    this.FillDiskCheckProperties(checkParamsNode);
                                    break;
                                case "Installed Program":
                                    checkTargetComboBox.SelectedIndex = 2;
                                    this.FillProgramCheckProperties(checkParamsNode);
                                    break;
                            }
                            break;
                    }
                    // Enabling depends on the type of the template's parent node. Renvivan
                    // templates are editable only when ExistKeyFile succeeds. MyTemplates are
                    // always editable. Other types keep whatever enabled state the controls
                    // already had.
                    foreach (System.Windows.UIElement child in this.gridActionParam.Children)
                    {
                        // The template type is read again for every child, and for Renvivan
                        // ExistKeyFile runs once per child with its key output left unread here.
                        // Because the switch is the last statement in the loop body, break and
                        // continue have the same effect.
                        switch (this.SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type)
                        {
                            case OSOT.Common.TemplateType.Renvivan:
                                string key;
                                bool hasKeyFile = this.ExistKeyFile(this.SelectedTemplateFileViewModel, out key);
                                child.IsEnabled = hasKeyFile;
                                break;
                            case OSOT.Common.TemplateType.MyTemplates:
                                child.IsEnabled = true;
                                continue;
                            default:
                                continue;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are shown through the Windows Forms MessageBox with the Hand icon and
                // CAction.StrError as caption. The method then returns normally to its caller.
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Fills the limits of a disk check. ".//" searches every descendant of the params node and
        /// takes the first match in document order. noLess goes to the row 1 text box and noGreater
        /// to row 2. A missing element leaves its box untouched rather than cleared, and a missing
        /// noLess still lets noGreater be filled.
        /// </summary>
        private void FillDiskCheckProperties(System.Xml.XmlNode xmlNodeParams)
        {
            if (xmlNodeParams == null)
                return;
            XmlNode noLessNode = xmlNodeParams.SelectSingleNode(".//noLess");
            if (noLessNode != null)
                this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 1).First().Text = noLessNode.InnerText;
            XmlNode noGreaterNode = xmlNodeParams.SelectSingleNode(".//noGreater");
            if (noGreaterNode == null)
                return;
            this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 2).First().Text = noGreaterNode.InnerText;
        }

        /// <summary>
        /// Puts the first programName found anywhere under the params node into the row 1 text box.
        /// With no params node or no programName, the box keeps its current text.
        /// </summary>
        private void FillProgramCheckProperties(System.Xml.XmlNode xmlNodeParams)
        {
            if (xmlNodeParams == null)
                return;
            XmlNode programNameNode = xmlNodeParams.SelectSingleNode(".//programName");
            if (programNameNode == null)
                return;
            this.gridActionParam.Children.Cast<UIElement>().OfType<TextBox>().Where(c => Grid.GetRow(c) == 1).First().Text = programNameNode.InnerText;
        }
    }
}
