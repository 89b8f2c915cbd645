/*
 * Builds and edits a single step of a custom template, together with that step's actions, as the
 * page's partial class. The step lives in the working document xmlDocAddStep, and txtPreview shows
 * it indented after every change. Step Set creates or updates the step element and its attributes.
 * The action handlers fill, clear or remove action parameters. Add Step copies the finished step
 * into the group selected in the template document xmlDoc and into the tree. The flags
 * flagAddActionIsExist and flagAddInTemplate are shared across these handlers, and together they
 * decide which buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Management.Automation;
using System.Xml.Linq;
using System.ServiceProcess;
using RalmeTec.BAL;
using RalmeTec.DAL;
using RalmeTec.ViewModel;
using RalmeTec.View;
using ComboBoxOption = RalmeTec.ViewModel.GeneralizeModel.ComboBoxOption;

namespace RalmeTec.View.Configuration
{
    public partial class TemplateManagement : Page
    {
        /// <summary>
        /// Shows the stored values of a parameter in the grid, looked up in the working step by the
        /// chosen action type, or blanks the grid when nothing matches. A match enables Remove. No
        /// match leaves Set and the add-type box enabled for new input.
        /// </summary>
        private void fillParam(string selectedItem)
        {
            ComboBoxOption cmbOption = null;
            object sltActionType = cmbActionType.SelectedItem;
            if (sltActionType != null)
            {
                cmbOption = (ComboBoxOption)sltActionType;
            }

            if (cmbOption != null)
            {
                // The test is a substring match, so any option value that contains this phrase
                // takes this branch. It is checked before the rollback branch.
                if (cmbOption.FieldValue.Contains("Custom Optimization"))
                {
                    // The "//" XPath searches the whole working document and returns the first
                    // matching element only. When there is none, the grid and the buttons stay as
                    // they are.
                    XmlNode xmlActionNode = xmlDocAddStep.SelectSingleNode("//customOptimization");
                    if (xmlActionNode != null)
                    {
                        // Only the first child is compared. Its inner XML must equal selectedItem
                        // exactly before its stored values load.
                        if (xmlActionNode.FirstChild.InnerXml == selectedItem)
                        {
                            FillActionParam(xmlActionNode.FirstChild);
                            btnAddStepRemove.IsEnabled = true;
                        }
                        else
                        {
                            // Blanks every TextBox in the grid and leaves other controls in the
                            // grid untouched, so the user can enter a fresh value.
                            foreach (Object children in gridActionParam.Children)
                            {
                                if (children is TextBox)
                                {
                                    TextBox txtBox = (TextBox)children;
                                    txtBox.Text = ""; 
                                }

                            }
                            btnActionParamSet.IsEnabled = true;
                            cmbAddType.IsEnabled = true;
                            btnAddStepRemove.IsEnabled = false;                            
                        }                        
                    }
                }
                else if (cmbOption.FieldValue.Contains("Custom RollBack"))
                {
                    // Mirrors the optimization branch above, but for the customRollback element.
                    XmlNode xmlActionNode = xmlDocAddStep.SelectSingleNode("//customRollback");
                    if (xmlActionNode != null)
                    {
                        if (xmlActionNode.FirstChild.InnerXml == selectedItem)
                        {
                            FillActionParam(xmlActionNode.FirstChild);
                            btnAddStepRemove.IsEnabled = true;
                        }
                        else
                        {
                            foreach (Object children in gridActionParam.Children)
                            {
                                if (children is TextBox)
                                {
                                    TextBox txtBox = (TextBox)children;
                                    txtBox.Text = ""; ; 
                                }

                            }
                            btnActionParamSet.IsEnabled = true;
                            cmbAddType.IsEnabled = true;
                            btnAddStepRemove.IsEnabled = false;                           
                        }
                    }
                }
                else
                {
                    // Ordinary actions are children of the first action element in the working
                    // step.
                    XmlNode xmlActionNode = xmlDocAddStep.SelectSingleNode("//action");
                    if (xmlActionNode != null)
                    {
                        foreach (XmlNode opt in xmlActionNode.ChildNodes)
                        {
                            // The custom children are skipped here so that only the two branches
                            // above handle them.
                            if (opt.Name == "customRollback" || opt.Name == "customOptimization")
                                continue;
                            if (opt.InnerXml == selectedItem)
                            {
                                // The flag is only ever set to true in this method and is never
                                // reset here, so a true left over from an earlier call survives a
                                // selection that does not match.
                                flagAddActionIsExist = true;
                                if (opt.Name == "type")
                                {
                                    // Only a matching "type" child fills the grid. Other matching
                                    // children only mark that the action exists.
                                    FillActionParam(opt);
                                }
                            }
                        }
                        // These are enabled whenever an action element exists. Remove is switched
                        // off again below when the flag is false.
                        btnActionParamSet.IsEnabled = true;
                        btnAddStepRemove.IsEnabled = true;
                        cmbAddType.IsEnabled = true;
                    }

                    // This also runs when the working step has no action element at all.
                    if (!flagAddActionIsExist)
                    {
                        foreach (Object children in gridActionParam.Children)
                        {
                            if (children is TextBox)
                            {
                                TextBox txtBox = (TextBox)children;
                                txtBox.Text = ""; ; 
                            }
                        }                      
                        btnActionParamSet.IsEnabled = true;
                        cmbAddType.IsEnabled = true;
                        btnAddStepRemove.IsEnabled = false; 
                    }
                }
            }
        }

        private void cmbActionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FillExistActionParamSet();
        }

        #region button events of Add step in custom template
        /// <summary>
        /// Removes the selected action from the working step, then resets the button states and the
        /// add-type box.
        /// </summary>
        private void btnAddStepRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RemoveActionStep();
                btnAddStepRemove.IsEnabled = false;
                // Add Step follows the flag, which RemoveActionStep clears when the action type at
                // index 0 is selected.
                if (!flagAddActionIsExist)
                    btnAddStep.IsEnabled = false;
                else
                    btnAddStep.IsEnabled = true;
                btnAddStepClear.IsEnabled = true;                
                cmbAddType.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // RemoveActionStep shows its own errors, so this catch mostly covers the button
                // updates above.
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        void RemoveActionStep()
        {
            try
            {
                // A null SelectedItem casts to null and ends the method. An item of another type
                // throws and is caught below.
                ComboBoxOption cmbOption = (ComboBoxOption)cmbActionType.SelectedItem;
                if (cmbOption == null)
                    return;
                // Removing the action type at index 0 clears the flag, so the step is treated as
                // having no action.
                if (cmbActionType.SelectedIndex == 0)
                    flagAddActionIsExist = false;
                // RemoveStep hands back the document that replaces the working copy, and the
                // option's FieldValue picks what gets removed.
                xmlDocAddStep = objStepXMLBAL.RemoveStep(xmlDocAddStep, cmbOption.FieldValue);
                // Once no action element is left, the step cannot be added to a group.
                if (xmlDocAddStep.SelectSingleNode("//action") == null)
                {
                    btnAddStep.IsEnabled = false;
                }
                // The text is parsed again with XDocument because its ToString output is indented,
                // while InnerXml is a single line.
                var doc = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());
                txtPreview.Text = doc.ToString();
                // On an existing step the removal is marked, so it is written back into the
                // template.
                if (!flagAddInTemplate)
                {
                    bStepModified = true;
                    btnReset.IsEnabled = true;
                    ((Step)treeViewTemplate.SelectedItem).IsChanged = true;
                }
                // The parameter fields are cleared last, after the preview and the flags are
                // updated.
                ClearActionParam();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        private void btnAddStep_Click(object sender, RoutedEventArgs e)
        {
            // fillxmlForAddStep catches its own errors, so the lines below run even when inserting
            // the step failed.
            fillxmlForAddStep();
            btnReset.IsEnabled = true;
            // less, greater and the action flag are reset after every add, so the next step starts
            // from these values.
            less = long.MaxValue;
            greater = long.MinValue;
            flagAddActionIsExist = false;
            bGroupModified = true;
        }

        /// <summary>
        /// Inserts the working step into the template group that is selected in the tree, with a
        /// new Id. It does this only in template mode.
        /// </summary>
        void fillxmlForAddStep()
        {
            try
            {
                
                if (flagAddInTemplate)
                {
                    // If the selected tree item is not a Group, this cast throws, and the catch
                    // below shows the message.
                    Group grpAddInTemplate = (Group)treeViewTemplate.SelectedItem;
                    // Pre-increment: if nodeId is 7, the step gets Id 8 and nodeId becomes 8.
                    Step stepAddInTemplate = new Step { Name = txtaddStepName.Text, Id = ++nodeId};

                    // The numeric XPath predicate matches the group whose Id attribute equals this
                    // number.
                    XmlNode xmlTemplateNode = xmlDoc.SelectSingleNode("//group[@Id=" + grpAddInTemplate.Id.ToString() + "]");
                    XmlNode xmlDocToCreateNode = xmlDoc.CreateNode(XmlNodeType.Element, "step", null);
                    XmlNode xmlDocSelectNode = xmlDocAddStep.SelectSingleNode("//step");
                    // The Id is written onto the working step itself, so the copy placed in the
                    // template carries the same Id as the new tree item.
                    XmlAttribute xmlAttributeId = xmlDocAddStep.CreateAttribute("Id");
                    if (xmlAttributeId != null)
                    {
                        xmlAttributeId.Value = stepAddInTemplate.Id.ToString();
                        xmlDocSelectNode.Attributes.Append(xmlAttributeId);
                    }
                    if (xmlTemplateNode != null)
                    {
                        xmlDocToCreateNode = xmlDocSelectNode;
                        // A node of one XmlDocument cannot be appended to another, so ImportNode
                        // deep-copies the step into xmlDoc. The working document keeps its own
                        // step.
                        xmlDocToCreateNode = xmlTemplateNode.OwnerDocument.ImportNode(xmlDocSelectNode, true);
                        xmlTemplateNode.AppendChild(xmlDocToCreateNode);
                    }                    
                    // The tree item is added even when no XML group with that Id was found.
                    if (grpAddInTemplate.SubNodes == null)
                    {
                        grpAddInTemplate.SubNodes = new ObservableCollection<Object>();
                        stepAddInTemplate.IsSelected = true;
                        grpAddInTemplate.IsExpanded = true;
                        grpAddInTemplate.SubNodes.Add(stepAddInTemplate);                      

                    }
                    else
                    {
                        stepAddInTemplate.IsSelected = true;
                        grpAddInTemplate.SubNodes.Add(stepAddInTemplate);
                        grpAddInTemplate.IsExpanded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes the form fields into the working step's element, creating the element if it does
        /// not exist, and then refreshes the preview and enables the action controls.
        /// </summary>
        private void btnStepSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is an exact empty-string check, so a name made only of spaces passes.
                if (txtaddStepName.Text.Equals(""))
                {
                    System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_please_enter_name, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    txtaddStepName.Focus();
                }
                else
                {
                    ComboBoxOption cmbOption = null;
                    object sltAddStepType = cmbAddStepType.SelectedItem;
                    if (sltAddStepType != null)
                    {
                        cmbOption = (ComboBoxOption)sltAddStepType;
                    }

                    // An existing step is updated in place, and only the attributes it already has
                    // are changed here.
                    XmlNode xmlDocuSelectNode = xmlDocAddStep.SelectSingleNode("//step");
                    if (xmlDocuSelectNode != null)
                    {
                        if (xmlDocuSelectNode.Attributes["name"] != null)
                            xmlDocuSelectNode.Attributes["name"].Value = txtaddStepName.Text;

                        if (xmlDocuSelectNode.Attributes["description"] != null)
                            xmlDocuSelectNode.Attributes["description"].Value = txtaddStepDesc.Text;

                        if (xmlDocuSelectNode.Attributes["osReleaseId"] != null)
                            xmlDocuSelectNode.Attributes["osReleaseId"].Value = txtaddStepOsReleaseId.Text;

                        if (xmlDocuSelectNode.Attributes["category"] != null)
                        {
                            object sltNodeComboBoxItem = cmbAddStepType.SelectedItem;
                            if (sltNodeComboBoxItem != null)
                            {
                                ComboBoxOption categoryOption = (ComboBoxOption)sltNodeComboBoxItem;
                                xmlDocuSelectNode.Attributes["category"].Value = categoryOption.FieldValue;
                            }
                        }

                        if (xmlDocuSelectNode.Attributes["isRebootRequired"] != null)
                        {
                            // Index 1 drops the attribute. Any other index writes "true".
                            if (cmbIsRebootRequired.SelectedIndex == 1)
                                xmlDocuSelectNode.Attributes.Remove(xmlDocuSelectNode.Attributes["isRebootRequired"]);
                            else
                                xmlDocuSelectNode.Attributes["isRebootRequired"].Value = "true";
                        }
                    }
                    else
                    {
                        // A new step gets name, description, osReleaseId and category. Category
                        // comes from the option read above.
                        xmlDocuSelectNode = xmlDocAddStep.CreateNode(XmlNodeType.Element, "step", null);
                        XmlAttribute xmlAttributeName = xmlDocAddStep.CreateAttribute("name");
                        if (xmlAttributeName != null)
                        {
                            xmlAttributeName.Value = txtaddStepName.Text;
                            xmlDocuSelectNode.Attributes.Append(xmlAttributeName);
                        }

                        XmlAttribute xmlAttributeDescription = xmlDocAddStep.CreateAttribute("description");
                        if (xmlAttributeDescription != null)
                        {
                            xmlAttributeDescription.Value = txtaddStepDesc.Text;
                            xmlDocuSelectNode.Attributes.Append(xmlAttributeDescription);
                        }

                        XmlAttribute xmlOsReleaseId = xmlDocAddStep.CreateAttribute("osReleaseId");
                        if (xmlOsReleaseId != null)
                        {
                            xmlOsReleaseId.Value = txtaddStepOsReleaseId.Text;
                            xmlDocuSelectNode.Attributes.Append(xmlOsReleaseId);
                        }

                        XmlAttribute xmAttributeCategory = xmlDocAddStep.CreateAttribute("category");
                        if (xmAttributeCategory != null)
                        {
                            xmAttributeCategory.Value = cmbOption.FieldValue;
                            xmlDocuSelectNode.Attributes.Append(xmAttributeCategory);
                        }
                    }
                    
                    // XmlAttributeCollection.Append replaces an attribute of the same name, so an
                    // existing isRebootRequired is overwritten rather than duplicated.
                    if (cmbIsRebootRequired.SelectedIndex == 0)
                    {
                        XmlAttribute xmAttributeIsRebootRequired = xmlDocAddStep.CreateAttribute("isRebootRequired");

                        if (xmAttributeIsRebootRequired != null)
                        {
                            if (cmbIsRebootRequired.SelectedIndex == 1)
                                xmAttributeIsRebootRequired.Value = "none";
                            else
                                xmAttributeIsRebootRequired.Value = "true";
                            xmlDocuSelectNode.Attributes.Append(xmAttributeIsRebootRequired);
                        }
                    }

                    if (cmbRunOnOS.Items.Count != 0)
                    {
                        string versionList = string.Empty;
                        //For OS version list
                        foreach (ComboBoxItem cmb in cmbRunOnOS.Items)
                        {
                            // The Tags of all items are joined with commas: Tags "A" and "B" give
                            // "A,B".
                            if (versionList == string.Empty)
                                versionList = cmb.Tag.ToString();
                            else
                                versionList = versionList + "," + cmb.Tag.ToString();
                        }
                        if (xmlDocuSelectNode.Attributes["runOnOs"] != null)
                        {
                            xmlDocuSelectNode.Attributes["runOnOs"].Value = versionList;
                        }
                        else
                        {
                            XmlAttribute xmAttributeRunOn = xmlDocAddStep.CreateAttribute("runOnOs");
                            if (xmAttributeRunOn != null)
                            {
                                xmAttributeRunOn.Value = versionList;
                                xmlDocuSelectNode.Attributes.Append(xmAttributeRunOn);
                            }
                        }

                    }
                    else
                    {
                        // An empty OS list removes the attribute, so no earlier list is left on
                        // the step.
                        if (xmlDocuSelectNode.Attributes["runOnOs"] != null)
                        {
                            xmlDocuSelectNode.Attributes.Remove(xmlDocuSelectNode.Attributes["runOnOs"]);
                        }
                    }

                    // A node that is already in the document is first removed and then re-added at
                    // the end. A new node is attached here for the first time.
                    xmlDocAddStep.AppendChild(xmlDocuSelectNode);

                    var xtr = XDocument.Parse(xmlDocAddStep.InnerXml.ToString());

                    txtPreview.Text = xtr.ToString();
                    // The action controls become usable only once the step element exists.
                    cmbActionType.IsEnabled = true;
                    cmbAddType.IsEnabled = true;
                    btnActionParamSet.IsEnabled = true;
                    btnAddStepClear.IsEnabled = true;
                    // Add Step is offered here only when an action exists and the page is in
                    // template mode, the only mode where it adds a step.
                    if (flagAddActionIsExist && flagAddInTemplate)
                        btnAddStep.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, OSOT.Common.CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Delegates to SetStepActionParams, which stores the values from the parameter grid.
        /// </summary>
        private void btnActionParamSet_Click(object sender, RoutedEventArgs e)
        {
            SetStepActionParams();
        }
        #endregion        
    }
}
