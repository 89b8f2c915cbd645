/*
 * Code-behind for a WPF page that lists template files in two directories and edits the group and
 * step tree of the selected template's xml. The file tree comes from FillTemplateDirectories, and
 * a loaded template's xml is kept in xmlDoc. FillTemplateTreeview and RecurseItemsourceFromXML
 * build the Groups tree from that xml and stamp each element with an Id attribute equal to its
 * tree node's Id. The up, down and remove buttons find elements by that Id with XPath, change
 * xmlDoc, and then mirror the change in Groups through ModifyItemSource. SaveTemplate strips the
 * Ids, writes the file, reloads it and rebuilds the tree, and the bGroupModified and bStepModified
 * flags record unsaved edits in between.
 */
using Microsoft.Win32;
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.DataAccess;
using RalmeTec.LocalTemplate;
using RalmeTec.Model;
using RalmeTec.View.DashboardNS;
using RalmeTec.ViewModel;
using RalmeTec.ViewModel.TemplateManagementViewModel;
using RalmeTec.VMCommunication;
using OSOT.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using System.Xml.Linq;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : Page
    {
        private bool bAddStepOsReleaseIdFocus;
        private bool bAddStepNameFocus;
        private bool bAddStepDescFocus;
        private bool bAddStepTypeFocus;
        private bool bIsRebootRequiredFocus;
        private bool bRunOnOsFocus;
        private bool bDefaultSelectedFocus;
        private bool bMessageOnlyFocus;
        private bool bSkipForHkuFocus;
        private bool bStatusFocus;
        private bool bTaskNameFocus;
        private bool bShellExecCmdFocus;
        private bool bStartModeFocus;
        private bool bServiceNameFocus;
        private bool bKeyNameFocus;
        private bool bValueFocus;
        private bool bTypeRegistryFocus;
        private bool bDataFocus;
        private bool bFileFocus;
        private bool bGreaterFocus;
        private bool bLessFocus;
        private bool bEnableruleFocus;
        private bool bConditionKeyFocus;
        private bool bQueryFocus;
        private bool bOperatorFocus;
        private bool bWMIOperatorFocus;
        private bool bConditionValueFocus;
        private bool bGroupNameFocus;
        private bool bGroupDescFocus;

        bool flagAddInTemplate;
        bool flagAddActionIsExist;
        bool flagAddTypeStar;

        private int selectedNodeId;
        /// <summary>
        /// Counts the Ids given to the tree's groups and steps, which are also written into the
        /// template xml as their Id attributes.
        /// </summary>
        private int nodeId;
        /// <summary>
        /// Backing field for Selected, which FillTemplateFilesTreeView uses to reselect the same
        /// template file after the file tree is rebuilt.
        /// </summary>
        private TemplateFileViewModel selected;
        /// <summary>
        /// The id of the template the public templates tab is to show (set by View).
        /// </summary>
        public static string viewId { get => PublicTemplate.ViewId; set => PublicTemplate.ViewId = value; }
        private CommitType commitType;
        /// <summary>
        /// Set to true by remove and move edits in the properties tree and cleared at the end of
        /// SaveTemplate; InitContent clears only bGroupModified.
        /// </summary>
        public bool bGroupModified;
        public bool bStepModified;

        public TemplateManagement()
        {
            // Runs before InitializeComponent, so whatever it loads is already in place when the
            // page's XAML is parsed.
            UnitTestHelper.LoadResources(this);

            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
             // Loaded can be raised more than once for a page, and each time the page is fully
             // reinitialised and the file tree is rebuilt.
             InitContent();
        }

        /// <summary>
        ///  Initializetion for entire page
        /// </summary>
        private void InitContent()
        {
            // Resets the per-template editing state before the file tree is refilled;
            // bStepModified is left untouched here.
            bGroupModified = false;
            xmlDocAddStep = new XmlDocument();

            btnReset.IsEnabled = false;

            cmbActionType.SelectedIndex = 0;

            // Refilling the tree also selects a file, either the previously selected one or the
            // first file of the first directory.
            FillTemplateFilesTreeView();
            // Hide proeprties tab until template file is select
            PropertiesTabItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        ///  Check for Xml document valid, it not should be having group ,step, name and details
        /// </summary>
        /// <returns>true if valid xml, false if invalid xml</returns>
        private bool validateXML()
        {
            // The first failed check clears the template tree, hides the details and add-step
            // boxes and reports the failure in a WinForms message box. The overload that takes a
            // document reports instead through WPF message boxes and leaves the UI alone.
            XmlNodeList xmlNodeListGroups = xmlDoc.SelectNodes("//group");

            if (xmlNodeListGroups.Count == 0)
            {
                treeViewTemplate.ItemsSource = null;
                groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                groupboxAddStep.Visibility = Visibility.Collapsed;
                System.Windows.Forms.MessageBox.Show("Error : Group node not found in selected template file.", CAction.StrError,
                       System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            foreach (XmlNode xnGroup in xmlNodeListGroups)
            {
                XmlAttribute xaGroupName = xnGroup.Attributes["name"];
                if (xaGroupName == null)
                {
                    treeViewTemplate.ItemsSource = null;
                    groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                    groupboxAddStep.Visibility = Visibility.Collapsed;
                    System.Windows.Forms.MessageBox.Show("Error : Group node name attribute not found in selected template file.", CAction.StrError,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
                XmlNode xnStep = xnGroup.SelectSingleNode("//step");
                if (xnStep == null)
                {
                    treeViewTemplate.ItemsSource = null;
                    groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                    groupboxAddStep.Visibility = Visibility.Collapsed;
                    System.Windows.Forms.MessageBox.Show("Error : Step node not found in selected template file.", CAction.StrError,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
                XmlAttribute xaStepName = xnStep.Attributes["name"];
                if (xaStepName == null)
                {
                    treeViewTemplate.ItemsSource = null;
                    groupBoxSteporGroupDetails.Visibility = Visibility.Collapsed;
                    groupboxAddStep.Visibility = Visibility.Collapsed;
                    System.Windows.Forms.MessageBox.Show("Error : Step node name attribute not found in selected template file.", CAction.StrError,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check for Xml document valid, it not should be having group ,step, name and details
        /// </summary>
        /// <param name="xmlDoc"> xmldocument</param>
        /// <returns>true if valid xml, false if invalid xml</returns>
        private bool validateXML(XmlDocument xmlDoc)
        {
            // Unlike the parameterless overload, this one also requires a sequence root element,
            // reads its error texts from resources and changes no controls, so it can check a
            // document that has not yet been loaded into the page.
            if (xmlDoc.SelectSingleNode("/sequence") == null)
            {
                System.Windows.MessageBox.Show(Properties.MessageBox.content_not_found_sequence_node, CAction.StrError,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            XmlNodeList xmlNodeListGroups = xmlDoc.SelectNodes("//group");

            if (xmlNodeListGroups.Count == 0)
            {
                System.Windows.MessageBox.Show(Properties.MessageBox.content_not_found_group_node, CAction.StrError,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            foreach (XmlNode xnGroup in xmlNodeListGroups)
            {
                XmlAttribute xaGroupName = xnGroup.Attributes["name"];
                if (xaGroupName == null)
                {
                    System.Windows.MessageBox.Show(Properties.MessageBox.content_not_found_group_name_attr, CAction.StrError,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                XmlNode xnStep = xnGroup.SelectSingleNode("//step");
                if (xnStep == null)
                {
                    System.Windows.MessageBox.Show(Properties.MessageBox.content_not_found_step_node, CAction.StrError,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                XmlAttribute xaStepName = xnStep.Attributes["name"];
                if (xaStepName == null)
                {
                    System.Windows.MessageBox.Show(Properties.MessageBox.content_not_found_step_name_attr, CAction.StrError,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fill the template files tree and restore the previously selected template
        /// </summary>
        private void FillTemplateFilesTreeView()
        {
            // The directories are rebuilt from scratch, so the previously selected file object is
            // matched below by Equals and not by reference.
            FillTemplateDirectories();
            treeViewTemplateFiles.ItemsSource = TemplateDirectories;

            // With no earlier selection, the first directory, which is always the built-in one, is
            // expanded and its first file is selected.
            if (Selected == null)
            {
                if (treeViewTemplateFiles.Items.Count > 0)
                {
                    // Assumes the first directory has at least one template file.
                    TemplateDirectoryViewModel firstDirectory = treeViewTemplateFiles.Items[0] as TemplateDirectoryViewModel;
                    firstDirectory.IsExpanded = true;
                    firstDirectory.TemplateFiles[0].IsSelected = true;
                }
            }
            else
            {
                // Stops at the first matching file, so only one directory is expanded and only one
                // file is selected.
                foreach (TemplateDirectoryViewModel directory in TemplateDirectories)
                {
                    bool found = false;
                    for (int index = 0; index < directory.TemplateFiles.Count; index++)
                    {
                        TemplateFileViewModel templateFile = directory.TemplateFiles[index];
                        if (templateFile.Equals(Selected))
                        {
                            directory.IsExpanded = true;
                            templateFile.IsSelected = true;
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Load the built-in and user template directories
        /// </summary>
        private void FillTemplateDirectories()
        {
            // Clearing first keeps exactly two entries after each call, in a fixed order: built-in
            // first and My Templates second.
            TemplateDirectories.Clear();

            TemplateDirectory builtInDirectory = new TemplateDirectory();
            // The out parameter replaces the instance created on the line above.
            TemplateCollectionManager.GetRenvivanTemplate(out builtInDirectory);
            TemplateDirectoryViewModel builtInDirectoryViewModel = new TemplateDirectoryViewModel();
            builtInDirectoryViewModel.TemplateDirectory = builtInDirectory;

            TemplateDirectory myTemplatesDirectory = new TemplateDirectory();
            TemplateCollectionManager.GetMyTemplatesTemplate(out myTemplatesDirectory);
            TemplateDirectoryViewModel myTemplatesDirectoryViewModel = new TemplateDirectoryViewModel();
            myTemplatesDirectoryViewModel.TemplateDirectory = myTemplatesDirectory;

            TemplateDirectories.Add(builtInDirectoryViewModel);
            TemplateDirectories.Add(myTemplatesDirectoryViewModel);
        }

        /// <summary>
        /// Build the group/step tree from the template xml
        /// </summary>
        /// <param name="xmlDoc">template xml document</param>
        private void FillTemplateTreeview(XmlDocument xmlDoc)
        {
            // Detaches the tree before Groups is cleared and refilled. A null document leaves the
            // tree empty.
            treeViewTemplate.ItemsSource = null;
            if (xmlDoc != null)
            {
                // Assigning a different collection first makes the final assignment of Groups a
                // real change of source, even though Groups is the same instance as before.
                treeViewTemplate.ItemsSource = new ObservableCollection<Group>();
                Groups.Clear();
                // Ids restart at 1 on every rebuild, so the same xml structure always gets the
                // same Ids.
                nodeId = 1;
                RecurseItemsourceFromXML(null, xmlDoc.SelectNodes("sequence/*"));
                treeViewTemplate.ItemsSource = Groups;

                // Only the first top-level group is expanded; all other groups start collapsed.
                if (treeViewTemplate.Items.Count > 0)
                {
                    (treeViewTemplate.Items[0] as Group).IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Walk the xml nodes, assign Id attributes and build groups and steps
        /// </summary>
        /// <param name="groupNode">parent group, null for top level</param>
        /// <param name="node">child nodes to process</param>
        private void RecurseItemsourceFromXML(Group groupNode, XmlNodeList node)
        {
            // Ids are assigned in document order, with each group numbered before its children.
            // For example, a sequence holding group A with step s1, then group B with step s2,
            // gives A=1, s1=2, B=3 and s2=4.
            Group group = null;
            foreach (XmlNode xmlNode in node)
            {
                // Text, comment and whitespace nodes are skipped, so they neither consume an Id
                // nor show in the tree.
                if (xmlNode.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                group = new Group();
                XmlAttribute nameAttribute = xmlNode.Attributes["name"];
                // Elements without a name attribute are dropped along with their whole subtree and
                // receive no Id.
                if (nameAttribute == null)
                {
                    continue;
                }

                // At the top level, every named element becomes a Group, whatever its element
                // name. It is added to Groups only after its children have been built.
                if (groupNode == null)
                {
                    group.Id = nodeId;
                    group.Name = nameAttribute.Value;
                    group.IsExpanded = false;
                    // The Id attribute added to the xml is what the button handlers' XPath looks
                    // up. SaveTemplate removes these attributes before the file is written.
                    XmlAttribute idAttribute = xmlNode.OwnerDocument.CreateAttribute("Id");
                    idAttribute.Value = nodeId.ToString();
                    xmlNode.Attributes.Append(idAttribute);
                    nodeId++;
                    RecurseItemsourceFromXML(group, xmlNode.ChildNodes);
                    Groups.Add(group);
                }
                else if (xmlNode.Name.ToLower() == "group")
                {
                    // Nested groups are attached to their parent before their own children are
                    // read. Named elements that are neither group nor step are ignored.
                    group.Id = nodeId;
                    group.Name = nameAttribute.Value;
                    group.IsExpanded = false;
                    XmlAttribute idAttribute = xmlNode.OwnerDocument.CreateAttribute("Id");
                    idAttribute.Value = nodeId.ToString();
                    xmlNode.Attributes.Append(idAttribute);
                    nodeId++;
                    if (groupNode.SubNodes == null)
                    {
                        groupNode.SubNodes = new ObservableCollection<object>();
                    }
                    group.Parent = groupNode;
                    groupNode.SubNodes.Add(group);
                    RecurseItemsourceFromXML(group, xmlNode.ChildNodes);
                }
                else if (xmlNode.Name.ToLower() == "step")
                {
                    // Steps are leaves: their children are not walked, so nothing inside a step
                    // gets an Id or a tree node.
                    Step step = new Step();
                    step.Id = nodeId;
                    step.Name = nameAttribute.Value;
                    // The relative descendant path matches conditions at any depth under this
                    // step, but not under other steps.
                    if (xmlNode.SelectNodes(".//conditions/condition").Count > 0)
                    {
                        step.IsCondition = true;
                    }
                    XmlAttribute idAttribute = xmlNode.OwnerDocument.CreateAttribute("Id");
                    idAttribute.Value = nodeId.ToString();
                    xmlNode.Attributes.Append(idAttribute);
                    nodeId++;
                    if (groupNode.SubNodes == null)
                    {
                        groupNode.SubNodes = new ObservableCollection<object>();
                    }
                    step.Parent = groupNode;
                    groupNode.SubNodes.Add(step);
                }
            }
        }

        #region Update/Save Template XML
        /// <summary>
        /// The working copy of the selected template. The tree edits change it in place, and it
        /// reaches disk only through SaveTemplate.
        /// </summary>
        private XmlDocument xmlDoc = new XmlDocument();
        private StepXMLBAL objStepXMLBAL = new StepXMLBAL();
        /// <summary>
        /// The tree's item source. It is rebuilt in place so the same collection instance stays
        /// bound.
        /// </summary>
        private ObservableCollection<Group> Groups = new ObservableCollection<Group>();
        private Group groupNodeForAdd = new Group();
        private ObservableCollection<TemplateDirectoryViewModel> TemplateDirectories = new ObservableCollection<TemplateDirectoryViewModel>();
        private ObservableCollection<OSInfo> OsCollection = new ObservableCollection<OSInfo>();
        private ObservableCollection<ReleaseVersionInfo> ReleaseVersionCollection = new ObservableCollection<ReleaseVersionInfo>();
        private XmlDocument xmlDocAddStep = new XmlDocument();
        public TemplateFileViewModel SelectedTemplateFileViewModel = new TemplateFileViewModel();
        private string currentVersion = string.Empty;
        private string newVersion = string.Empty;
        private Dictionary<string, ObservableCollection<Group>> dicGroups = new Dictionary<string, ObservableCollection<Group>>();
        private string _discardBtnText = Properties.Template.step_discard;
        private string _commandLabelText = Properties.Template.step_command;
        private string _keyNameLabelText = Properties.Template.step_key_name;
        private string _expectedDataLabelText = Properties.Template.step_expected_data;
        private string _skipHkuCheckboxText = Properties.Template.step_skip_for_hku;
        private string _showMessageOnlyCheckboxText = Properties.Template.step_show_message_only;
        private string _keyLabelText = Properties.Template.step_key;
        private string _valueLabelText = Properties.Template.step_value;
        private string _taskNameLabelText = Properties.Template.step_task_name;
        private string _statusLabelText = Properties.Template.step_status;
        private string _typeLabelText = Properties.Template.step_type;
        private List<object> selectedProperties = new List<object>();
        private long greater = long.MinValue;
        private long less = long.MaxValue;
        private string registryType = string.Empty;

        /// <summary>
        /// A plain pass-through to selected, with no change notification.
        /// </summary>
        private TemplateFileViewModel Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
            }
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the selected tree item is a Step; the cast throws for a Group or when
            // nothing is selected.
            Step selectedStep = (Step)treeViewTemplate.SelectedItem;
            // The Id is numeric, so the predicate compares numbers and matches the Id stamped by
            // RecurseItemsourceFromXML.
            XmlNode selectedNode = xmlDoc.SelectSingleNode("//step[@Id=" + selectedStep.Id + "]");
            if (selectedNode != null)
            {
                XmlNode prevNode = selectedNode.PreviousSibling;

                if (prevNode != null)
                {
                    // Read before the move. If it is null, the step becomes first among its
                    // siblings afterwards. For example, moving c in a, b, c gives a, c, b with a
                    // still before it, so Up stays enabled.
                    XmlNode prevprevNode = prevNode.PreviousSibling;

                    // The node is detached and then inserted before its old predecessor, which
                    // swaps the two within the same parent.
                    selectedNode.ParentNode.RemoveChild(selectedNode);
                    prevNode.ParentNode.InsertBefore(selectedNode, prevNode);

                    //build Item-source again
                    foreach (Group group in Groups)
                    {
                        // The same move is applied to the tree objects, searching every top-level
                        // group's subnodes for the step's Id.
                        ModifyItemSource("up", group.SubNodes, selectedStep.Id);
                    }

                    //Enable reset
                    btnReset.IsEnabled = true;
                    bStepModified = true;
                    // Up is disabled only after a move that puts the step first.
                    if (prevprevNode == null)
                    {
                        btnUp.IsEnabled = false;
                        imgUpArrow.Opacity = .5;
                    }
                }
            }
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            // Like btnUp_Click, this expects a Step to be selected and finds its xml element by
            // the stamped Id.
            Step selectedStep = (Step)treeViewTemplate.SelectedItem;
            XmlNode selectedNode = xmlDoc.SelectSingleNode("//step[@Id=" + selectedStep.Id + "]");

            if (selectedNode != null)
            {
                XmlNode nextNode = selectedNode.NextSibling;
                if (nextNode != null)
                {
                    // Detaching and then inserting after the old next sibling swaps the two. For
                    // example, moving a in a, b, c gives b, a, c, so Down stays enabled.
                    selectedNode.ParentNode.RemoveChild(selectedNode);
                    nextNode.ParentNode.InsertAfter(selectedNode, nextNode);

                    //build Item-source again
                    foreach (Group group in Groups)
                    {
                        ModifyItemSource("down", group.SubNodes, selectedStep.Id);
                    }

                    //Enable reset
                    btnReset.IsEnabled = true;

                    // After the move, the step is last when nothing follows it.
                    if (selectedNode.NextSibling == null)
                    {
                        btnDown.IsEnabled = false;
                        imgDownArrow.Opacity = .5;
                    }
                }
                // Placed outside the inner check, so the step is marked modified even when it is
                // already last and nothing moved.
                bStepModified = true;
            }

        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            int nodeid = 0;
            string xNode = string.Empty;

            // A Group selection removes a group element; any other selection is treated as a Step.
            if (treeViewTemplate.SelectedItem is Group)
            {
                nodeid = (treeViewTemplate.SelectedItem as Group).Id;
                xNode = "//group[@Id=" + nodeid + "]";
                bGroupModified = true;
            }
            else
            {
                nodeid = (treeViewTemplate.SelectedItem as Step).Id;
                xNode = "//step[@Id=" + nodeid + "]";
                bStepModified = true;
            }

            // Removing the element also removes every group and step inside it from the xml.
            XmlNode selectedNode = xmlDoc.SelectSingleNode(xNode);

            if (selectedNode != null)
            {
                XmlNode parentNode = selectedNode.ParentNode;

                if (parentNode != null)
                {
                    // The tree is updated only when the xml element was found and has a parent.
                    parentNode.RemoveChild(selectedNode);

                    //build Item-source again
                    foreach (Group group in Groups)
                    {
                        // A matching top-level group is removed straight from Groups. The loop
                        // breaks right away, since Groups has just been changed during its own
                        // enumeration. Otherwise the Id is looked for in each group's subnodes.
                        if (group.Id == nodeid)
                        {
                            Groups.Remove(group);
                            break;
                        }
                        ModifyItemSource("remove", group.SubNodes, nodeid);
                    }

                    //Enable reset
                    btnReset.IsEnabled = true;
                }
            }
        }
        #endregion

        #region Select Repository

        private void btnChangeRepos_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens on the current repository path, and a cancelled dialog changes
            // nothing.
            ChooseRepositoryDialog d = new ChooseRepositoryDialog(Window.GetWindow(this));
            TemplateXMLBAL tBal = new TemplateXMLBAL();
            d.SelectedPath = tBal.GetRepositoryPath();
            if (!(bool)d.DoModal())
            {
                return;
            }

            string oldtemplateFolder = tBal.GetRepositoryPath();
            string selectedtemplateFolder = d.SelectedPath;

            // The comparison is ordinal, so a path that differs only in letter case counts as a
            // new repository.
            if (oldtemplateFolder.Equals(selectedtemplateFolder))
            {
                return;
            }
            tBal.SetRepositoryPath(selectedtemplateFolder);

            // The page is reinitialised against the new folder before other listeners are
            // notified.
            InitContent();

            // Sends the change to other parts of the application through the mediator. No payload
            // is passed, so receivers must read the new path themselves.
            Mediator.Instance.NotifyColleagues("AppTemplateFolderChanged", null);
        }

        #endregion

        /// <summary>
        /// Save Template based on the user selection - Template details properties or edit the template file
        /// </summary>
        public void SaveTemplate()
        {
            if (TemplateTabItem.IsSelected)
            {
                // An empty name stops the save and keeps both modified flags set.
                if (templateName.Text.Equals(string.Empty))
                {
                    System.Windows.MessageBox.Show(Properties.MessageBox.content_empty_template_name);
                    templateName.Focus();
                    return;
                }
                // The Template tab saves the template's details through SaveSelectedTemplate. The
                // Properties tab writes the edited xml.
                SaveSelectedTemplate(treeViewTemplateFiles.SelectedItem);
            }
            else if (PropertiesTabItem.IsSelected)
            {
                var selectedItem = treeViewTemplateFiles.SelectedItem;

                // A directory cannot be saved. Only the warning is shown, but the modified flags
                // are still cleared at the end.
                if(selectedItem is TemplateDirectoryViewModel)
                {
                    System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_select_template_to_save, CAction.StrWarning, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }

                else if (selectedItem is TemplateFileViewModel)
                {
                    // Save properties of selected step & update to xmlfile
                    Object obj = treeViewTemplate.SelectedItem;
                    // Pending edits to the selected step are merged into xmlDoc before it is
                    // written.
                    if ((obj is Step) && ((obj as Step).IsChanged) == true)
                    {
                        saveStepUpdate();
                        //clear old data
                        xmlDocAddStep = new XmlDocument();
                    }

                    TemplateFile templateNode = (selectedItem as TemplateFileViewModel).TemplateFile;
                    string path = templateNode.Path;

                    // Remove ID tags before save to file
                    var elems = xmlDoc.SelectNodes("//*[@Id]");
                    // The Id attributes exist only to link tree nodes to xml elements, so they are
                    // removed to keep them out of the saved file. Any failure while removing one
                    // is ignored.
                    foreach (XmlNode node in elems)
                    {
                        try
                        {
                            node.Attributes.Remove(node.Attributes["Id"]);
                        }
                        catch (Exception) { }
                    }

                    // Writes straight over the template's own path.
                    xmlDoc.Save(path);

                    //reloading Template 
                    string message = Properties.Template.save_template_content_p1 + " " + templateNode.Name + " " + Properties.Template.save_template_content_p2;
                    string title = Properties.Template.save_template_title;
                    System.Windows.Forms.MessageBox.Show(message, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    // Reloading gives an xml without Ids, which the rebuild below stamps again
                    // from 1.
                    xmlDoc.Load(path); //because we are saving file. we have to again load to reflect changes                    

                    // Code for Selected properties node and expandnode 
                    // Create Expanded nodes
                    selectedProperties.Clear();
                    // Records the nodes of the current tree before Groups is cleared, so ResetTree
                    // can restore them on the new objects. Assumes Groups has at least one group.
                    FlattenPropertiesTree(Groups[0]);
                    // Reload tree with new xml
                    Groups.Clear();
                    // Restarting at 1 in the same document order gives each unchanged element the
                    // same Id it had before the save.
                    nodeId = 1;
                    RecurseItemsourceFromXML(null, xmlDoc.SelectNodes("sequence/*"));

                    if (treeViewTemplate.Items.Count > 0 && selectedProperties.Any())
                    {
                        // Runs only when the tree has items and something was recorded. The first
                        // group is then selected and expanded.
                        ResetTree(treeViewTemplate.Items[0] as Group, selectedProperties);
                        (treeViewTemplate.Items[0] as Group).IsSelected = true;
                        (treeViewTemplate.Items[0] as Group).IsExpanded = true;
                    }

                    //Changes made for highlight selection of newly created template
                    Configuration.FlagNewTemplateAdd = true;
                }
            }

            // Reached after either tab is handled, and also when neither tab is selected.
            bGroupModified = false;
            bStepModified = false;

        }
    }
}
