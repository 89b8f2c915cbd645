/*
 * Handles selection in the template file tree. When a template is picked, it loads that template's
 * XML into the page-level xmlDoc field, localizes it, and fills the step tree and the property
 * panel. Which property fields can be edited, and whether publishing counts as a first publish or
 * an update (commitType), depend on two things: the template's folder type and whether a .key file
 * exists for it. Before the step tree's selection moves, edits to a step are merged back into
 * xmlDoc, and leaving a modified template asks to save first. Templates can also be exported as
 * localized XML, written out as a report, or published on a BackgroundWorker. After a first
 * successful publish, the worker stores a newly generated author key, so later publishes of the
 * same template become updates.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using RalmeTec.BAL;
using RalmeTec.CloudTemplate;
using RalmeTec.Common;
using RalmeTec.DataAccess;
using RalmeTec.LocalTemplate;
using RalmeTec.Model;
using RalmeTec.Properties;
using RalmeTec.Report;
using RalmeTec.ViewModel;
using RalmeTec.ViewModel.TemplateManagementViewModel;
using OSOT.Common;
using OSOT.CloudTemplate;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for TemplateManagement.xaml
    /// </summary>
    public partial class TemplateManagement : Page
    {
        /// <summary>
        /// Writes the template stored at templateFile.Path to exportFullPath, localized for its
        /// language. The path is passed by ref, so an added extension reaches the caller too:
        /// "report" becomes "report.xml". The EndsWith check is case-sensitive, so "report.XML"
        /// becomes "report.XML.xml".
        /// </summary>
        private void ExportTemplate(ref string exportFullPath, RalmeTec.LocalTemplate.TemplateFile templateFile)
        {
            if (exportFullPath.EndsWith(".xml") == false)
            {
                exportFullPath += ".xml";
            }

            // 1. load template with default values.
            XmlDocument xmlDoc = RalmeTec.DataAccess.TemplateCollectionManager.LoadTemplate(templateFile.Path);

            // 2. localize
            using (LocalizationBal locbal = new LocalizationBal())
            {
                // The document comes from the file on disk, not from the page's xmlDoc field, so
                // unsaved edits are not exported. The uid attribute of the root sequence element
                // picks the language table, as it does when a template is selected for display.
                string uid = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(xmlDoc.SelectSingleNode("sequence"), "uid");
                string templateLanguage = locbal.GetDatabaseTableName(uid);

                locbal.LocalizeTemplateXmlDocument(xmlDoc, templateLanguage);
            }

            string xml = xmlDoc.OuterXml;

            // FileMode.Create replaces an existing file of the same name instead of appending to
            // it.
            using (FileStream fs = new FileStream(exportFullPath, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // Parsing the OuterXml text into an XDocument and writing its ToString
                    // re-serializes the template as indented XML.
                    XDocument templateXML = XDocument.Parse(xml);
                    sw.Write(templateXML.ToString());
                }
            }
        }

        /// <summary>
        /// Fills a REPORTTEMPLATE report with the template name, with the author, version and
        /// description attributes of the root sequence element, and with the template details. It
        /// then writes the report to fileName.
        /// </summary>
        private void WriteReport(string fileName, RalmeTec.LocalTemplate.TemplateFile templateFile)
        {
            ReportWriter reportWriter = new ReportWriter(ReportType.REPORTTEMPLATE);

            reportWriter.Set("template", templateFile.Name);

            // The report is built from a fresh load of the stored file, not from the page's xmlDoc
            // field.
            XmlDocument xmlDoc = RalmeTec.DataAccess.TemplateCollectionManager.LoadTemplate(templateFile.Path);
            XmlNode node = xmlDoc.SelectSingleNode("sequence");

            string author = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(node, "author");
            reportWriter.Set("author", author);

            string version = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(node, "version");
            reportWriter.Set("version", version);

            string description = RalmeTec.Common.CommonHelper.GetXmlNodeAttr(node, "description");
            reportWriter.Set("description", description);

            reportWriter.SetTemplateDetails(xmlDoc);

            reportWriter.WriteTo(fileName, true);
        }

        private bool ExistKeyFile(RalmeTec.ViewModel.TemplateManagementViewModel.TemplateFileViewModel templViewModel, out string key)
        {
            // This is true only when the key file exists and the template's parent folder is
            // Renvivan or My Templates. The key is read whenever the file exists, whatever the
            // folder type.
            bool result = false;
            key = string.Empty;
            string templPath = templViewModel.TemplateFile.Path;
            string templDir = string.Empty;

            if (templPath.EndsWith(RalmeTec.DataAccess.TemplateCollectionManager.RENVIVAN_TEMPLATE_NAME_POSTFIX))
            {
                templDir = LocalTemplateManager.GetRenvivanTemplatePath();
            }
            else
            {
                templDir = Path.GetDirectoryName(templPath);
            }

            // The key file is named after the template id; for example, id 42 gives "42.key"
            // inside templDir.
            string keyFileName = templViewModel.TemplateFile.TemplateInfo.Id + ".key";
            string templKeyFile = Path.Combine(templDir, keyFileName);

            if (File.Exists(templKeyFile))
            {
                using (FileStream fs = new FileStream(templKeyFile, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        // Only the first line is taken as the key. For an empty file ReadLine
                        // returns null, which DisplayTemplateFileProperties treats the same as
                        // having no key.
                        key = sr.ReadLine();
                    }
                }

                switch (templViewModel.TemplateFile.ParentNode.Type)
                {
                    case TemplateType.Renvivan:
                        {
                            result = true;
                            break;
                        }
                    case TemplateType.MyTemplates:
                        {
                            result = true;
                            break;
                        }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the change log text with one block per entry, each block preceded by a line
        /// break. For logs with versions 1.0 and 1.1 the result is "\nVersion
        /// 1.0\n&lt;log&gt;\n\nVersion 1.1\n&lt;log&gt;\n". An empty list gives an empty string.
        /// </summary>
        private string FormatChangLog(List<LocalTemplate.ChangeLog> changeLogs)
        {
            string display = string.Empty;

            foreach (LocalTemplate.ChangeLog changeLog in changeLogs)
            {
                display += Environment.NewLine;

                display = display + "Version " + changeLog.Version + Environment.NewLine;

                display = display + changeLog.Log + Environment.NewLine;
            }

            return display;
        }

        /// <summary>
        /// Copies the template metadata into the property controls, chooses commitType for the
        /// publish button and builds the checkable OS list. GetOSSelection reads the page's xmlDoc
        /// field, so the template must already be loaded into it.
        /// TreeviewTemplateFiles_SelectedItemChangedAction loads it before calling this method.
        /// </summary>
        private void DisplayTemplateFileProperties(LocalTemplate.LocalTemplateInfo templInfo, TemplateFileViewModel templateFileViewModel)
        {
            templateId.Content = templInfo.Id;
            templateName.Text = templInfo.Name;
            templateDesc.Text = templInfo.Description;
            templateAuthor.Text = templInfo.Author;
            templateVersion.Text = templInfo.Version;
            templateContact.Text = templInfo.ContactInfo;
            templateWebsite.Text = templInfo.Website;
            string changeLogText = FormatChangLog(templInfo.ChangeLogs);

            templateChangeLog.Text = changeLogText;
            // The hyperlink's inlines are cleared first so the website text of the previously
            // shown template does not stay beside the new one.
            WebsiteLink.Inlines.Clear();
            WebsiteLink.Inlines.Add(templInfo.Website);

            TemplateType tType = templateFileViewModel.TemplateFile.ParentNode.Type;

            // commitType changes only for these two folder types. For any other type it keeps
            // whatever value was set for the previously selected template.
            if ((tType == TemplateType.MyTemplates) || (tType == TemplateType.Renvivan))
            {
                string key = string.Empty;
                if (ExistKeyFile(templateFileViewModel, out key))
                {
                    // A key file whose first line is empty or missing counts as never published,
                    // so the next publish generates a fresh key instead of reading one.
                    if ((key != null) && (key != string.Empty))
                    {
                        this.commitType = CommitType.Update;
                    }
                    else
                    {
                        this.commitType = CommitType.Publish;
                    }
                }
                else
                {
                    this.commitType = CommitType.Publish;
                }
            }

            // templateSupportedOS is the plain list of OS names. myTemplateSupportedOS, bound
            // below to OsCollection, is the checkable list shown for editable templates.
            templateSupportedOS.Items.Clear();

            templInfo.SupportedOSList.ForEach(os =>
            {
                templateSupportedOS.Items.Add(os.OsName);
            });
            
            OsCollection.Clear();
            OSSelectionModel osModel = LocalTemplateManager.GetOSSelection(xmlDoc);
            int firstIndexOfItemToBeSelected = -1;
            // Each OS offered by the document is marked selected when its id appears in the
            // template's supported list. The index of the first marked entry is kept for
            // scrolling. Example: with all OS A, B, C and supported B, C, B matches first and sets
            // the index to 1; when C matches, the index is already set, so the inner loop stops
            // right after marking C.
            foreach (OSInfo osInfo in osModel.AllOsCollection)
            {
                foreach (OSInfo item in templInfo.SupportedOSList)
                {
                    if (osInfo.OSId.Equals(item.OSId))
                    {
                        osInfo.IsSelected = true;
                        if (firstIndexOfItemToBeSelected == -1)
                        {
                            firstIndexOfItemToBeSelected = osModel.AllOsCollection.IndexOf(osInfo);                            
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                OsCollection.Add(osInfo);
            }
            this.myTemplateSupportedOS.ItemsSource = this.OsCollection;
            // Scrolls so the first selected OS is visible. When nothing matched, the index stays
            // -1 and no scrolling happens.
            if (firstIndexOfItemToBeSelected != -1)
            {
                this.myTemplateSupportedOS.ScrollIntoView(this.myTemplateSupportedOS.Items[firstIndexOfItemToBeSelected]);
            }
        }

        /// <summary>
        /// Enables or locks the property fields according to the template's folder type. The switch
        /// handles only two types; for any other type every control keeps the state left by the
        /// previous selection.
        /// </summary>
        private void UpdateTemplatePropertiesInterface(TemplateFileViewModel templFileViewModel)
        {
            TemplateType tType = templFileViewModel.TemplateFile.ParentNode.Type;
            string author = templFileViewModel.TemplateFile.TemplateInfo.Author;

            switch (tType)
            {
                case TemplateType.Renvivan:
                    {
                        // if key file is existed, set editing.
                        string key = string.Empty;
                        // A Renvivan template with a key file was published from this machine, so
                        // it can be edited like a My Templates entry, except that delete stays
                        // off.
                        if (ExistKeyFile(templFileViewModel, out key))
                        {
                            // The type here is always TemplateType.Renvivan, so ExistKeyFile's
                            // result depends only on whether the key file exists; the key text
                            // itself is not checked.
                            this.templateName.IsEnabled = true;
                            this.templateDesc.IsEnabled = true;

                            this.templateDesc.IsReadOnly = false;
                            this.templateAuthor.IsEnabled = true;

                            this.templateAuthor.Visibility = Visibility.Visible;

                            this.templateVersion.IsEnabled = true;

                            this.templateContact.IsReadOnly = false;
                            
                            this.templateEmailLabel.Visibility = Visibility.Visible;
                            this.templateContact.Visibility = Visibility.Visible;
                            this.templateSupportedOS.IsEnabled = true;
                            this.evtetoFlag.Visibility = Visibility.Hidden;

                            this.templateWebsite.Visibility = Visibility.Visible;
                            this.Website.Visibility = Visibility.Collapsed;
                            this.btnDelete.IsEnabled = false;
                            // The plain OS name list is hidden and the checkable one filled by
                            // DisplayTemplateFileProperties is shown, as for
                            // TemplateType.MyTemplates.
                            this.templateSupportedOS.Visibility = Visibility.Collapsed;
                            this.myTemplateSupportedOS.Visibility = Visibility.Visible;
                            this.calculate.Visibility = Visibility.Visible;
                            this.btnSave.IsEnabled = true;
                        }
                        else
                        {
                            // Without a key file the template is locked: name, author and version
                            // are disabled, the text fields are read-only, saving and deleting are
                            // off, and the plain OS name list is shown.
                            this.templateName.IsEnabled = false;
                            this.templateDesc.IsReadOnly = true;
                            this.templateAuthor.IsEnabled = false;

                            //Show flag and hide text for Renvivan Fling
                            if (author.Equals("Renvivan Fling"))
                            {
                                // When the author equals that exact string (case-sensitive), the
                                // evtetoFlag element replaces the author text.
                                this.templateAuthor.Visibility = Visibility.Collapsed;
                                this.evtetoFlag.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this.templateAuthor.Visibility = Visibility.Visible;
                                this.evtetoFlag.Visibility = Visibility.Hidden;
                            }

                            this.templateVersion.IsEnabled = false;
                            this.templateContact.IsReadOnly = true;

                            this.templateEmailLabel.Visibility = Visibility.Collapsed;
                            this.templateContact.Visibility = Visibility.Collapsed;
                            this.templateWebsite.Visibility = Visibility.Collapsed;
                            this.Website.Visibility = Visibility.Visible;
                            this.templateSupportedOS.IsEnabled = false;
                            this.btnDelete.IsEnabled = false;
                            this.templateSupportedOS.Visibility = Visibility.Visible;
                            this.myTemplateSupportedOS.Visibility = Visibility.Collapsed;
                            this.calculate.Visibility = Visibility.Collapsed;
                            this.btnSave.IsEnabled = false;
                        }
                        break;
                    }
                case TemplateType.MyTemplates:
                    {
                        this.templateName.IsEnabled = true;
                        this.templateDesc.IsEnabled = true;

                        this.templateDesc.IsReadOnly = false;
                        this.templateAuthor.IsEnabled = true;

                        this.templateAuthor.Visibility = Visibility.Visible;

                        this.templateVersion.IsEnabled = true;

                        this.templateContact.IsReadOnly = false;

                        this.templateEmailLabel.Visibility = Visibility.Visible;
                        this.templateContact.Visibility = Visibility.Visible;

                        this.templateWebsite.Visibility = Visibility.Visible;
                        this.Website.Visibility = Visibility.Collapsed;
                        this.templateSupportedOS.IsEnabled = true;
                        this.evtetoFlag.Visibility = Visibility.Hidden;

                        // This is the only case in which deleting is enabled.
                        this.btnDelete.IsEnabled = true;
                        this.templateSupportedOS.Visibility = Visibility.Collapsed;
                        this.myTemplateSupportedOS.Visibility = Visibility.Visible;
                        this.calculate.Visibility = Visibility.Visible;
                        this.btnSave.IsEnabled = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles a mouse press on the file tree before the tree changes its selection. This lets
        /// the page ask to save unsaved group or step edits, or cancel the move to another
        /// template.
        /// </summary>
        private void trvTemplateFiles_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DependencyObject src = e.OriginalSource as DependencyObject;

            // The click usually lands on text or a border inside an item, so the visual tree is
            // walked up to the enclosing TreeViewItem. A click outside any item ends with null and
            // returns below.
            while ((src != null) && (src is TreeViewItem == false))
            {
                src = System.Windows.Media.VisualTreeHelper.GetParent(src);
            }

            TreeViewItem item = src as TreeViewItem;

            if (item == null)
            {
                return;
            }

            // Clicking the item that is already selected changes nothing, so no prompt is needed.
            if (item.IsSelected == true)
            {
                return;
            }

            // With no pending edits, the click goes on and the TreeView selects the item by
            // itself.
            if (this.bGroupModified || this.bStepModified)
            {
                String messageContent = String.Format(RalmeTec.Properties.MessageBox.content_save_template_before_leave, this.SelectedTemplateFileViewModel.Name);
                var result = System.Windows.Forms.MessageBox.Show(messageContent, OSOT.Common.CAction.StrWarning, System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning);
                if (System.Windows.Forms.DialogResult.Cancel == result)
                {
                    // Marking the event handled keeps the TreeView from selecting the clicked
                    // item, so the current template and its edits stay on screen.
                    e.Handled = true;
                    return;
                }
                if (System.Windows.Forms.DialogResult.Yes == result)
                {
                    this.SaveTemplate();
                }
                else
                {
                    // Choosing No drops the edits by clearing both flags. When the clicked
                    // template is loaded, xmlDoc is replaced from its file.
                    this.bGroupModified = false;
                    this.bStepModified = false;
                }
                // The handler is detached while the item is selected in code and attached again
                // afterwards, so the selection below does not run through this handler.
                this.treeViewTemplateFiles.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(trvTemplateFiles_MouseLeftButtonDown);
                // IsSelected was false when checked above. Clearing it first makes the next
                // assignment register as a change, even if the item became selected during the
                // prompt or the save.
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
                // Selecting in code raises SelectedItemChanged, which loads the clicked template.
                // The event is not marked handled, so the click still reaches the TreeView.
                item.IsSelected = true;
                this.treeViewTemplateFiles.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(trvTemplateFiles_MouseLeftButtonDown);
            }
        }

        private void treeViewTemplateFiles_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.TreeviewTemplateFiles_SelectedItemChangedAction(this.treeViewTemplateFiles.SelectedItem);
        }

        /// <summary>
        /// Rebuilds the page for the selected tree node. A folder node hides the template controls,
        /// shows a fixed title and description, and returns early. A template node shows the
        /// controls, loads its file into xmlDoc, localizes it, and fills the step tree and the
        /// property panel.
        /// </summary>
        private void TreeviewTemplateFiles_SelectedItemChangedAction(object obj)
        {
            this.btnReset.IsEnabled = false;
            this.scrollView.ScrollToLeftEnd();
            this.scrollView.ScrollToTop();

            try
            {
                if (obj is TemplateDirectoryViewModel)
                {
                    this.btnCopyEdit.IsEnabled = false;
                    this.btn_AddGroup.Visibility = Visibility.Hidden;
                    this.btn_AddStep.Visibility = Visibility.Hidden;
                    this.btnRemove.Visibility = Visibility.Hidden;
                    this.btnDown.Visibility = Visibility.Hidden;
                    this.btnUp.Visibility = Visibility.Hidden;
                    this.treeViewTemplate.Visibility = Visibility.Hidden;
                    this.treeViewTemplate.ItemsSource = null;
                    this.btnImport.Visibility = Visibility.Hidden;
                    this.btnExport.Visibility = Visibility.Hidden;
                    this.btnDelete.Visibility = Visibility.Hidden;
                    this.btnPublish.Visibility = Visibility.Hidden;
                    this.btnSave.Visibility = Visibility.Hidden;
                    this.btnCopyEdit.Visibility = Visibility.Hidden;
                    this.btnReset.Visibility = Visibility.Hidden;
                    this.LabelId.Visibility = Visibility.Collapsed;
                    this.templateId.Visibility = Visibility.Collapsed;
                    this.LabelAuthor.Visibility = Visibility.Hidden;
                    this.PanelAuthor.Visibility = Visibility.Hidden;
                    this.LabelVersion.Visibility = Visibility.Hidden;
                    this.templateVersion.Visibility = Visibility.Hidden;
                    this.templateEmailLabel.Visibility = Visibility.Collapsed;
                    this.templateContact.Visibility = Visibility.Collapsed;
                    this.templateWebsite.Visibility = Visibility.Collapsed;
                    this.LabelWebsite.Visibility = Visibility.Collapsed;
                    this.Website.Visibility = Visibility.Collapsed;
                    this.lblChangeLog.Visibility = Visibility.Collapsed;
                    this.templateChangeLog.Visibility = Visibility.Collapsed;
                    this.LabelOS.Visibility = Visibility.Hidden;
                    this.PanelOS.Visibility = Visibility.Hidden;

                    
                    TemplateDirectoryViewModel templateDirectoryView = (obj as TemplateDirectoryViewModel);

                    this.templateName.IsEnabled = false;
                    this.templateDesc.IsReadOnly = true;

                    // Folder types other than the two listed leave the name and description text
                    // of the previous selection in place.
                    switch (templateDirectoryView.TemplateDirectory.Type)
                    {
                        case TemplateType.Renvivan:
                            this.templateName.Text = "Renvivan Templates";
                            this.templateDesc.Text = "Renvivan templates are published with Renvivan Flings.These templates are read only.\n\nYou can copy a template into My Templates and edit.";
                            this.btnImport.Visibility = Visibility.Hidden;
                            break;
                        case TemplateType.MyTemplates:
                            this.templateName.Text = "My Templates";
                            this.templateDesc.Text = "My Templates groups your custom templates.\n\n";
                            this.btnImport.Visibility = Visibility.Visible;
                            break;
                        default:
                            break;
                    }
                    // Returning here skips the search box reset and button disabling at the end of
                    // the method. Those run only for template nodes, for other objects such as
                    // null, and after an error.
                    return;
                }
                else if (obj is TemplateFileViewModel)
                {
                    this.btn_AddGroup.Visibility = Visibility.Visible;
                    this.btn_AddStep.Visibility = Visibility.Visible;
                    this.btnRemove.Visibility = Visibility.Visible;
                    this.btnDown.Visibility = Visibility.Visible;
                    this.btnUp.Visibility = Visibility.Visible;
                    this.btnImport.Visibility = Visibility.Visible;
                    this.btnExport.Visibility = Visibility.Visible;
                    this.btnDelete.Visibility = Visibility.Visible;
                    this.btnPublish.Visibility = Visibility.Visible;
                    this.btnSave.Visibility = Visibility.Visible;
                    this.btnCopyEdit.Visibility = Visibility.Visible;
                    this.btnReset.Visibility = Visibility.Visible;
                    this.btnCopyEdit.IsEnabled = true;
                    this.PropertiesTabItem.Visibility = Visibility.Collapsed;
                    this.TemplateTabItem.Visibility = Visibility.Visible;
                    this.TemplateTabItem.IsSelected = true;
                    this.treeViewTemplate.Visibility = Visibility.Visible;
                    this.LabelId.Visibility = Visibility.Visible;
                    this.templateId.Visibility = Visibility.Visible;
                    this.LabelAuthor.Visibility = Visibility.Visible;
                    this.PanelAuthor.Visibility = Visibility.Visible;
                    this.LabelVersion.Visibility = Visibility.Visible;
                    this.templateVersion.Visibility = Visibility.Visible;
                    this.templateEmailLabel.Visibility = Visibility.Visible;
                    this.templateContact.Visibility = Visibility.Visible;
                    this.LabelWebsite.Visibility = Visibility.Visible;
                    this.lblChangeLog.Visibility = Visibility.Visible;
                    this.templateChangeLog.Visibility = Visibility.Visible;
                    this.LabelOS.Visibility = Visibility.Visible;
                    this.PanelOS.Visibility = Visibility.Visible;

                    TemplateFileViewModel templateFileViewModel = obj as TemplateFileViewModel;
                    // The view model is stored before loading, so the save prompt in
                    // trvTemplateFiles_MouseLeftButtonDown can name this template.
                    this.SelectedTemplateFileViewModel = templateFileViewModel;

                    string templateFileName = templateFileViewModel.TemplateFile.Name;
                    // xmlDoc is the page-level document that saveStepUpdate, appendLogNode and
                    // GetOSSelection later read and change. Every template selection replaces it
                    // with a fresh copy from disk.
                    xmlDoc = RalmeTec.DataAccess.TemplateCollectionManager.LoadTemplate(templateFileViewModel.TemplateFile.Path);
                    if (xmlDoc != null)
                    {
                        // Errors while localizing or filling the step tree are reported and the
                        // step tree is emptied. The property panel below is still filled from the
                        // same document.
                        try
                        {
                            using (LocalizationBal locbal = new LocalizationBal())
                            {
                                string uid =
                                   RalmeTec.Common.CommonHelper.GetXmlNodeAttr(xmlDoc.SelectSingleNode("sequence"), "uid");
                                string templateLanguage =
                                    locbal.GetDatabaseTableName(uid);

                                locbal.LocalizeTemplateXmlDocument(xmlDoc, templateLanguage);
                            }

                            FillTemplateTreeview(xmlDoc);
                        }
                        catch (Exception ex)
                        {
                            _Logger.Logger.Write(_Logger.LogLevel.Debug, ex);
                            this.treeViewTemplate.ItemsSource = null;
                            System.Windows.Forms.MessageBox.Show("Error : "+"Selected Template file " + templateFileName + CAction.ErrXMLNotLoad + RalmeTec.Properties.MessageBox.content_provided_xml_invalid + ex.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        // The metadata is read from the just-loaded, localized document, so the
                        // panel shows what the file holds now.
                        LocalTemplate.LocalTemplateInfo templInfo = LocalTemplateManager.GetTemplateInfoFromXML(xmlDoc);

                        DisplayTemplateFileProperties(templInfo, templateFileViewModel);
                        UpdateTemplatePropertiesInterface(templateFileViewModel);

                        Selected = SelectedTemplateFileViewModel;
                        // currentVersion keeps the version as loaded, before any edit made in the
                        // panel.
                        currentVersion = templInfo.Version;

                    }
                    else
                    {
                        // A null result from LoadTemplate is reported as not found: the step tree
                        // is emptied and the template name is shown.
                        this.treeViewTemplate.ItemsSource = null;
                        System.Windows.Forms.MessageBox.Show(RalmeTec.Properties.MessageBox.content_not_found + " " + templateFileName, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }

                }
            }
            catch (Exception ex)
            {
                // The name appears in the message only when the failing node is a template; for a
                // folder it stays empty.
                string templateFileName = string.Empty;
                if (obj is TemplateFileViewModel)
                {
                    templateFileName = (obj as TemplateFileViewModel).TemplateFile.Name;
                }

                _Logger.Logger.Write(_Logger.LogLevel.Debug, ex);
                System.Windows.Forms.MessageBox.Show("Error : "+"Selected Template file " + templateFileName + CAction.ErrXMLNotLoad + "Provided XML file is invalid." + ex.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            // After a template load or an error, the search text is cleared and the step editing
            // buttons start disabled.
            this.txt_searchbox.Text = string.Empty;
            this.btn_AddGroup.IsEnabled = false;
            this.btn_AddStep.IsEnabled = false;
            this.btnRemove.IsEnabled = false;
            this.btnDown.IsEnabled = false;
            this.btnUp.IsEnabled = false;
        }

        /// <summary>
        /// After a click in the file tree, the Template tab is shown and selected and the
        /// Properties tab is hidden. trvTemplate_MouseLeftButtonUp does the reverse for clicks in
        /// the step tree, so only one of the two tabs is visible at a time.
        /// </summary>
        private void trvTemplateFiles_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            object obj = this.treeViewTemplateFiles.SelectedItem;
            if (obj is TemplateDirectoryViewModel)
            {
                this.btnCopyEdit.IsEnabled = false;
            }
            else if (obj is TemplateFileViewModel)
            {
                this.btnCopyEdit.IsEnabled = true;
            }

            this.PropertiesTabItem.Visibility = Visibility.Collapsed;
            this.TemplateTabItem.Visibility = Visibility.Visible ;
            this.TemplateTabItem.IsSelected = true;

        }

        /// <summary>
        /// Merges the edited copy of the selected step, held as the first step element of
        /// xmlDocAddStep, back into xmlDoc in place of the step with the same Id. It does nothing
        /// while flagAddInTemplate is set, when no Step is selected, or when xmlDoc holds no step
        /// with that Id.
        /// </summary>
        private void saveStepUpdate()
        {
            if (this.flagAddInTemplate == false && this.treeViewTemplate.SelectedItem is Step)
            {
                Step step = (Step)this.treeViewTemplate.SelectedItem;
                if (step == null)
                {
                    return;
                }
                step.IsSelected = true;
                // The XPath compares the Id attribute as a number; for example, step Id 7 gives
                // //step[@Id=7]. The first matching step anywhere in the document is used.
                XmlNode oldxmlnode = xmlDoc.SelectSingleNode("//step[@Id=" + step.Id.ToString() + "]");
                XmlNode newxmlnode = xmlDocAddStep.SelectSingleNode("//step");
                // The old step's Id is copied onto the edited node, so the replacement can be
                // found again by the same Id.
                XmlAttribute attr = xmlDocAddStep.CreateAttribute("Id");
                if (attr != null && oldxmlnode != null)
                {
                    attr.Value = oldxmlnode.Attributes["Id"].Value;
                    newxmlnode.Attributes.Append(attr);
                }
                if (oldxmlnode != null)
                {
                    XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "step", null);
                    // ImportNode makes a deep copy owned by xmlDoc, because a node from
                    // xmlDocAddStep cannot be inserted into another document directly.
                    // ReplaceChild keeps the step at the same position among its siblings.
                    node = oldxmlnode.OwnerDocument.ImportNode(newxmlnode, true);
                    oldxmlnode.ParentNode.ReplaceChild(node, oldxmlnode);
                }
            }
        }

        /// <summary>
        /// Commits pending edits of the currently selected step into xmlDoc, then clears IsChanged
        /// so the same edits are not merged again on the next click.
        /// </summary>
        private void trvTemplatePre_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            object obj = this.treeViewTemplate.SelectedItem;
            if (obj is Step)
            {
                Step step = obj as Step;
                if (step.IsChanged)
                {
                    this.saveStepUpdate();
                    step.IsChanged = false;
                }
            }
        }

        private void trvTemplate_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.PropertiesTabItem.Visibility = Visibility.Visible;
            this.TemplateTabItem.Visibility = Visibility.Collapsed;
            this.PropertiesTabItem.IsSelected = true;
        }

        /// <summary>
        /// Joins the ids of the checked entries with commas, in list order. For example, checked
        /// ids 2 and 5 give "2,5"; with none checked the result is an empty string.
        /// </summary>
        private string GetSupportedOS(ObservableCollection<OSInfo> OsCollection)
        {
            List<string> supportedOS = new List<string>();

            foreach (OSInfo os in OsCollection)
            {
                if (os.IsSelected)
                {
                    supportedOS.Add(os.OSId);
                }
            }

            return string.Join(",", supportedOS.ToArray());
        }

        /// <summary>
        /// Follows the same rule as GetSupportedOS, but collects release version ids.
        /// </summary>
        private string GetSupportedReleaseVersion(ObservableCollection<ReleaseVersionInfo> OsCollection)
        {
            List<string> supportedOS = new List<string>();

            foreach (ReleaseVersionInfo os in OsCollection)
            {
                if (os.IsSelected)
                {
                    supportedOS.Add(os.ReleaseVersionId);
                }
            }

            return string.Join(",", supportedOS.ToArray());
        }

        /// <summary>
        /// Adds a log element, with a version attribute and the log text, to changeLogNode before
        /// the first existing log, so the newest entry comes first. An empty change log simply
        /// receives it as its only child. The element is created by xmlDoc, so changeLogNode must
        /// belong to that same document.
        /// </summary>
        private void appendLogNode(XmlNode changeLogNode, RalmeTec.LocalTemplate.ChangeLog changeLog)
        {
            XmlNode logNode = xmlDoc.CreateElement("log");
            XmlAttribute verAttr = xmlDoc.CreateAttribute("version");
            verAttr.Value = changeLog.Version;
            logNode.Attributes.Append(verAttr);

            logNode.InnerText = changeLog.Log;

            // The relative path "log" matches only direct children of changeLogNode.
            XmlNode retNode = changeLogNode.SelectSingleNode("log");
            if (retNode == null)
            {
                changeLogNode.AppendChild(logNode);
            }
            else
            {
                changeLogNode.InsertBefore(logNode, retNode);
            }
        }

        /// <summary>
        /// Publishes the template selected in the template tree to the public template store on a
        /// worker, or updates it when this machine holds its author key (commitType). A folder, or
        /// a template that cannot be loaded, publishes nothing.
        /// </summary>
        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            TemplateFile templateFile = (treeViewTemplateFiles.SelectedItem as TemplateFileViewModel)?.TemplateFile;
            XmlDocument templateDoc = templateFile == null ? null : TemplateCollectionManager.LoadTemplate(templateFile.Path);
            if (templateDoc == null)
            {
                return;
            }
            // The metadata comes from TemplateFile.TemplateInfo, while Content is the whole file
            // as stored on disk, without localization. Unsaved edits in the page are therefore not
            // published.
            LocalTemplateInfo templInfo = templateFile.TemplateInfo;
            PublishInfo pInfo = new PublishInfo
            {
                Info = new OSOT.CloudTemplate.TemplateInfo
                {
                    Id = templInfo.Id,
                    Name = templInfo.Name,
                    Description = templInfo.Description,
                    Author = templInfo.Author,
                    Version = templInfo.Version,
                    Publisher = PublisherType.Renvivan,
                    Content = templateDoc.OuterXml
                },
                Type = templateFile.ParentNode.Type,
                Path = templateFile.Path
            };
            // Everything the worker needs, apart from commitType, is gathered into PublishInfo on
            // the UI thread. Each click creates a new worker with its own handlers.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += bw_DoWork;
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;
            bw.RunWorkerAsync(pInfo);
        }

        /// <summary>
        /// publish a template.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // commitType is not part of PublishInfo; it is read from the page field that was set
            // when the template was selected.
            PublishInfo pInfo = (PublishInfo)e.Argument;
            OSOT.CloudTemplate.TemplateInfo templateInfo = pInfo.Info;

            TemplateType templType = pInfo.Type;

            try
            {
                string templPath = pInfo.Path;
                string templDir = string.Empty;

                // Templates whose path ends in the Renvivan postfix keep their key in the shared
                // Renvivan folder; all others keep it next to the template file. ExistKeyFile uses
                // the same rule, so both methods find the same file.
                if (templPath.EndsWith(TemplateCollectionManager.RENVIVAN_TEMPLATE_NAME_POSTFIX))
                {
                    templDir = LocalTemplateManager.GetRenvivanTemplatePath();
                }
                else
                {
                    templDir = Path.GetDirectoryName(templPath);
                }

                string keyFileName = templateInfo.Id + ".key";
                string templKeyFile = Path.Combine(templDir, keyFileName);

                string key = string.Empty;

                // Publish creates a new key, while Update reuses the first line of the existing
                // key file. If that file is missing, opening it throws and ends in the catch below
                // with a null result. Any other commitType leaves the key empty.
                switch (this.commitType)
                {
                    case CommitType.Publish:
                        key = LocalTemplateManager.GenerateKey();
                        break;
                    case CommitType.Update:
                        using (FileStream fs = new FileStream(templKeyFile, FileMode.Open, FileAccess.Read))
                        {
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                key = sr.ReadLine();
                            }
                        }
                        break;
                }

                templateInfo.AuthorKey = key;

                // Renvivan templates are marked certified and My Templates are not; other types
                // keep whatever value the info already had.
                switch (templType)
                {
                    case TemplateType.Renvivan:
                        templateInfo.Certified = true;
                        break;
                    case TemplateType.MyTemplates:
                        templateInfo.Certified = false;
                        break;
                }

                // The PublishResult returned by Update becomes the worker's result, which
                // bw_RunWorkerCompleted receives.
                e.Result = PublicTemplateManager.Update(templateInfo);

                // save to file
                if (((PublishResult)e.Result == PublishResult.Successful) && this.commitType == CommitType.Publish)
                {
                    // The key file is written only after a successful first publish;
                    // FileMode.Create replaces any older file. The next time this template is
                    // selected, DisplayTemplateFileProperties finds the key and switches
                    // commitType to Update.
                    using (FileStream fs = new FileStream(templKeyFile, FileMode.Create, FileAccess.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.WriteLine(key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure shows its message and sets the result to null, which the completion
                // handler receives in place of a PublishResult.
                System.Windows.MessageBox.Show(ex.Message.ToString(), "Renvivan OS Optimization Tool", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Result = null;
            }
        }
    }
}
