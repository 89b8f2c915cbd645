/*
 * Edits the XML template held in the shared xmlDoc field through two trees: treeViewTemplateFiles
 * picks a template file, and treeViewTemplate shows that template's Group and Step objects, with
 * the top-level groups kept in the Groups collection. Selecting a node goes through
 * SelectItemChangedAction. It fills the property panels from the matching //group or //step
 * element, records selectedNodeId, and sets which buttons and fields are enabled according to the
 * directory type. Group edits are written into xmlDoc, mirrored into the tree objects through
 * ModifyItemSource, and mark the template modified so Reset becomes available.
 * SaveSelectedTemplate copies the header fields onto the sequence root and writes the file,
 * ResetAction reloads the file from disk and reselects the last node, and Copy2MyTemplate
 * registers a copied file under the MyTemplates directory.
 */
namespace RalmeTec.View.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;
    using System.Xml.Linq;
    using RalmeTec.LocalTemplate;
    using RalmeTec.ViewModel;
    using TemplateManagementViewModel = RalmeTec.ViewModel.TemplateManagementViewModel;
    using MyTemplateViewModel = RalmeTec.ViewModel.MyTemplateViewModel;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using RalmeTec.DataAccess;

    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : Page
    {

        /// <summary>
        /// Copies the page's header fields onto the root element of xmlDoc and writes the document
        /// for the selected template file. obj is a tree item from treeViewTemplateFiles: a
        /// directory only draws a warning, and any other object does nothing. xmlDoc must already
        /// hold a loaded template whose root element is sequence, because root is used directly.
        /// </summary>
        private void SaveSelectedTemplate(object obj)
        {
            if (obj is TemplateManagementViewModel.TemplateDirectoryViewModel)
            {
                // A directory has no single file to save, so the user is only warned and nothing
                // is written.
                System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_select_template_to_save, global::OSOT.Common.CAction.StrWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (obj is TemplateManagementViewModel.TemplateFileViewModel)
            {
                var file4Save = obj as TemplateManagementViewModel.TemplateFileViewModel;
                string filePath = file4Save.TemplateFile.Path;

                // Each block below either overwrites an existing root attribute or appends a new
                // one at the end of the root's attribute list. After this the document carries all
                // eight header attributes, even ones whose text box is empty.
                XmlNode root = xmlDoc.SelectSingleNode("sequence");

                if (root.Attributes["name"] != null)
                {
                    root.Attributes["name"].Value = this.templateName.Text;
                }
                else
                {
                    var nameAttribute = xmlDoc.CreateAttribute("name");
                    nameAttribute.Value = this.templateName.Text;
                    root.Attributes.Append(nameAttribute);
                }

                if (root.Attributes["description"] != null)
                {
                    root.Attributes["description"].Value = this.templateDesc.Text;
                }
                else
                {
                    var descriptionAttribute = xmlDoc.CreateAttribute("description");
                    descriptionAttribute.Value = this.templateDesc.Text;
                    root.Attributes.Append(descriptionAttribute);
                }

                if (root.Attributes["author"] != null)
                {
                    root.Attributes["author"].Value = this.templateAuthor.Text;
                }
                else
                {
                    var authorAttribute = xmlDoc.CreateAttribute("author");
                    authorAttribute.Value = this.templateAuthor.Text;
                    root.Attributes.Append(authorAttribute);
                }

                if (root.Attributes["version"] != null)
                {
                    root.Attributes["version"].Value = this.templateVersion.Text;
                }
                else
                {
                    var versionAttribute = xmlDoc.CreateAttribute("version");
                    versionAttribute.Value = this.templateVersion.Text;
                    root.Attributes.Append(versionAttribute);
                }

                if (root.Attributes["authorEmail"] != null)
                {
                    root.Attributes["authorEmail"].Value = this.templateContact.Text;
                }
                else
                {
                    var contactAttribute = xmlDoc.CreateAttribute("authorEmail");
                    contactAttribute.Value = this.templateContact.Text;
                    root.Attributes.Append(contactAttribute);
                }

                // runOnOs and osReleaseId are not read from a text box; GetSupportedOS and
                // GetSupportedReleaseVersion build them from OsCollection and
                // ReleaseVersionCollection.
                if (root.Attributes["runOnOs"] != null)
                {
                    root.Attributes["runOnOs"].Value = this.GetSupportedOS(this.OsCollection);
                }
                else
                {
                    var runOnOsAttribute = xmlDoc.CreateAttribute("runOnOs");
                    runOnOsAttribute.Value = this.GetSupportedOS(this.OsCollection);
                    root.Attributes.Append(runOnOsAttribute);
                }

                if (root.Attributes["osReleaseId"] != null)
                {
                    root.Attributes["osReleaseId"].Value = this.GetSupportedReleaseVersion(this.ReleaseVersionCollection);
                }
                else
                {
                    var releaseVersionAttribute = xmlDoc.CreateAttribute("osReleaseId");
                    releaseVersionAttribute.Value = this.GetSupportedReleaseVersion(this.ReleaseVersionCollection);
                    root.Attributes.Append(releaseVersionAttribute);
                }

                if (root.Attributes["website"] != null)
                {
                    root.Attributes["website"].Value = this.templateWebsite.Text;
                }
                else
                {
                    var templateWebSiteAttribute = xmlDoc.CreateAttribute("website");
                    templateWebSiteAttribute.Value = this.templateWebsite.Text;
                    root.Attributes.Append(templateWebSiteAttribute);
                }

                // The directory type alone decides where the file goes. Any type other than
                // Renvivan or MyTemplates writes nothing. A Renvivan path ending neither in the
                // postfix nor in .xml is also left unwritten. In both cases the attributes changed
                // above stay only in memory.
                switch (file4Save.TemplateFile.ParentNode.Type)
                {
                    case OSOT.Common.TemplateType.Renvivan:
                        // A Renvivan template whose path carries the collection postfix is not
                        // written back to that path. It is written into the local Renvivan
                        // template folder as "<TemplateInfo.Id>.xml". For example, Id 42 becomes
                        // "42.xml" in that folder.
                        if (filePath.EndsWith(TemplateCollectionManager.RENVIVAN_TEMPLATE_NAME_POSTFIX))
                        {
                            string filesPath = LocalTemplateManager.GetRenvivanTemplatePath();
                            string fileNameUpd = file4Save.TemplateFile.TemplateInfo.Id + ".xml";
                            filePath = Path.Combine(filesPath, fileNameUpd);
                            xmlDoc.Save(filePath);
                        }
                        else if (filePath.EndsWith(".xml"))
                        {
                            // A Renvivan file whose path already ends in .xml is overwritten in
                            // place.
                            xmlDoc.Save(filePath);
                        }
                        break;
                    case OSOT.Common.TemplateType.MyTemplates:
                        // MyTemplates files are written back to their own path.
                        xmlDoc.Save(filePath);
                        break;
                    default:
                        break;
                }

                // The message uses the file item's Name before it is updated below, and it is
                // shown whether or not a branch above wrote the file.
                string saveMessage = RalmeTec.Properties.Template.save_template_content_p1 + " " + file4Save.TemplateFile.Name + " " + RalmeTec.Properties.Template.save_template_content_p2;
                string saveTitle = RalmeTec.Properties.Template.save_template_title;
                // After the message, only the display Name of SelectedTemplateFileViewModel
                // follows templateName; the file's path and name on disk stay as they were.
                System.Windows.Forms.MessageBox.Show(saveMessage, saveTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);

                // update UI Elements SelectMyTemplate
                SelectedTemplateFileViewModel.Name = this.templateName.Text;

                // Reached for every template file item, including the cases above where nothing
                // was written to disk.
                Configuration.FlagNewTemplateAdd = true;
            }
        }


        /// <summary>
        /// Walks the tree depth first and turns on IsSelected and IsExpanded for nodes whose Name
        /// matches an entry of the same kind in selectedList, a list of Step and Group objects such
        /// as FlattenPropertiesTree collects. Matching is by name only: if the list holds a
        /// selected Step named Cleanup, every step named Cleanup is selected, in whichever group it
        /// sits. Flags are only set to true here; nodes not in the list keep their current state.
        /// </summary>
        private void ResetTree(Group groups, List<object> selectedList)
        {
            foreach (var node in groups.SubNodes)
            {
                if (node is Step)
                {
                    foreach (var o in selectedList)
                    {
                        if (!(o is Step))
                            continue;
                        // Every item in groups.SubNodes is assumed to be either a Step or a Group,
                        // because the else branch casts to Group unconditionally.
                        if ( ((Step)o).Name.Equals(((Step)node).Name))
                        {
                            ((Step)node).IsSelected = true;
                        }
                    }
                }
                else
                {
                    foreach (var o in selectedList)
                    {
                        if (!(o is Group))
                            continue;
                    
                        // A matching group takes IsSelected and IsExpanded separately, so a listed
                        // group that was expanded but not selected is only expanded.
                        if (((Group)o).Name.Equals(((Group)node).Name))
                        {
                            if (((Group)o).IsSelected)
                            {
                                ((Group)node).IsSelected = true;
                            }
                            if (((Group)o).IsExpanded)
                            {
                                ((Group)node).IsExpanded = true;
                            }
                        }
                    }
                    // The recursion runs for every group whether or not it matched, so nested
                    // nodes are restored even under groups that are not in the list.
                    this.ResetTree((Group)node, selectedList);
                }

            }
        }

        /// <summary>
        /// Appends to the selectedProperties field, in depth-first order, every selected Step and
        /// every Group that is expanded or selected, at all levels under groups. It never clears
        /// selectedProperties, so two calls without clearing it in between list the same nodes
        /// twice.
        /// </summary>
        private void FlattenPropertiesTree(Group groups)
        {
            foreach (var node in groups.SubNodes)
            {
                if (node is Step)
                {
                    if (((Step)node).IsSelected)
                    {
                        selectedProperties.Add(node);
                    }
                }
                else
                {
                    if (((Group)node).IsExpanded || ((Group)node).IsSelected)
                    {
                        selectedProperties.Add(node);
                    }

                    // Children are visited even when their group is collapsed and unselected, so a
                    // selected step inside a collapsed group is still collected.
                    this.FlattenPropertiesTree((Group)node);
                }
            }
        }

        /// <summary>
        /// Save template to File.
        /// </summary>
        /// <param name="sender">global::System.Object type</param>
        /// <param name="e">global::System.Windows.RoutedEventArgs type</param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The step editor's OS release id box is checked before anything is saved. On bad
            // syntax the error is shown, gbOsReleaseIdCaption is revealed, and SaveTemplate is not
            // called. FillNodeInformationWithGroupBox collapses that caption again when another
            // step is shown.
            if (!ValidateOsReleaseIdTextSyntax(this.txtaddStepOsReleaseId.Text))
            {
                System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_incorrect_release_ver_syntax, global::OSOT.Common.CAction.StrError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.gbOsReleaseIdCaption.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                this.SaveTemplate();
            }
        }

        /// <summary>
        /// Method to Copy and Edit xml file.
        /// </summary>
        /// <param name="sender">global::System.Object type</param>
        /// <param name="e">global::System.Windows.RoutedEventArgs type</param>
        private void btnCopyEdit_Click(object sender, RoutedEventArgs e)
        {
            // Works on the item selected in the template file tree, not on the step tree.
            var selectedItem = this.treeViewTemplateFiles.SelectedItem;

            if (selectedItem is TemplateManagementViewModel.TemplateDirectoryViewModel)
            {
                System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_select_template_to_copy_and_edit, global::OSOT.Common.CAction.StrWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (selectedItem is TemplateManagementViewModel.TemplateFileViewModel)
            {
                // just in case user edit template and make copy, ask if to save content first
                if (bGroupModified || bStepModified)
                {
                    // With unsaved group or step edits the user chooses: Cancel stops before the
                    // dialog opens, Yes saves through SaveTemplate first, and No only clears both
                    // modified flags, leaving the edited xmlDoc in memory.
                    var res = System.Windows.Forms.MessageBox.Show(String.Format(RalmeTec.Properties.MessageBox.content_save_template_before_leave, SelectedTemplateFileViewModel.Name), global::OSOT.Common.CAction.StrWarning, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                    if (System.Windows.Forms.DialogResult.Cancel == res)
                        return;
                    else if (System.Windows.Forms.DialogResult.Yes == res)
                    {
                        SaveTemplate();
                    }
                    else
                    {
                        bGroupModified = false;
                        bStepModified = false;
                    }
                }
                var file4Copy = selectedItem as TemplateManagementViewModel.TemplateFileViewModel;
                // The dialog is modal. Its view model receives the selected file item and this
                // page, and ShowDialog blocks until the dialog closes.
                CopyAndEdit copyWindow = new CopyAndEdit()
                {
                    DataContext = new MyTemplateViewModel.CopyEditViewModel(file4Copy, this)
                };
                copyWindow.ShowDialog(); 
            }
        }

        /// <summary>
        /// Registers an already written template copy under the first directory whose type is
        /// MyTemplates. path must point to a readable template, because TemplateInfo is loaded from
        /// it. Two objects are built for the one file: a view model added to the directory view
        /// model's TemplateFiles for the tree, and a TemplateFile added to the directory model's
        /// own TemplateFiles. The source item is deselected even when no MyTemplates directory
        /// exists, in which case nothing is added.
        /// </summary>
        public void Copy2MyTemplate(TemplateManagementViewModel.TemplateFileViewModel templateFileViewModel, string name, string path)
        {
            //deselect copied template
            templateFileViewModel.IsSelected = false;

            foreach (var templatedirectory in TemplateDirectories)
            {
                if (templatedirectory.TemplateDirectory.Type == OSOT.Common.TemplateType.MyTemplates)
                {
                    TemplateManagementViewModel.TemplateFileViewModel newCopy = new TemplateManagementViewModel.TemplateFileViewModel();
                    TemplateFile newCopyFile = new TemplateFile();

                    //File name is the name of the new copy
                    newCopy.TemplateFile.Name = name;
                    newCopyFile.Name = name;

                    newCopy.TemplateFile.ParentNode = templatedirectory.TemplateDirectory;
                    newCopyFile.ParentNode = templatedirectory.TemplateDirectory;

                    //Select and expand the new created copy of the template
                    newCopy.IsSelected = true;

                    //Set the path where it is saved
                    newCopy.TemplateFile.Path = path;
                    newCopyFile.Path = path;

                    //also expand the folder it reside in 
                    templatedirectory.IsExpanded = true;


                    //Load XML
                    newCopy.TemplateFile.TemplateInfo = LocalTemplateManager.GetTemplateInfoFromXML(TemplateCollectionManager.LoadTemplate(path));
                    // The template at path is loaded and parsed a second time here, so newCopyFile
                    // holds the result of its own call rather than the one given to newCopy.
                    newCopyFile.TemplateInfo = LocalTemplateManager.GetTemplateInfoFromXML(TemplateCollectionManager.LoadTemplate(path));

                    templatedirectory.TemplateFiles.Add(newCopy);

                    templatedirectory.TemplateDirectory.TemplateFiles.Add(newCopyFile);

                    // Only the first MyTemplates directory receives the copy.
                    break;
                }
            }

        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Throws away unsaved edits of the selected file by reloading it through ResetAction.
            ResetAction(this.treeViewTemplateFiles.SelectedItem);
        }
        /// <summary>
        /// Reloads the selected template file from disk into xmlDoc, refills the step tree from it,
        /// reselects the node whose Id is in selectedNodeId, and clears the modified state. A
        /// selected directory returns at once without touching the flags or the Reset button. If
        /// LoadTemplate returns null, xmlDoc is left null and the tree is not refilled, but the
        /// reselection and flag reset still run on the existing Groups.
        /// </summary>
        private void ResetAction(object obj)
        {
            if (obj is TemplateManagementViewModel.TemplateDirectoryViewModel)
            {
                // No additional action at the moment
                return;
            }

            if (obj is TemplateManagementViewModel.TemplateFileViewModel)
            {
                var selTemplate = obj as TemplateManagementViewModel.TemplateFileViewModel;
                TemplateFile selectedTemplateFile = selTemplate.TemplateFile;

                string fileName = selectedTemplateFile.Name;
                string filePath = selectedTemplateFile.Path;

                // Load template file with XML
                xmlDoc = TemplateCollectionManager.LoadTemplate(filePath);
                if (xmlDoc != null)
                {
                    FillTemplateTreeview(xmlDoc);
                }
            }

            // A top-level group with the id is selected and ends the loop; otherwise each group's
            // subtree is searched. Group and step ids are compared with the same selectedNodeId,
            // which SelectItemChangedAction records from either kind of node.
            foreach (Group groupType in this.Groups)
            {
                if (groupType.Id == selectedNodeId)
                {
                    groupType.IsSelected = true;
                    break;
                }
                else
                {
                    this.SelectSubNode(groupType, this.selectedNodeId);
                }
            }
            this.btnReset.IsEnabled = false;
            this.bGroupModified = false;
            this.bStepModified = false;
            // A fresh empty document replaces xmlDocAddStep, dropping the step copy the editor was
            // working on.
            this.xmlDocAddStep = new XmlDocument();
        }

        /// <summary>
        /// Depth-first search under group that selects the Group or Step whose Id equals nodeId.
        /// break only ends the loop at the current level. After a match inside a nested call, the
        /// caller goes on with its remaining siblings, so a later node with the same Id is selected
        /// too.
        /// </summary>
        private void SelectSubNode(Group group, int nodeId)
        {
            foreach (var node in group.SubNodes)
            {
                if (node is Group)
                {
                    var g = node as Group;

                    if (g.Id == nodeId)
                    {
                        g.IsSelected = true;
                        break;
                    }
                    else
                    {
                        this.SelectSubNode(g, nodeId);
                    }
                }
                else if (node is Step)
                {
                    var s = node as Step;
                    if (s.Id == nodeId)
                    {
                        s.IsSelected = true;
                        break;
                    }
                }
            }
        }

        private void SetPropertyForGroup(int groupId, string prop, string value)
        {
            XmlNode groupNode = xmlDoc.SelectSingleNode("//group[@Id=" + groupId.ToString() + "]");
            if (groupNode != null)
            {
                if (groupNode.Attributes[prop] != null)
                {
                    groupNode.Attributes[prop].Value = value;
                }
                else
                {
                    XmlAttribute strAttribute = xmlDoc.CreateAttribute(prop);
                    if (strAttribute != null)
                    {
                        strAttribute.Value = value;
                        groupNode.Attributes.Append(strAttribute);
                    }
                }
            }
        }

        private void txtName_GotFocus(object sender, RoutedEventArgs e)
        {
            // bGroupNameFocus gates txtName_TextChanged. Text that code sets while the box is
            // unfocused, such as DisplayPropertiesForGroup filling it, is therefore not treated as
            // a user edit.
            bGroupNameFocus = true;
        }

        private void txtName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (bGroupNameFocus)
            {
                // The selected item of the step tree decides which group is renamed.
                object selItem = this.treeViewTemplate.SelectedItem;

                // Only group renames are handled here; while a Step is selected this handler
                // changes nothing.
                if (selItem is Group)
                {
                    // An empty name shows an error and returns focus to txtName, and the XML and
                    // tree keep the last accepted name.
                    if (ValidateStepOrGroupForProperties("Group"))
                    {
                        int groupId = (selItem as Group).Id;
                        // Every keystroke writes the name into xmlDoc and then into the tree. A
                        // top-level group is renamed directly; a nested one is renamed through
                        // ModifyItemSource, which reads txtName.Text itself.
                        SetPropertyForGroup(groupId, "name", this.txtName.Text);
                        foreach (Group groupType in Groups)
                        {
                            if (groupType.Id == groupId)
                            {
                                groupType.Name = this.txtName.Text;
                                break;
                            }
                            // Runs only for top-level groups that did not match, and the loop goes
                            // on to the next top-level group even after a nested match.
                            this.ModifyItemSource("set", groupType.SubNodes, groupId);

                        }
                        bGroupModified = true;
                        this.btnReset.IsEnabled = true;
                    }
                }
            }
        }

        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            bGroupNameFocus = false;
        }

        private void txtdesc_GotFocus(object sender, RoutedEventArgs e)
        {
            bGroupDescFocus = true;
        }

        private void txtdesc_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Gated like the name handler, through bGroupDescFocus. The description lives only in
            // xmlDoc; no tree object is updated.
            if (bGroupDescFocus)
            {
                object selItem = this.treeViewTemplate.SelectedItem;
                if (selItem is Group)
                {
                    // The check is on txtName, so a description edit is refused while the name box
                    // is empty.
                    if (ValidateStepOrGroupForProperties("Group"))
                    {
                        int groupId = (selItem as Group).Id;
                        SetPropertyForGroup(groupId, "description", this.txtdesc.Text);
                        this.bGroupModified = true;
                        this.btnReset.IsEnabled = true;
                    }
                }
            }
        }

        private void txtdesc_LostFocus(object sender, RoutedEventArgs e)
        {
            bGroupDescFocus = false;
        }

        /// <summary>
        /// Clears the step editor's focus flags so none stays set from the node selected before; it
        /// runs before SelectItemChangedAction refills those fields.
        /// </summary>
        private void InitElementsFocus()
        {
            bAddStepNameFocus = false;
            bAddStepDescFocus = false;
            bAddStepTypeFocus = false;
            bIsRebootRequiredFocus = false;
            bRunOnOsFocus = false;
            bDefaultSelectedFocus = false;
            bStatusFocus = false;
            bTaskNameFocus = false;
            bShellExecCmdFocus = false;
            bStartModeFocus = false;
            bServiceNameFocus = false;
            bKeyNameFocus = false;
            bValueFocus = false;
            bTypeRegistryFocus = false;
            bDataFocus = false;
            bFileFocus = false;
            bEnableruleFocus = false;
            bConditionKeyFocus = false;
            bQueryFocus = false;
            bOperatorFocus = false;
            bWMIOperatorFocus = false;
            bConditionValueFocus = false;
        }

        /// <summary>
        /// Group selected: groups and steps can be added under it, or it can be removed. Groups are
        /// never moved, so Up and Down stay off.
        /// </summary>
        private void SetBtnStatus4Group()
        {
            this.btn_AddGroup.IsEnabled = true;
            this.btn_AddStep.IsEnabled = true;
            this.btnRemove.IsEnabled = true;
            this.btnDown.IsEnabled = false;
            this.btnUp.IsEnabled = false;
        }

        /// <summary>
        /// Used for Renvivan templates whose key file check fails, leaving the step tree read-only.
        /// </summary>
        private void DisableBtnStatus()
        {
            this.btn_AddGroup.IsEnabled = false;
            this.btn_AddStep.IsEnabled = false;
            this.btnRemove.IsEnabled = false;
            this.btnDown.IsEnabled = false;
            this.btnUp.IsEnabled = false;
        }

        /// <summary>
        /// Step selected: nothing can be added under a step, but it can be removed or moved within
        /// its group.
        /// </summary>
        private void SetBtnStatus4Step()
        {
            this.btn_AddGroup.IsEnabled = false;
            this.btn_AddStep.IsEnabled = false;
            this.btnRemove.IsEnabled = true;
            this.btnDown.IsEnabled = true;
            this.btnUp.IsEnabled = true;
        }

        /// <summary>
        /// Exceptions from filling the panels are only logged at Debug level and not shown, so a
        /// failing node can leave the panels partly updated.
        /// </summary>
        private void treeViewTemplate_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                InitElementsFocus();
                SelectItemChangedAction(this.treeViewTemplate.SelectedItem);
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Debug, ex);
            }
        }

        /// <summary>
        /// Switches the tabs to Properties, fills them for the selected Group or Step, sets which
        /// editing buttons are enabled, and records the node's Id in selectedNodeId. A null
        /// selection changes nothing, and any non-Group object is treated as a Step.
        /// </summary>
        private void SelectItemChangedAction(object ParentObj)
        {
            if ((ParentObj != null))
            {
                PropertiesTabItem.Visibility = Visibility.Visible;
                TemplateTabItem.Visibility = Visibility.Collapsed;
                this.PropertiesTabItem.IsSelected = true;

                if (ParentObj is Group)
                {
                    DisplayPropertiesForGroup((ParentObj as Group).Id);
                    switch (SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type)
                    {
                        case global::OSOT.Common.TemplateType.Renvivan:
                            string errPath = string.Empty;
                            // Renvivan templates are editable only when ExistKeyFile succeeds.
                            // Otherwise all tree-edit buttons are disabled. MyTemplates are always
                            // editable.
                            if (this.ExistKeyFile(SelectedTemplateFileViewModel, out errPath))
                            {
                                this.SetBtnStatus4Group();
                                // Group Id 1 can never be removed, whichever directory type the
                                // template is in.
                                if ((ParentObj as Group).Id == 1)
                                {
                                    this.btnRemove.IsEnabled = false;
                                }
                            }
                            else
                            {
                                DisableBtnStatus();
                            }
                            break;
                        case global::OSOT.Common.TemplateType.MyTemplates:
                            this.SetBtnStatus4Group();
                            if ((ParentObj as Group).Id == 1)
                            {
                                this.btnRemove.IsEnabled = false;
                            }
                            break;
                        default:
                            break;
                    }
                    // The Id is kept so ResetAction can select the same node after reloading.
                    this.selectedNodeId = (ParentObj as Group).Id;
                }
                else
                {
                    // For a step, DisplayPropertiesForStep runs first.
                    // FillNodeInformationWithGroupBox then replaces the details panel with the
                    // step editor before the button status is set below.
                    DisplayPropertiesForStep((ParentObj as Step).Id);
                    FillNodeInformationWithGroupBox((ParentObj as Step).Id);
                    switch (SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type)
                    {
                        case global::OSOT.Common.TemplateType.Renvivan:
                            string errPath = string.Empty;
                            if (this.ExistKeyFile(SelectedTemplateFileViewModel, out errPath))
                            {
                                this.SetBtnStatus4Step();
                            }
                            else
                            {
                                DisableBtnStatus();
                            }
                            break;
                        case global::OSOT.Common.TemplateType.MyTemplates:
                            this.SetBtnStatus4Step();
                            break;
                        default:
                            break;
                    }
                    this.selectedNodeId = (ParentObj as Step).Id;
                }
            }
        }
        /// <summary>
        /// This method is used to Set,Add,Remove, Move Up and Move Down  the Menu items of Editable Treeview
        /// </summary>
        /// <param name="action"></param>
        /// <param name="subNodesParam">Sub Nodes of Select Group</param>
        /// <param name="nodeId">Selected ParentNodeID</param>
        private void ModifyItemSource(string action, IList<object> subNodesParam, int nodeId)
        {
            // A null list ends this branch of the recursion without finding a node.
            if (subNodesParam == null)
                return;

            // Get the Id of the Item in which to Record the Node
            foreach (object node in subNodesParam)
            {
                // Every node that is not a Group is treated as a Step.
                if (node is Group)
                {
                    Group groupNode = node as Group;

                    //To get the Group type items at the top level
                    if (groupNode.Id.Equals(nodeId))
                    {
                        // Group actions: set copies txtName.Text to the group, and remove drops
                        // it. add puts groupNodeForAdd into the same list as the matched group, so
                        // the new group becomes its sibling, not its child. Each return follows
                        // its change at once, which also stops the foreach before it moves on over
                        // the list it just changed.
                        switch (action)
                        {
                            case "set":
                                groupNode.Name = txtName.Text;
                                return;
                            case "add":
                                subNodesParam.Add(this.groupNodeForAdd);
                                return;
                            case "remove":
                                subNodesParam.Remove(groupNode);
                                return;
                        }
                    }
                    // Groups that do not match are searched recursively, and so is a matched group
                    // given an action it does not handle. A return inside that call ends only that
                    // level, so the search continues among the remaining siblings here.
                    ModifyItemSource(action, groupNode.SubNodes, nodeId);
                }
                else
                {
                    Step stepNode = node as Step;
                    if (stepNode.Id.Equals(nodeId))
                    {
                        // Step actions: up and down swap the step with its neighbour in the same
                        // list and do nothing at the ends. For [A, B, C], up on C removes it from
                        // index 2 and inserts it at 1, giving [A, C, B]; down on C leaves the list
                        // as it is. add on a step does nothing.
                        switch (action)
                        {
                            case "remove":
                                subNodesParam.Remove(node);
                                return;
                            case "up":
                                int iIndex = subNodesParam.IndexOf(node);
                                if (iIndex > 0)
                                {
                                    subNodesParam.RemoveAt(iIndex);
                                    subNodesParam.Insert(iIndex - 1, stepNode);
                                }
                                return;
                            case "down":
                                int iIndex2 = subNodesParam.IndexOf(node);
                                if (iIndex2 < subNodesParam.Count - 1)
                                {
                                    subNodesParam.RemoveAt(iIndex2);
                                    subNodesParam.Insert(iIndex2 + 1, stepNode);
                                }
                                return;
                            case "set":
                                stepNode.Name = txtName.Text;
                                return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only an exactly empty name is rejected; a name made of spaces passes. strGrouporStep
        /// prefixes the message, so Group gives the word Group, a space, then the resource text.
        /// Unlike the rest of the page, this uses the WPF MessageBox.
        /// </summary>
        private bool ValidateStepOrGroupForProperties(string strGrouporStep)
        {
            if (this.txtName.Text == "")
            {
                System.Windows.MessageBox.Show(strGrouporStep + " " + RalmeTec.Properties.MessageBox.content_name_cant_be_empty, global::OSOT.Common.CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                txtName.Focus();
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Shows the group details panel and fills the name, description and expanded check box
        /// from the //group element with this Id. Missing attributes give empty text or an
        /// unchecked box. When no element matches, nothing is filled and the fields keep their
        /// previous values.
        /// </summary>
        private void DisplayPropertiesForGroup(int groupId)
        {
            this.groupBoxSteporGroupDetails.Visibility = Visibility.Visible;
            this.groupboxAddStep.Visibility = Visibility.Collapsed;
            string xpathGroup = "//group[@Id=" + groupId.ToString() + "]";
            XmlNode groupNode = xmlDoc.SelectSingleNode(xpathGroup);
            if (groupNode != null)
            {
                // "Name" for Group
                if (groupNode.Attributes["name"] != null)
                {
                    this.txtName.Text = groupNode.Attributes["name"].Value;
                }
                else
                {
                    this.txtName.Text = string.Empty;
                }
                // "Description" for Group
                if (groupNode.Attributes["description"] != null)
                {
                    this.txtdesc.Text = groupNode.Attributes["description"].Value;
                }
                else
                {
                    this.txtdesc.Text = string.Empty;
                }

                // "Expanded" check box for Group
                if (groupNode.Attributes["expanded"] != null)
                {
                    // bool.Parse accepts only true or false, in any letter case; any other value
                    // throws. When called from treeViewTemplate_SelectedItemChanged, that
                    // exception is logged there.
                    this.chkexp.IsChecked = bool.Parse(groupNode.Attributes["expanded"].Value);
                }
                else
                {
                    this.chkexp.IsChecked = false;
                }

                switch (SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type)
                {
                    case global::OSOT.Common.TemplateType.Renvivan:
                        {
                            string errPath = string.Empty;
                            // Group text boxes follow the same editability rule as the tree
                            // buttons: Renvivan only with the key file, MyTemplates always.
                            this.IsEnabledGroupPropertiesEdit(this.ExistKeyFile(SelectedTemplateFileViewModel, out errPath));
                        }
                        break;
                    case global::OSOT.Common.TemplateType.MyTemplates:
                        {
                            this.IsEnabledGroupPropertiesEdit(true);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void IsEnabledGroupPropertiesEdit(bool bEnable)
        {
            this.txtName.IsEnabled = bEnable;
            this.txtdesc.IsEnabled = bEnable;
        }

        /// <summary>
        /// Switches to the details panel and greys out the arrow buttons when the step element is
        /// the first or last child of its parent in xmlDoc. NextSibling and PreviousSibling count
        /// any XML node, comments included, not only steps.
        /// </summary>
        private void DisplayPropertiesForStep(int stepId)
        {
            this.groupboxAddStep.Visibility = Visibility.Collapsed;
            this.groupBoxSteporGroupDetails.Visibility = Visibility.Visible;

            string xpathStep = "//step[@Id=" + stepId.ToString() + "]";
            XmlNode stepNode = xmlDoc.SelectSingleNode(xpathStep);

            if (stepNode != null)
            {
                if (stepNode.NextSibling == null)
                {
                    this.btnDown.IsEnabled = false;
                    imgDownArrow.Opacity = 0.5;
                }
                if (stepNode.PreviousSibling == null)
                {
                    this.btnUp.IsEnabled = false;
                    imgUpArrow.Opacity = 0.5;
                }

            }
        }

        /// <summary>
        /// Writes both the name and description text boxes into the //group element with this Id,
        /// creating missing attributes, and renames the matching Group in the tree the same way
        /// txtName_TextChanged does. Unlike that handler, it neither validates the name nor sets
        /// bGroupModified.
        /// </summary>
        private void SetPropertiesForGroup(int groupId)
        {
            XmlNode groupNode = xmlDoc.SelectSingleNode("//group[@Id=" + groupId.ToString() + "]");
            if (groupNode != null)
            {
                if (groupNode.Attributes["name"] != null)
                {
                    groupNode.Attributes["name"].Value = this.txtName.Text;
                }
                else
                {
                    XmlAttribute strAttribute = xmlDoc.CreateAttribute("name");
                    if (strAttribute != null)
                    {
                        strAttribute.Value = this.txtName.Text;
                        groupNode.Attributes.Append(strAttribute);
                    }
                }

                if (groupNode.Attributes["description"] != null)
                {
                    groupNode.Attributes["description"].Value = this.txtdesc.Text;
                }
                else if (groupNode.Attributes["description"] == null)
                {
                    XmlAttribute strAttribute = xmlDoc.CreateAttribute("description");
                    if (strAttribute != null)
                    {
                        strAttribute.Value = this.txtdesc.Text;
                        groupNode.Attributes.Append(strAttribute);
                    }
                }
                foreach (Group groupType in Groups)
                {
                    if (groupType.Id == groupId)
                    {
                        groupType.Name = this.txtName.Text;
                        break;
                    }
                    else
                    {
                        this.ModifyItemSource("set", groupType.SubNodes, groupId);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the selected step into the step editor. The step element is deep-copied into the
        /// fresh xmlDocAddStep as its only root, the editor controls are filled from the original
        /// element in xmlDoc, and the copy is shown as indented XML in txtPreview. Any exception is
        /// logged and shown in a message box, and the editability settings at the end are still
        /// applied.
        /// </summary>
        private void FillNodeInformationWithGroupBox(int stepId)
        {
            try
            {
                this.flagAddActionIsExist = false;
                this.xmlDocAddStep = new XmlDocument();
                string xpathStep = "//step[@Id=" + stepId.ToString() + "]";

                XmlNode stepNode = xmlDoc.SelectSingleNode(xpathStep);
                // With no matching step the method returns here, which also skips the editability
                // switch after the try block.
                if (stepNode == null)
                    return;

                XmlNode importedStepNode = stepNode;
                // The parent element must carry a name attribute; otherwise this lookup throws and
                // the error box below is shown.
                this.lblGroupName.Content = stepNode.ParentNode.Attributes["name"].Value;
                // ImportNode with deep set copies the step and all its children, so changes to the
                // copy leave xmlDoc untouched.
                importedStepNode = this.xmlDocAddStep.ImportNode(stepNode, true);
                this.xmlDocAddStep.AppendChild(importedStepNode);

                //just to reset the idStep
                XmlNode newStepNode = this.xmlDocAddStep.SelectSingleNode("//step");
                string idStep = string.Empty;
                // Removing and re-adding Id moves it to the end of the copy's attributes with the
                // same value: attributes Id, name become name, Id. A step with no Id gets an empty
                // Id attribute.
                if (newStepNode.Attributes["Id"] != null)
                {
                    idStep = newStepNode.Attributes["Id"].Value;
                    newStepNode.Attributes.Remove(newStepNode.Attributes["Id"]);
                }
                XmlAttribute strAttr = this.xmlDocAddStep.CreateAttribute("Id");
                if (strAttr != null)
                {
                    strAttr.Value = idStep;
                    newStepNode.Attributes.Append(strAttr);
                }

                //Name
                if (stepNode.Attributes["name"] != null)
                {
                    this.txtaddStepName.Text = stepNode.Attributes["name"].Value;
                }
                else
                {
                    this.txtaddStepName.Text = string.Empty;
                }

                //desc
                if (stepNode.Attributes["description"] != null)
                {
                    this.txtaddStepDesc.Text = stepNode.Attributes["description"].Value;
                }
                else
                {
                    this.txtaddStepDesc.Text = string.Empty;
                }

                //OsReleaseId
                if (stepNode.Attributes["osReleaseId"] != null)
                {
                    this.txtaddStepOsReleaseId.Text = stepNode.Attributes["osReleaseId"].Value;
                }
                else
                {
                    this.txtaddStepOsReleaseId.Text = string.Empty;        //set as blank
                }
                this.gbOsReleaseIdCaption.Visibility = Visibility.Collapsed;

                //StepType
                if (stepNode.Attributes["category"] != null)
                {
                    string type = stepNode.Attributes["category"].Value;
                    // The category is compared regardless of letter case. recommended selects item
                    // 0, optional selects item 1, any other text selects item 2, and a missing
                    // category selects item 0.
                    switch (type.ToLower())
                    {
                        case "recommended":
                            this.cmbAddStepType.SelectedIndex = 0;
                            break;
                        case "optional":
                            this.cmbAddStepType.SelectedIndex = 1;
                            break;
                        default:
                            this.cmbAddStepType.SelectedIndex = 2;
                            break;
                    }
                }
                else
                {
                    this.cmbAddStepType.SelectedIndex = 0;
                }

                //RunOnOs
                this.cmbRunOnOS.Items.Clear();
                // The list is rebuilt from the runOnOs value through GetOSFilterlist: each key
                // becomes the shown text and each value the Tag. Without runOnOs the list stays
                // empty.
                if (stepNode.Attributes["runOnOs"] != null)
                {
                    this.cmbRunOnOS.Items.Clear();
                    Dictionary<string, string> objOsFilters = objStepXMLBAL.GetOSFilterlist(stepNode.Attributes["runOnOs"].Value.ToString());
                    foreach (KeyValuePair<string, string> objOs in objOsFilters)
                    {
                        ComboBoxItem objOSFilterItem = new ComboBoxItem();
                        objOSFilterItem.Content = objOs.Key;
                        objOSFilterItem.Tag = objOs.Value;

                        this.cmbRunOnOS.Items.Add(objOSFilterItem);
                    }
                }
                this.cmbRunOnOS.SelectedIndex = 0;

                //DefaultSelected
                if (stepNode.Attributes["defaultSelected"] != null)
                {
                    string strdefaultSelected = stepNode.Attributes["defaultSelected"].Value;
                    // Only the text true, in any letter case, selects item 0; any other value
                    // selects 1. A missing attribute also selects 0.
                    switch (strdefaultSelected.ToLower())
                    {
                        case "true":
                            this.cmbDefaultSelected.SelectedIndex = 0;
                            break;
                        default:
                            this.cmbDefaultSelected.SelectedIndex = 1;
                            break;
                    }
                }
                else
                {
                    this.cmbDefaultSelected.SelectedIndex = 0;
                }

                //ActionType
                this.cmbActionType.SelectedIndex = 0;

                #region EDITACTIONPARAMS
                // The action parameters are filled first. fillParam then runs for the entry now
                // selected in cmbAddType, and that entry's Content text picks the parameter set.
                FillExistActionParamSet();
                #endregion EDITACTIONPARAMS

                object selAddType = this.cmbAddType.SelectedItem;
                if (selAddType != null)
                {
                    ComboBoxItem tvItem = (ComboBoxItem)selAddType;
                    fillParam(tvItem.Content.ToString());
                }

                this.groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                this.groupboxAddStep.Visibility = Visibility.Visible;
                // Puts the editor in update mode for an existing step: flagAddInTemplate is false,
                // the add button reads Update but is disabled and hidden, and the clear button
                // shows the discard text, disabled.
                this.flagAddInTemplate = false;
                this.btnAddStep.Content = "Update";
                this.btnAddStep.IsEnabled = false;
                btnAddStep.Visibility = Visibility.Collapsed;
                this.btnAddStepClear.Content = _discardBtnText;
                this.btnAddStepClear.IsEnabled = false;

                //isRebootRequired
                if (stepNode.Attributes["isRebootRequired"] != null && bool.TryParse(stepNode.Attributes["isRebootRequired"].Value, out bool bRebootRequired) && bRebootRequired)
                {
                    this.cmbIsRebootRequired.SelectedIndex = 0;
                }
                else
                {
                    // The attribute is removed from stepNode, which belongs to xmlDoc and not to
                    // the copy. A false or unparsable isRebootRequired is therefore dropped from
                    // the loaded template, while xmlDocAddStep and the preview still hold it.
                    stepNode.Attributes.Remove(stepNode.Attributes["isRebootRequired"]);
                    this.cmbIsRebootRequired.SelectedIndex = 1;
                }

                #region CONDITIONASVALUE
                // FillConditionParam also reads the original element in xmlDoc, not the copy.
                FillConditionParam(stepNode);
                #endregion CONDITIONASVALUE

                //Preview
                XDocument doc = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                // The copy's InnerXml is parsed as an XDocument so that ToString yields indented
                // XML for the preview.
                txtPreview.Text = doc.ToString();
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Debug, ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, global::OSOT.Common.CAction.StrError,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Editability is applied even when filling the fields failed above. It follows the
            // same rule as for groups: Renvivan only with the key file, MyTemplates always.
            switch (SelectedTemplateFileViewModel.TemplateFile.ParentNode.Type)
            {
                case global::OSOT.Common.TemplateType.Renvivan:
                    {
                        string errPath = string.Empty;
                        this.IsEnabledStepDetailsEdit(this.ExistKeyFile(SelectedTemplateFileViewModel, out errPath));
                    }
                    break;
                case global::OSOT.Common.TemplateType.MyTemplates:
                    {
                        this.IsEnabledStepDetailsEdit(true);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns every step editor control on or off together, including the OS edit and remove
        /// buttons. FillNodeInformationWithGroupBox calls it with the result of the key file check.
        /// </summary>
        private void IsEnabledStepDetailsEdit(bool bEnable)
        {
            this.txtaddStepName.IsEnabled = bEnable;
            this.txtaddStepDesc.IsEnabled = bEnable;
            this.txtaddStepOsReleaseId.IsEnabled = bEnable;
            this.cmbAddStepType.IsEnabled = bEnable;
            this.cmbIsRebootRequired.IsEnabled = bEnable;
            this.cmbRunOnOS.IsEnabled = bEnable;
            this.btnEditOS.IsEnabled = bEnable;
            this.cmbDefaultSelected.IsEnabled = bEnable;
            this.cmbActionType.IsEnabled = bEnable;
            this.cmbAddType.IsEnabled = bEnable;
            this.btnAddStepRemove.IsEnabled = bEnable;
        }

        /// <summary>
        /// Disables every item of both context menus. Each item must be a MenuItem, because the
        /// foreach casts every entry of Items to that type.
        /// </summary>
        private void DisabaledGroupContextMenu(System.Windows.Controls.ContextMenu txtImageMenu, System.Windows.Controls.ContextMenu txtMenu)
        {
            foreach (System.Windows.Controls.MenuItem imgMenuItem in txtImageMenu.Items)
            {
                imgMenuItem.IsEnabled = false;
            }
            foreach (System.Windows.Controls.MenuItem txtMenuItem in txtMenu.Items)
            {
                txtMenuItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Group Id 1 cannot be removed, from the button or from either context menu. Groups can
        /// never be moved, so Up and Down are always disabled. Every other item is enabled, also
        /// after DisabaledGroupContextMenu. Menu items are matched by their literal Header text.
        /// </summary>
        private void EnabaledGroupContextMenu(System.Windows.Controls.ContextMenu txtImageMenu, System.Windows.Controls.ContextMenu txtMenu, int groupId)
        {
            if (groupId == 1)
            {
                this.btnRemove.IsEnabled = false; //Default MetaGroup members cannot be deleted
            }
            else
            {
                this.btnRemove.IsEnabled = true;
            }
            // Items are first enabled and then switched off by rule, so the result does not depend
            // on their earlier state.
            foreach (System.Windows.Controls.MenuItem imgMenuItem in txtImageMenu.Items)
            {
                imgMenuItem.IsEnabled = true;
                if (groupId == 1 && imgMenuItem.Header.Equals("Remove"))
                {
                    imgMenuItem.IsEnabled = false; //Remove is disabled for Group1 -  MetaGroup
                }
                if (imgMenuItem.Header.Equals("Down") || imgMenuItem.Header.Equals("Up"))
                {
                    imgMenuItem.IsEnabled = false;
                }
            }
            // The text menu repeats the image menu's rules, with the group 1 case in its own
            // branch. Header.Equals compares the header object with the string, so only headers
            // that are exactly these strings match.
            foreach (System.Windows.Controls.MenuItem txtMenuItem in txtMenu.Items)
            {
                txtMenuItem.IsEnabled = true;
                if (groupId == 1)
                {
                    if (txtMenuItem.Header.Equals("Remove") || txtMenuItem.Header.Equals("Down") || txtMenuItem.Header.Equals("Up"))
                    {
                        txtMenuItem.IsEnabled = false;
                    }
                }
                else
                {
                    if (txtMenuItem.Header.Equals("Down") || txtMenuItem.Header.Equals("Up"))
                    {
                        txtMenuItem.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Turns off every item of both menus, like DisabaledGroupContextMenu, and likewise needs
        /// every item to be a MenuItem.
        /// </summary>
        private void DisabledStepContextMenu(System.Windows.Controls.ContextMenu txtImageMenu, System.Windows.Controls.ContextMenu txtMenu)
        {
            foreach (System.Windows.Controls.MenuItem imgMenuItem in txtImageMenu.Items)
            {
                imgMenuItem.IsEnabled = false;
            }
            foreach (System.Windows.Controls.MenuItem txtMenuItem in txtMenu.Items)
            {
                txtMenuItem.IsEnabled = false;
            }
        }
    }
}
