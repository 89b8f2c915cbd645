/*
 * Shows the history of optimization and rollback runs and lets the user roll back to an archived
 * template. Each load fills the list from HistoryManager.Instance. Checking a row stores its
 * archive file name and path in fields and enables the button; the rollback click reads that path,
 * so a row must be checked first. The rollback loads the archive XML, runs it through a modal
 * ProgressBar with the Rollback action, saves the result and refreshes the list.
 * TemplateSelectorHistory picks each row's template from its type and rollback flag.
 */
namespace RalmeTec.View.Configuration
{
    using RalmeTec.BAL;
    using RalmeTec.Model;
    using RalmeTec.Properties;
    using RalmeTec.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Xml;
    using OSOT.Common;

    public partial class History : Page
    {
        #region Declarations

        /// <summary>
        /// Archive name of the last checked row, without folder or extension; it also names the
        /// saved rollback result.
        /// </summary>
        string _templatename = string.Empty;
        string _strTemplatePath = string.Empty;
        XmlDocument _templateDocNode = null;

        #endregion

        public History()
        {
            InitializeComponent();
        }

        private void FillHistoryDetails()
        {
            List<HistoryModel> historylist = new List<HistoryModel>();

            foreach (var record in HistoryManager.Instance)
            {
                // Date and time use the invariant culture in month/day/year and 24-hour form, so
                // the columns look the same under any regional setting.
                HistoryModel hist = new HistoryModel
                {
                    Date = record.TimeStamp.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
                    Time = record.TimeStamp.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                    Type = record.OperationType,
                    MachineName = record.MachineName,                    
                    Description = record.Description
                };
                // Strips the folder and extension, then cuts at the last '['. For example,
                // "Base[yyyy_MM_dd_HH_mm_ss]" becomes "Base". A name without '[' (a rollback the
                // command line archived under its file's name) is shown whole.
                string templatename = Path.GetFileNameWithoutExtension(record.TemplateName.Substring(record.TemplateName.LastIndexOf('\\') + 1));
                hist.TemplateName = templatename.Contains("[") ? templatename.Substring(0, templatename.LastIndexOf('[')) : templatename;
                hist.ArchiveName = templatename;
                hist.IsRollbackEnabled = record.IsTemplateRollback;
                historylist.Add(hist);
            }

            // Each call builds a fresh list and view, so the rows show the current HistoryManager
            // contents.
            ListCollectionView ls = new ListCollectionView(historylist);
            listViewOptimize.ItemsSource = ls;
        }

        private void SaveHistoryRollBackResult(XmlDocument xmlDoc)
        {
            // The result is saved under the archive's own name plus .xml, together with the
            // document that was rolled back; a false return only shows a message.
            if (!HistoryBAL.SaveRollbackResult(this._templatename + ".xml", xmlDoc))
            {
                System.Windows.Forms.MessageBox.Show("Rollback Result save failed!");
            }
        }

        private void listViewOptimize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lv = sender as ListBox;
            if (lv != null)
            {
                var selectedItems = lv.SelectedItems;
            }
        }

        private void chkHistory_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            btnRollback.IsEnabled = true;
            // The archive file the row was read from, without its folder and extension: the row's
            // date and time are those of the run, which may differ from the file name's stamp.
            _templatename = ((HistoryModel)((FrameworkElement)sender).DataContext).ArchiveName;
            // For example, the archive name Base[yyyy_MM_dd_HH_mm_ss] gives
            // ArchiveFolder\Base[yyyy_MM_dd_HH_mm_ss].xml.
            _strTemplatePath = HistoryManager.Instance.ArchiveFolder + @"\" + this._templatename + ".xml";
            // A missing file is reported at once and the list is rebuilt from the current history,
            // but the button stays enabled; the click checks the file again.
            if (!File.Exists(_strTemplatePath))
            {
                System.Windows.Forms.MessageBox.Show(_strTemplatePath + " was not found", string.Empty,
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                this._templateDocNode = null;
                this.FillHistoryDetails();
            }
        }

        private void btnRollback_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checked again here because the file can disappear between checking the row and
            // clicking.
            if (File.Exists(_strTemplatePath))
            {
                var xmldoc = new XmlDocument();
                xmldoc.Load(_strTemplatePath);
                _templateDocNode = xmldoc;
                if (_templateDocNode == null)
                {
                    return;
                }

                ProgressBar pb = new ProgressBar(_templateDocNode, ActionName.Rollback);
                // ShowDialog blocks until the progress window closes, so the result is saved and
                // the message shown only after the rollback run ends.
                pb.ShowDialog();
                this.SaveHistoryRollBackResult(this._templateDocNode);
                System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_rollback_complete, string.Empty,
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                this.FillHistoryDetails();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(_strTemplatePath + " was not found", string.Empty,
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                this._templateDocNode = null;
                this.FillHistoryDetails();
            }
        }

        private void chkHistory_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the button is disabled; the stored name and path stay until another row is
            // checked.
            btnRollback.IsEnabled = false;
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing the source and disabling the button puts the page back to having no
            // selection each time it is shown.
            listViewOptimize.ItemsSource = null;
            btnRollback.IsEnabled = false;
            this.FillHistoryDetails();
        }

        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, so the leave handler must reset it
            // to null to give elements their own cursors back.
            Mouse.OverrideCursor = Cursors.SizeWE;
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
    }

    public class TemplateSelectorHistory : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate AlternateTemplate { get; set; }
        public DataTemplate RollBackTemplate { get; set; }
        public string PropertyToEvaluate { get; set; }
        public string PropertyValueToAlter { get; set; }

        /// <summary>
        /// Type is compared without regard to case. Optimization rows use AlternateTemplate when
        /// they can be rolled back and DefaultTemplate otherwise, rollback rows use
        /// RollBackTemplate, and any other type or item gets null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var o = item as HistoryModel;
            if (o == null)
            {
                return null;
            }
            else
            {
                switch (o.Type.ToLower())
                {
                    case "optimization":
                        if (!o.IsRollbackEnabled)
                            return DefaultTemplate;
                        else
                            return AlternateTemplate;
                    case "rollback":
                        return RollBackTemplate;
                }
            }
            return null;
        }
    }
}
