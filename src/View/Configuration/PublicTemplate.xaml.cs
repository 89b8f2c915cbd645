using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OSOT.CloudTemplate;
using OSOT.Common;
using RalmeTec.CloudTemplate;
using RalmeTec.ViewModel;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for PublicTemplate.xaml: the public templates tab (tabPublicTemplate).
    /// Lists the repository's templates with their download status, downloads one into the
    /// Renvivan templates folder, likes or unlikes it and shows its change log.
    /// </summary>
    public partial class PublicTemplate : System.Windows.Controls.Page
    {
        /// <summary>
        /// The id of the template to select once the list is next loaded; the Templates page's
        /// View button sets it before it switches to this tab.
        /// </summary>
        public static string ViewId { get; set; }

        private readonly ObservableCollection<PublicTemplateItem> templates = new ObservableCollection<PublicTemplateItem>();
        private bool loading;

        public PublicTemplate()
        {
            InitializeComponent();
            lvTemplates.ItemsSource = templates;
        }

        private PublicTemplateItem SelectedTemplate
        {
            get { return lvTemplates.SelectedItem as PublicTemplateItem; }
        }

        /// <summary>
        /// The tab control loads the page each time its tab is selected, so the list (and the
        /// template ViewId names) is fresh whenever the tab is opened.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LoadTemplates();
        }

        /// <summary>
        /// Lists the templates in the background: the repositories may be slow or down.
        /// </summary>
        private void LoadTemplates()
        {
            if (loading)
            {
                return;
            }
            loading = true;
            txtMessage.Text = "Loading public templates...";

            var bwList = new BackgroundWorker();
            bwList.DoWork += bwList_DoWork;
            bwList.RunWorkerCompleted += bwList_RunWorkerCompleted;
            bwList.RunWorkerAsync();
        }

        private static void bwList_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = PublicTemplateItem.LoadAll(null);
        }

        private void bwList_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            loading = false;
            templates.Clear();
            if (e.Error != null)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Listing public templates failed: " + e.Error.Message);
                txtMessage.Text = e.Error.Message;
                UpdateButtons();
                return;
            }

            foreach (PublicTemplateItem item in (List<PublicTemplateItem>)e.Result)
            {
                templates.Add(item);
            }
            txtMessage.Text = templates.Count == 0 ? "No public template found" : string.Empty;

            if (!string.IsNullOrEmpty(ViewId))
            {
                PublicTemplateItem target = templates.FirstOrDefault(t => t.Info.Id == ViewId);
                ViewId = null;
                if (target != null)
                {
                    lvTemplates.SelectedItem = target;
                    lvTemplates.ScrollIntoView(target);
                }
                else
                {
                    txtMessage.Text = "The template is not in the public repository";
                }
            }
            UpdateButtons();
        }

        private void lvTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PublicTemplateItem item = SelectedTemplate;
            txtDescription.Text = item == null ? string.Empty : item.Info.Description;
            txtChangeLog.Text = string.Empty;
            if (item != null)
            {
                try
                {
                    txtChangeLog.Text = string.Join(Environment.NewLine,
                        item.GetChangeLogs().Select(changeLog => changeLog.Version + ": " + changeLog.Log));
                }
                catch (Exception ex)
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Error, "Reading the change log failed: " + ex.Message);
                }
            }
            UpdateButtons();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            PublicTemplateItem item = SelectedTemplate;
            if (item == null)
            {
                return;
            }

            try
            {
                if (item.Download())
                {
                    txtMessage.Text = "Downloaded " + item.Info.Name;
                }
                else
                {
                    System.Windows.MessageBox.Show("The template could not be downloaded", CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            UpdateButtons();
        }

        private void btnLike_Click(object sender, RoutedEventArgs e)
        {
            PublicTemplateItem item = SelectedTemplate;
            if (item != null && !item.ToggleLike())
            {
                System.Windows.MessageBox.Show("The repository did not take the change", CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            PublicTemplateItem item = SelectedTemplate;
            btnDownload.IsEnabled = item != null && item.Status != PublicTemplateManager.Status.UpToDate;
            btnDownload.Content = item != null && item.Status == PublicTemplateManager.Status.Update ? "Update"
                : item != null && item.Status == PublicTemplateManager.Status.UpToDate ? "Up to date" : "Download";
            btnLike.IsEnabled = item != null;
            btnLike.Content = item != null && item.IsLiked ? "Unlike" : "Like";
        }
    }
}
