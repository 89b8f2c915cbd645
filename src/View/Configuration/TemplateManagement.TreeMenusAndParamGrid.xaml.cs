/*
 * Handles right-clicks and context-menu commands on the template tree of the TemplateManagement
 * page, and builds the action parameter grid used when adding a step. A right-click on a tree item
 * marks its Group or Step model as selected, then enables or disables the item's image and text
 * context menus by template type and, for steps, by whether the step's XML node has siblings.
 * Adding a group writes a new group element into xmlDoc, under or beside the selected group, and
 * adds it to the bound Groups tree. Adding a step resets the add-step panel and sets
 * flagAddInTemplate, which the Clear button later reads to choose between resetting the form and
 * reloading an existing step. The parameter grid is rebuilt in code for each action type. Most
 * handlers catch exceptions and show the message in a Windows Forms message box.
 */
using System.Linq;
using System.Windows.Controls;

namespace RalmeTec.View.Configuration
{
    /* The code behind of the TemplateManagement page. */
    public partial class TemplateManagement : Page
    {
        /* Synchronize the step selection of a template file tree list with the context menu. */
        private void EnabledStepContextMenu(Step selectedStep, System.Windows.Controls.ContextMenu txtImageMenu, System.Windows.Controls.ContextMenu txtMenu)
        {
            // The step is found by an XPath numeric match on its Id attribute, so a step with Id 5
            // gives "//step[@Id=5]". SelectSingleNode returns the first match in document order,
            // so Id values are expected to be unique across the whole document.
            System.Xml.XmlNode selectedXmlNode = xmlDoc.SelectSingleNode("//step[@Id=" + selectedStep.Id.ToString() + "]");
            // Any sibling node counts here, not only step elements. A step followed by a node of
            // another kind still gets Down enabled, and a step that is the first child of its
            // parent gets Up disabled.
            System.Xml.XmlNode nextNode = selectedXmlNode.NextSibling;
            System.Xml.XmlNode prevNode = selectedXmlNode.PreviousSibling;
            // Every item is enabled first, then Up and Down are disabled where the step has no
            // neighbour, so a state left by an earlier right-click does not stay.
            foreach (System.Windows.Controls.MenuItem item in txtImageMenu.Items)
            {
                item.IsEnabled = true;
                // Headers are compared with Equals against the literal strings "Down" and "Up", so
                // a menu item whose Header is not exactly that string is never disabled by this
                // check. For a step with no siblings at all, both Up and Down end up disabled.
                if (nextNode == null && item.Header.Equals("Down"))
                {
                    item.IsEnabled = false;
                    // An item cannot be both Down and Up, so the Up test is skipped once the Down
                    // test has matched.
                    continue;
                }
                if (prevNode == null && item.Header.Equals("Up"))
                {
                    item.IsEnabled = false;
                }
            }
            // The text block menu is given the same enabled state as the image menu, so the result
            // does not depend on whether the user right-clicked the icon or the label of the tree
            // item.
            foreach (System.Windows.Controls.MenuItem textMenuItem in txtMenu.Items)
            {
                textMenuItem.IsEnabled = true;
                if (nextNode == null && textMenuItem.Header.Equals("Down"))
                {
                    textMenuItem.IsEnabled = false;
                    continue;
                }
                if (prevNode == null && textMenuItem.Header.Equals("Up"))
                {
                    textMenuItem.IsEnabled = false;
                }
            }
        }

        private void trv_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Runs before the context menu opens. It first makes the clicked tree item the
            // selected one, then sets which of its menu items are enabled, so the menu shows a
            // state that fits the item under the mouse.
            try
            {
                /* Synchronize group selection of group list */
                System.Windows.Controls.TreeViewItem treeViewItem = sender as System.Windows.Controls.TreeViewItem;
                // The cast uses as, so a sender that is not a TreeViewItem yields null and the
                // handler does nothing.
                if (treeViewItem != null)
                {
                    object header = treeViewItem.Header;
                    if (header is Group)
                    {
                        // Selection is set on the bound model rather than on the TreeViewItem.
                        // Later commands such as menuAddGroup_Click read
                        // treeViewTemplate.SelectedItem and depend on this.
                        Group selectedGroup = (Group)treeViewItem.Header;
                        selectedGroup.IsSelected = true;
                        int Id = selectedGroup.Id;
                        // The context menus are attached to the Image and TextBlock inside the
                        // item's visual tree, so both are found through a depth-first search of
                        // the TreeViewItem.
                        System.Windows.Controls.Image image = FindVisualChild<System.Windows.Controls.Image>(treeViewItem);
                        System.Windows.Controls.TextBlock textBlock = FindVisualChild<System.Windows.Controls.TextBlock>(treeViewItem);
                        if (image != null && textBlock != null)
                        {
                            System.Windows.Controls.ContextMenu txtImageMenu = image.ContextMenu;
                            System.Windows.Controls.ContextMenu txtMenu = textBlock.ContextMenu;
                            // Menu state is changed only when both menus exist. An item missing
                            // either one keeps whatever state its menus already had.
                            if (txtImageMenu != null && txtMenu != null)
                            {
                                // Renvivan templates can be reordered only when a key file exists,
                                // and otherwise their menus are disabled. MyTemplates are always
                                // editable. Any other template type leaves the menus unchanged.
                                switch (SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type)
                                {
                                    case OSOT.Common.TemplateType.Renvivan:
                                        // Only the true or false result of ExistKeyFile is used
                                        // here, and the out value is discarded.
                                        if (ExistKeyFile(SelectedTemplateFileViewModel, out _))
                                        {
                                            EnabaledGroupContextMenu(txtImageMenu, txtMenu, Id);
                                        }
                                        else
                                        {
                                            DisabaledGroupContextMenu(txtImageMenu, txtMenu);
                                        }
                                        break;
                                    case OSOT.Common.TemplateType.MyTemplates:
                                        EnabaledGroupContextMenu(txtImageMenu, txtMenu, Id);
                                        break;
                                }
                            }
                        }
                        // The Step branch below is only reached when the header is not a Group.
                        return;
                    }
                    if (header is Step)
                    {
                        Step selectedStep = (Step)treeViewItem.Header;
                        selectedStep.IsSelected = true;
                        // The step's details are loaded into the details panel before its menu
                        // state is set, so the panel matches the item that was right-clicked.
                        FillNodeInformationWithGroupBox(selectedStep.Id);
                        System.Windows.Controls.Image image = FindVisualChild<System.Windows.Controls.Image>(treeViewItem);
                        System.Windows.Controls.TextBlock textBlock = FindVisualChild<System.Windows.Controls.TextBlock>(treeViewItem);
                        if (image != null && textBlock != null)
                        {
                            System.Windows.Controls.ContextMenu txtImageMenu = image.ContextMenu;
                            System.Windows.Controls.ContextMenu txtMenu = textBlock.ContextMenu;
                            if (txtImageMenu != null && txtMenu != null)
                            {
                                // This uses the same template-type rule as for groups: a key file
                                // is needed for Renvivan templates, and MyTemplates are always
                                // enabled.
                                switch (SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type)
                                {
                                    case OSOT.Common.TemplateType.Renvivan:
                                        if (ExistKeyFile(SelectedTemplateFileViewModel, out _))
                                        {
                                            EnabledStepContextMenu(selectedStep, txtImageMenu, txtMenu);
                                        }
                                        else
                                        {
                                            DisabledStepContextMenu(txtImageMenu, txtMenu);
                                        }
                                        break;
                                    case OSOT.Common.TemplateType.MyTemplates:
                                        EnabledStepContextMenu(selectedStep, txtImageMenu, txtMenu);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Any exception from the selection, XML lookup or menu updates is shown as an
                // error message and not rethrown, so the right-click itself goes ahead.
                System.Windows.Forms.MessageBox.Show(exception.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /* Get element object of type T with parent object using recursive */
        private childItem FindVisualChild<childItem>(System.Windows.DependencyObject obj) where childItem : System.Windows.DependencyObject
        {
            // Searches depth-first and checks each child before its own subtree. The first match
            // found in that order is returned, even when it sits deep inside a later sibling's
            // descendants.
            int childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childrenCount; i++)
            {
                System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                // The is test already fails for null, so the null check only makes that case
                // explicit.
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                // Recursion goes down one visual level per call. For an obj with no children the
                // loop does not run, and the method returns null.
                childItem childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            // For a reference type constrained to DependencyObject, default is null, which the
            // callers test for.
            return default(childItem);
        }

        /* 'Add New Step' menu event handler */
        private void menuAddStep_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A new empty document is created for each add. Any partly built step from an
                // earlier add is dropped.
                xmlDocAddStep = new System.Xml.XmlDocument();
                // The menu item's DataContext is taken to be the Group it was opened on. Any other
                // type makes the cast throw, and the catch below reports it.
                Group group = (Group)((System.Windows.Controls.MenuItem)sender).DataContext;
                group.IsSelected = true;
                // The step/group details box is hidden and the add-step box is shown in its place,
                // so the two panels do not appear together.
                groupBoxSteporGroupDetails.Visibility = System.Windows.Visibility.Collapsed;
                groupboxAddStep.Visibility = System.Windows.Visibility.Visible;
                lblGroupName.Content = group.Name;
                txtaddStepName.Text = "";
                txtaddStepDesc.Text = "";
                txtaddStepOsReleaseId.Text = "";
                cmbAddStepType.SelectedIndex = 0;
                btnStepSet.IsEnabled = true;
                btnAddStepClear.IsEnabled = false;
                btnAddStepRemove.IsEnabled = false;
                cmbAddType.SelectedIndex = 0;
                cmbActionType.SelectedIndex = 0;
                btnAddStep.Visibility = System.Windows.Visibility.Visible;
                btnAddStep.Content = "Add";
                // Add stays disabled while the form is empty. Parameter input and the action-type
                // combo boxes are also disabled at this point.
                btnAddStep.IsEnabled = false;
                // Marks the panel as being in add mode. btnAddStepClear_Click reads this flag to
                // decide whether Clear resets the form or asks to reload an existing step.
                flagAddInTemplate = true;
                btnAddStepClear.Content = "Clear";
                btnActionParamSet.IsEnabled = false;
                btnAddStepRemove.IsEnabled = false;
                cmbAddType.IsEnabled = false;
                cmbActionType.IsEnabled = false;
                // Index 1 of the reboot-required combo box is the default for a new step, and
                // btnAddStepClear_Click restores the same index.
                cmbIsRebootRequired.SelectedIndex = 1;
                // The OS list is emptied because it may still hold entries from the step that was
                // shown before.
                cmbRunOnOS.Items.Clear();
                // Only TextBox children of the parameter grid are blanked here. Combo boxes and
                // check boxes that a previous action type put in the grid keep their values.
                foreach (object children in gridActionParam.Children)
                {
                    if (children is System.Windows.Controls.TextBox)
                    {
                        ((System.Windows.Controls.TextBox)children).Text = "";
                    }
                }
                txtPreview.Text = "";
                // Reset so that the new step starts with no action recorded as already existing.
                flagAddActionIsExist = false;
            }
            catch (System.Exception ex)
            {
                // The error is reported, and any controls set before the failing line keep their
                // new state.
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /* New Group Button click */
        private void menuAddGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The add-group window opens only while a Group is selected in the tree. With a
                // Step selected, or nothing selected, the command does nothing.
                if (treeViewTemplate.SelectedItem is Group)
                {
                    bool isOpenedAddGroupWindow = false;
                    System.Windows.WindowCollection windows = System.Windows.Application.Current.Windows;
                    // The loop goes through every open application window, so at most one AddGroup
                    // window is kept in use. If one is already open, it is brought forward instead
                    // of a new one being created.
                    foreach (System.Windows.Window window in windows)
                    {
                        if (window is AddGroup)
                        {
                            isOpenedAddGroupWindow = true;
                            window.Activate();
                        }
                    }
                    if (!isOpenedAddGroupWindow)
                    {
                        // The window is given this page, which has the public AddGroupDetails
                        // method for writing the new group.
                        AddGroup addGroup = new AddGroup(this);
                        addGroup.Show();
                    }
                }
            }
            catch (System.Exception exception)
            {
                System.Windows.Forms.MessageBox.Show(exception.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /* Create a new xml node(<group>) with user's inputted propertys , insert a child node in the(xmlDoc property). */
        public void AddGroupDetails(string groupName, string desc, bool level)
        {
            try
            {
                // nodeId is a shared counter. It is incremented first, then assigned, so if nodeId
                // is 7 the new group gets Id 8, and that same value is written to the XML Id
                // attribute below.
                Group group = new Group();
                group.Id = nodeId += 1;
                // The cast assumes the tree selection is still the Group that was checked in
                // menuAddGroup_Click when the dialog opened.
                Group selectedGroup = (Group)treeViewTemplate.SelectedItem;
                // The selected group's element is found with the same numeric Id XPath that is
                // used for steps.
                System.Xml.XmlNode selectedXmlNode = xmlDoc.SelectSingleNode("//group[@Id=" + selectedGroup.Id.ToString() + "]");
                // The element is created by xmlDoc, which lets it be appended to that document's
                // nodes below.
                System.Xml.XmlNode childNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, "group", null);
                System.Xml.XmlAttribute nameAttribute = xmlDoc.CreateAttribute("name");
                // CreateAttribute returns a new attribute, so these null checks do not skip
                // anything in practice. Each attribute is set and then attached to the new
                // element.
                if (nameAttribute != null)
                {
                    nameAttribute.Value = groupName;
                    childNode.Attributes.Append(nameAttribute);
                }
                System.Xml.XmlAttribute descriptionAttribute = xmlDoc.CreateAttribute("description");
                if (descriptionAttribute != null)
                {
                    descriptionAttribute.Value = desc;
                    childNode.Attributes.Append(descriptionAttribute);
                }
                System.Xml.XmlAttribute idAttribute = xmlDoc.CreateAttribute("Id");
                if (idAttribute != null)
                {
                    idAttribute.Value = group.Id.ToString();
                    childNode.Attributes.Append(idAttribute);
                }/* Now childNode : seted all propertys */
                /* modify xmlDoc */
                if (selectedXmlNode != null)
                {
                    // When level is true, the new group is added as a sibling by appending it to
                    // the selected group's parent, and it goes after the parent's last child. When
                    // level is false, it becomes the selected group's last child.
                    if (level.Equals(true))
                    {
                        if (selectedXmlNode.ParentNode != null)
                        {
                            // A selected element with no parent gets no sibling in the XML, but
                            // the tree below is still updated.
                            selectedXmlNode.ParentNode.AppendChild(childNode);
                        }
                    }
                    else
                    {
                        selectedXmlNode.AppendChild(childNode);
                    }
                }
                // Name is set on the model only after the XML work. The new element's name
                // attribute already came from groupName.
                group.Name = groupName;
                btnReset.IsEnabled = true;
                if (level.Equals(true))
                {
                    // groupNodeForAdd holds the new sibling group so that ModifyItemSource can
                    // insert it into a nested collection.
                    groupNodeForAdd = group;
                    groupNodeForAdd.IsSelected = true;
                    // Sibling insertion searches the tree starting from the top-level Groups. If
                    // the selected group is at top level, the new group is added to Groups.
                    // Otherwise each top-level group's SubNodes is passed to ModifyItemSource in
                    // "add" mode with the selected Id.
                    foreach (Group gp in Groups)
                    {
                        if (gp != null)
                        {
                            if (gp.Id.Equals(selectedGroup.Id))
                            {
                                // The loop is left right after Groups is changed, so enumeration
                                // does not continue over the collection that was just modified.
                                Groups.Add(groupNodeForAdd);
                                break;
                            }
                            ModifyItemSource("add", gp.SubNodes, selectedGroup.Id);
                        }
                    }
                }
                else
                {
                    // SubNodes may be null for a group that has never had children, so it is
                    // created on first use.
                    if (selectedGroup.SubNodes == null)
                    {
                        selectedGroup.SubNodes = new System.Collections.ObjectModel.ObservableCollection<object>();
                    }
                    group.IsSelected = true;
                    selectedGroup.SubNodes.Add(group);
                    // The parent group is expanded so that the newly selected child is visible in
                    // the tree.
                    selectedGroup.IsExpanded = true;
                }
                // Records that the group structure has changed since the template was loaded.
                bGroupModified = true;
            }
            catch (System.Exception exception)
            {
                System.Windows.Forms.MessageBox.Show(exception.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void btnCloseStep_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only hides the add-step box. Field values and flagAddInTemplate stay as they are
            // until the next add or clear.
            groupboxAddStep.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void btnAddStepClear_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // In add mode, Clear resets the whole form. In edit mode, it offers to throw away
                // the edits and reload the step.
                if (flagAddInTemplate)
                {
                    // ClearActionParam enables the parameter Set, Remove and add-type controls.
                    // The lines below disable them again, so after Clear only the step Set and
                    // Edit OS buttons remain enabled, and Add, Clear and the parameter controls
                    // stay disabled.
                    ClearActionParam();
                    cmbRunOnOS.Items.Clear();
                    btnStepSet.IsEnabled = true;
                    btnAddStepClear.IsEnabled = true;
                    btnEditOS.IsEnabled = true;
                    txtPreview.Text = "";
                    txtaddStepName.Text = "";
                    txtaddStepDesc.Text = "";
                    txtaddStepOsReleaseId.Text = "";
                    cmbAddStepType.SelectedIndex = 0;
                    btnAddStep.IsEnabled = false;
                    btnActionParamSet.IsEnabled = false;
                    btnAddStepRemove.IsEnabled = false;
                    cmbAddType.IsEnabled = false;
                    cmbActionType.IsEnabled = false;
                    btnAddStepClear.IsEnabled = false;
                    cmbIsRebootRequired.SelectedIndex = 1;
                    cmbEnablerule.IsEnabled = false;
                    // The step being built is dropped by replacing its document with an empty one.
                    xmlDocAddStep = new System.Xml.XmlDocument();
                }
                else
                {
                    // On No, nothing changes and the edited values stay in the form.
                    if (System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_discard_step_change_question, OSOT.Common.CAction.StrInformation, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // In edit mode the tree selection is expected to be a Step. A Group there
                        // would make the cast throw, and the catch reports it.
                        Step selectedStep = (Step)treeViewTemplate.SelectedItem;
                        FillNodeInformationWithGroupBox(selectedStep.Id);
                        // After the reload, the name in the text box is copied back to the tree
                        // item. This undoes any name change shown in the tree during the edit.
                        selectedStep.Name = txtaddStepName.Text;
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /* Clear ActionParam's textboxs and comboboxs */
        private void ClearActionParam()
        {
            try
            {
                // The parameter Set, Remove and add-type controls are enabled whenever the grid
                // exists, whether or not anything is cleared below.
                if (gridActionParam != null)
                {
                    btnActionParamSet.IsEnabled = true;
                    btnAddStepRemove.IsEnabled = true;
                    cmbAddType.IsEnabled = true;
                }
                System.Windows.Controls.ComboBoxItem comboBoxItem = null;
                // The selection is cast to ComboBoxItem, so cmbAddType is expected to hold
                // ComboBoxItem entries. Any other item type throws, and the catch below reports
                // it.
                if (cmbAddType != null)
                {
                    object selectedItem = cmbAddType.SelectedItem;
                    if (selectedItem != null)
                    {
                        comboBoxItem = (System.Windows.Controls.ComboBoxItem)selectedItem;
                    }
                }
                // Text boxes are cleared and the star is removed only when an add type is
                // selected. With no selection, the grid keeps its contents.
                if (comboBoxItem != null)
                {
                    foreach (object children in gridActionParam.Children)
                    {
                        if (children is System.Windows.Controls.TextBox)
                        {
                            ((System.Windows.Controls.TextBox)children).Text = "";
                        }
                    }
                    // The required-field star added for some add types sits in row 4 under the
                    // name lblStarFlag. Only that label is removed, and the flag records that it
                    // is gone.
                    System.Collections.Generic.IEnumerable<System.Windows.Controls.Label> labels =
                        gridActionParam.Children.Cast<System.Windows.UIElement>().OfType<System.Windows.Controls.Label>().Where(c => System.Windows.Controls.Grid.GetRow(c) == 4);
                    // Only the first label in row 4 named lblStarFlag is taken and removed. The
                    // star labels built in FillActionParamGridWithControl have no Name and are not
                    // matched by this search.
                    System.Windows.Controls.Label label = null;
                    foreach (System.Windows.Controls.Label rowLabel in labels)
                    {
                        if (rowLabel.Name.Equals("lblStarFlag"))
                        {
                            label = rowLabel;
                            break;
                        }
                    }
                    if (label != null)
                    {
                        gridActionParam.Children.Remove(label);
                    }
                    // The flag is cleared even when no star label was found, so the next add-type
                    // change can add the star again.
                    flagAddTypeStar = false;
                }
            }
            catch (System.Exception exception)
            {
                System.Windows.Forms.MessageBox.Show(exception.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /* Clear Parameter Button event handler */
        private void btnActionpClear_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The parameter Clear button uses the same reset as the add-step Clear.
            ClearActionParam();
        }

        /* Called when cmbActionType.SelectedItem changed */
        private void FillActionParamGridWithControl(string type)
        {
            try
            {
                // Each known type clears the grid and lays out its own controls. Labels go in
                // column 0, inputs in column 1, and red required-field stars in column 2.
                if (gridActionParam != null)
                {
                    // A type string that matches none of these cases leaves the grid exactly as it
                    // was, including controls from the previous type.
                    switch (type)
                    {
                        case "Registry":
                            // The grid is cleared first so that controls and event subscriptions
                            // from the previous action type are removed along with their elements.
                            gridActionParam.Children.Clear();
                            System.Windows.Controls.CheckBox registryShowMessageOnlyCheckBox = new System.Windows.Controls.CheckBox();
                            registryShowMessageOnlyCheckBox.Content = _showMessageOnlyCheckboxText;
                            /* ShowMessageOnly CheckBox */
                            registryShowMessageOnlyCheckBox.Height = 23;
                            System.Windows.Controls.Grid.SetRow(registryShowMessageOnlyCheckBox, 0);
                            System.Windows.Controls.Grid.SetColumn(registryShowMessageOnlyCheckBox, 1);
                            gridActionParam.Children.Add(registryShowMessageOnlyCheckBox);
                            // All four show-message handlers are shared by the Registry and
                            // Service check boxes.
                            registryShowMessageOnlyCheckBox.Checked += chbShowMessage_Checked;
                            registryShowMessageOnlyCheckBox.Unchecked += chbShowMessage_Unchecked;
                            registryShowMessageOnlyCheckBox.GotFocus += chbShowMessage_GotFocus;
                            registryShowMessageOnlyCheckBox.LostFocus += chbShowMessage_LostFocus;
                            System.Windows.Controls.Label commandLabel = new System.Windows.Controls.Label();
                            // Controls created in code are not registered in the page's name
                            // scope. Their Name can only be matched by walking
                            // gridActionParam.Children.
                            commandLabel.Name = "lblCommand";
                            commandLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            commandLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                            commandLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            commandLabel.Content = _commandLabelText;
                            System.Windows.Controls.Grid.SetRow(commandLabel, 1);
                            System.Windows.Controls.Grid.SetColumn(commandLabel, 0);
                            /* Above is Command Label */
                            System.Windows.Controls.ComboBox cmdTypeComboBox = new System.Windows.Controls.ComboBox();
                            cmdTypeComboBox.Name = "cmbCmdType";
                            cmdTypeComboBox.Height = 23;
                            // SelectionChanged is subscribed before the default index is set.
                            // Setting the index later raises the event once, so
                            // cmbCmdType_SelectionChanged runs for the ADD default.
                            cmdTypeComboBox.SelectionChanged += cmbCmdType_SelectionChanged;
                            System.Windows.Controls.ComboBoxItem addItem = new System.Windows.Controls.ComboBoxItem();
                            addItem.Content = "ADD";
                            cmdTypeComboBox.Items.Add(addItem);
                            System.Windows.Controls.ComboBoxItem deleteKeyItem = new System.Windows.Controls.ComboBoxItem();
                            deleteKeyItem.Content = "DELETEKEY";
                            cmdTypeComboBox.Items.Add(deleteKeyItem);
                            System.Windows.Controls.ComboBoxItem deleteValueItem = new System.Windows.Controls.ComboBoxItem();
                            deleteValueItem.Content = "DELETEVALUE";
                            cmdTypeComboBox.Items.Add(deleteValueItem);
                            System.Windows.Controls.ComboBoxItem loadItem = new System.Windows.Controls.ComboBoxItem();
                            loadItem.Content = "LOAD";
                            cmdTypeComboBox.Items.Add(loadItem);
                            System.Windows.Controls.ComboBoxItem unloadItem = new System.Windows.Controls.ComboBoxItem();
                            unloadItem.Content = "UNLOAD";
                            cmdTypeComboBox.Items.Add(unloadItem);
                            System.Windows.Controls.Grid.SetRow(cmdTypeComboBox, 1);
                            System.Windows.Controls.Grid.SetColumn(cmdTypeComboBox, 1);
                            // The combo box is added to the grid before its selection is set, so
                            // the handler runs while the box is already a child of the grid.
                            gridActionParam.Children.Add(commandLabel);
                            gridActionParam.Children.Add(cmdTypeComboBox);
                            cmdTypeComboBox.SelectedIndex = 0;/* Default */
                            break;
                        case "Service":
                            // A Service action has the show-message check box in row 0, the
                            // service name in row 1 and the start mode in row 2.
                            gridActionParam.Children.Clear();
                            System.Windows.Controls.CheckBox serviceShowMessageOnlyCheckBox = new System.Windows.Controls.CheckBox();
                            serviceShowMessageOnlyCheckBox.Content = _showMessageOnlyCheckboxText;
                            /* 'Show message only' CheckBox */
                            serviceShowMessageOnlyCheckBox.Height = 23;
                            System.Windows.Controls.Grid.SetRow(serviceShowMessageOnlyCheckBox, 0);
                            System.Windows.Controls.Grid.SetColumn(serviceShowMessageOnlyCheckBox, 1);
                            gridActionParam.Children.Add(serviceShowMessageOnlyCheckBox);
                            serviceShowMessageOnlyCheckBox.Checked += chbShowMessage_Checked;
                            serviceShowMessageOnlyCheckBox.Unchecked += chbShowMessage_Unchecked;
                            serviceShowMessageOnlyCheckBox.GotFocus += chbShowMessage_GotFocus;
                            serviceShowMessageOnlyCheckBox.LostFocus += chbShowMessage_LostFocus;
                            System.Windows.Controls.Label serviceNameLabel = new System.Windows.Controls.Label();
                            serviceNameLabel.Name = "lblServiceName";
                            serviceNameLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            serviceNameLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                            serviceNameLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            serviceNameLabel.Content = "Service Name: ";
                            System.Windows.Controls.Grid.SetRow(serviceNameLabel, 1);
                            System.Windows.Controls.Grid.SetColumn(serviceNameLabel, 0);
                            /* Service Name Label */
                            System.Windows.Controls.Label starFlagLabel = new System.Windows.Controls.Label();
                            starFlagLabel.Content = "*";
                            starFlagLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            starFlagLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            starFlagLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            starFlagLabel.Foreground = System.Windows.Media.Brushes.Red;
                            starFlagLabel.FontSize = 20.0;
                            System.Windows.Controls.Grid.SetRow(starFlagLabel, 1);
                            System.Windows.Controls.Grid.SetColumn(starFlagLabel, 2);
                            /* '*' flag Label */
                            System.Windows.Controls.Label startModeLabel = new System.Windows.Controls.Label();
                            startModeLabel.Name = "lblStartMode";
                            startModeLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            startModeLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                            startModeLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            startModeLabel.Content = "Start Mode: ";
                            System.Windows.Controls.Grid.SetRow(startModeLabel, 2);
                            System.Windows.Controls.Grid.SetColumn(startModeLabel, 0);
                            /* StartMode Label */
                            System.Windows.Controls.TextBox serviceNameTextBox = new System.Windows.Controls.TextBox();
                            // The text boxes are 25 high and the combo boxes and check boxes 23.
                            serviceNameTextBox.Height = 25;
                            System.Windows.Controls.Grid.SetRow(serviceNameTextBox, 1);
                            System.Windows.Controls.Grid.SetColumn(serviceNameTextBox, 1);
                            System.Windows.Controls.ComboBox startModeComboBox = new System.Windows.Controls.ComboBox();
                            startModeComboBox.Name = "cmbStartMode";
                            startModeComboBox.Height = 23;
                            System.Windows.Controls.ComboBoxItem autoStartModeItem = new System.Windows.Controls.ComboBoxItem();
                            autoStartModeItem.Content = "AUTO";
                            startModeComboBox.Items.Add(autoStartModeItem);
                            System.Windows.Controls.ComboBoxItem disabledStartModeItem = new System.Windows.Controls.ComboBoxItem();
                            disabledStartModeItem.Content = "DISABLED";
                            startModeComboBox.Items.Add(disabledStartModeItem);
                            System.Windows.Controls.ComboBoxItem manualStartModeItem = new System.Windows.Controls.ComboBoxItem();
                            manualStartModeItem.Content = "MANUAL";
                            startModeComboBox.Items.Add(manualStartModeItem);
                            System.Windows.Controls.Grid.SetRow(startModeComboBox, 2);
                            System.Windows.Controls.Grid.SetColumn(startModeComboBox, 1);
                            gridActionParam.Children.Add(serviceNameLabel);
                            gridActionParam.Children.Add(startModeLabel);
                            gridActionParam.Children.Add(serviceNameTextBox);
                            gridActionParam.Children.Add(startModeComboBox);
                            gridActionParam.Children.Add(starFlagLabel);
                            // The AUTO default is set before the combo box's handlers are
                            // subscribed, so this first selection does not run
                            // cmbStartMode_SelectionChanged.
                            startModeComboBox.SelectedIndex = 0;/* Default Value : AUTO */
                            /* Below is events' handler */
                            serviceNameTextBox.GotFocus += txtServiceName_GotFocus;
                            serviceNameTextBox.TextChanged += txtServiceName_TextChanged;
                            serviceNameTextBox.LostFocus += txtServiceName_LostFocus;
                            startModeComboBox.GotFocus += cmbStartMode_GotFocus;
                            startModeComboBox.SelectionChanged += cmbStartMode_SelectionChanged;
                            startModeComboBox.LostFocus += cmbStartMode_LostFocus;
                            break;
                        case "ShellExecute":
                            // ShellExecute needs a single required command line in row 0.
                            gridActionParam.Children.Clear();
                            System.Windows.Controls.Label cmdLabel = new System.Windows.Controls.Label();
                            cmdLabel.Name = "lblShellExecutecmd";
                            cmdLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cmdLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                            cmdLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            cmdLabel.Content = _commandLabelText;
                            System.Windows.Controls.Grid.SetRow(cmdLabel, 0);
                            System.Windows.Controls.Grid.SetColumn(cmdLabel, 0);
                            System.Windows.Controls.Label cmdStarFlagLabel = new System.Windows.Controls.Label();
                            cmdStarFlagLabel.Content = "*";
                            cmdStarFlagLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cmdStarFlagLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            cmdStarFlagLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            cmdStarFlagLabel.Foreground = System.Windows.Media.Brushes.Red;
                            cmdStarFlagLabel.FontSize = 20.0;
                            System.Windows.Controls.Grid.SetRow(cmdStarFlagLabel, 0);
                            System.Windows.Controls.Grid.SetColumn(cmdStarFlagLabel, 2);
                            // This is the only TextBox in the ShellExecute layout, so the TextBox
                            // loop in ClearActionParam clears just this value.
                            System.Windows.Controls.TextBox cmdTextbox = new System.Windows.Controls.TextBox();
                            cmdTextbox.Height = 25;
                            System.Windows.Controls.Grid.SetRow(cmdTextbox, 0);
                            System.Windows.Controls.Grid.SetColumn(cmdTextbox, 1);
                            gridActionParam.Children.Add(cmdLabel);
                            gridActionParam.Children.Add(cmdTextbox);
                            gridActionParam.Children.Add(cmdStarFlagLabel);
                            // The command box reports focus, edits and focus loss to the page
                            // through its three handlers.
                            cmdTextbox.GotFocus += txtShellExecutecmd_GotFocus;
                            cmdTextbox.TextChanged += txtShellExecutecmd_TextChanged;
                            cmdTextbox.LostFocus += txtShellExecutecmd_LostFocus;
                            break;
                        case "SchTasks":
                            gridActionParam.Children.Clear();
                            System.Windows.Controls.Label taskNameLabel = new System.Windows.Controls.Label();
                            taskNameLabel.Name = "lbltaskName";
                            taskNameLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            taskNameLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                            taskNameLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            taskNameLabel.Content = _taskNameLabelText;
                            System.Windows.Controls.Grid.SetRow(taskNameLabel, 0);
                            System.Windows.Controls.Grid.SetColumn(taskNameLabel, 0);
                            System.Windows.Controls.Label schStatusLabel = new System.Windows.Controls.Label();
                            schStatusLabel.Name = "lblstatus";
                            schStatusLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            schStatusLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                            schStatusLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            schStatusLabel.Content = _statusLabelText;
                            System.Windows.Controls.Grid.SetRow(schStatusLabel, 1);
                            System.Windows.Controls.Grid.SetColumn(schStatusLabel, 0);
                            System.Windows.Controls.TextBox schTaskNameTextBox = new System.Windows.Controls.TextBox();
                            schTaskNameTextBox.Height = 25;
                            // The tooltip shows the literal text TaskName.
                            schTaskNameTextBox.ToolTip = "TaskName";
                            System.Windows.Controls.Grid.SetRow(schTaskNameTextBox, 0);
                            System.Windows.Controls.Grid.SetColumn(schTaskNameTextBox, 1);
                            // No SelectedIndex is set on the status combo box, so it starts with
                            // nothing selected (index -1) until the user picks ENABLED or
                            // DISABLED.
                            System.Windows.Controls.ComboBox schStatusComboBox = new System.Windows.Controls.ComboBox();
                            System.Windows.Controls.ComboBoxItem enabledStatusItem = new System.Windows.Controls.ComboBoxItem();
                            enabledStatusItem.Content = "ENABLED";
                            schStatusComboBox.Items.Add(enabledStatusItem);
                            System.Windows.Controls.ComboBoxItem disabledStatusItem = new System.Windows.Controls.ComboBoxItem();
                            disabledStatusItem.Content = "DISABLED";
                            schStatusComboBox.Items.Add(disabledStatusItem);
                            schStatusComboBox.Height = 23;
                            System.Windows.Controls.Grid.SetRow(schStatusComboBox, 1);
                            System.Windows.Controls.Grid.SetColumn(schStatusComboBox, 1);
                            // In SchTasks both the task name and the status are marked as
                            // required, with one star on row 0 and one on row 1.
                            System.Windows.Controls.Label schTaskNameStarFlagLabel = new System.Windows.Controls.Label();
                            schTaskNameStarFlagLabel.Content = "*";
                            schTaskNameStarFlagLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            schTaskNameStarFlagLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            schTaskNameStarFlagLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            schTaskNameStarFlagLabel.Foreground = System.Windows.Media.Brushes.Red;
                            schTaskNameStarFlagLabel.FontSize = 20.0;
                            System.Windows.Controls.Grid.SetRow(schTaskNameStarFlagLabel, 0);
                            System.Windows.Controls.Grid.SetColumn(schTaskNameStarFlagLabel, 2);
                            System.Windows.Controls.Label schStatusStarFlagLabel = new System.Windows.Controls.Label();
                            schStatusStarFlagLabel.Content = "*";
                            schStatusStarFlagLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            schStatusStarFlagLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            schStatusStarFlagLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            schStatusStarFlagLabel.Foreground = System.Windows.Media.Brushes.Red;
                            schStatusStarFlagLabel.FontSize = 20.0;
                            System.Windows.Controls.Grid.SetRow(schStatusStarFlagLabel, 1);
                            System.Windows.Controls.Grid.SetColumn(schStatusStarFlagLabel, 2);
                            gridActionParam.Children.Add(taskNameLabel);
                            gridActionParam.Children.Add(schStatusLabel);
                            gridActionParam.Children.Add(schTaskNameTextBox);
                            gridActionParam.Children.Add(schStatusComboBox);
                            gridActionParam.Children.Add(schTaskNameStarFlagLabel);
                            gridActionParam.Children.Add(schStatusStarFlagLabel);
                            schTaskNameTextBox.GotFocus += txtTaskName_GotFocus;
                            schTaskNameTextBox.TextChanged += txtTaskName_TextChanged;
                            schTaskNameTextBox.LostFocus += txtTaskName_LostFocus;
                            // The status combo box's handlers are subscribed with no default
                            // selection set, so no selection event is raised while the layout is
                            // built.
                            schStatusComboBox.GotFocus += combStatus_GotFocus;
                            schStatusComboBox.SelectionChanged += combStatus_SelectionChanged;
                            schStatusComboBox.LostFocus += combStatus_LostFocus;
                            break;
                        case "Custom Check":
                            // Custom Check puts only the target selector in row 0 and has no
                            // required star.
                            gridActionParam.Children.Clear();
                            System.Windows.Controls.Label targetLabel = new System.Windows.Controls.Label();
                            targetLabel.Name = "lblTarget";
                            targetLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            targetLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                            targetLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                            targetLabel.Content = "Target: ";
                            System.Windows.Controls.Grid.SetRow(targetLabel, 0);
                            System.Windows.Controls.Grid.SetColumn(targetLabel, 0);
                            /* Target Label */
                            System.Windows.Controls.ComboBox targetComboBox = new System.Windows.Controls.ComboBox();
                            targetComboBox.Name = "cmbTarget";
                            targetComboBox.Height = 23;
                            // SelectionChanged is subscribed before SelectedIndex is set below, so
                            // cmbTarget_SelectionChanged runs once for the Disk Count default.
                            targetComboBox.SelectionChanged += cmbTarget_SelectionChanged;
                            System.Windows.Controls.ComboBoxItem diskCountItem = new System.Windows.Controls.ComboBoxItem();
                            diskCountItem.Content = "Disk Count";
                            targetComboBox.Items.Add(diskCountItem);
                            System.Windows.Controls.ComboBoxItem diskSpaceItem = new System.Windows.Controls.ComboBoxItem();
                            diskSpaceItem.Content = "Disk Space";
                            targetComboBox.Items.Add(diskSpaceItem);
                            System.Windows.Controls.ComboBoxItem installedProgramItem = new System.Windows.Controls.ComboBoxItem();
                            installedProgramItem.Content = "Installed Program";
                            targetComboBox.Items.Add(installedProgramItem);
                            /* Target ComboBox */
                            System.Windows.Controls.Grid.SetRow(targetComboBox, 0);
                            System.Windows.Controls.Grid.SetColumn(targetComboBox, 1);
                            gridActionParam.Children.Add(targetLabel);
                            gridActionParam.Children.Add(targetComboBox);
                            // Index 0 is Disk Count, the first of the three targets added above.
                            targetComboBox.SelectedIndex = 0;
                            break;
                    }
                }
            }
            catch (System.Exception exception)
            {
                // A failure partway through leaves the grid with whatever controls were added
                // before the exception.
                System.Windows.Forms.MessageBox.Show(exception.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }
    }
}
