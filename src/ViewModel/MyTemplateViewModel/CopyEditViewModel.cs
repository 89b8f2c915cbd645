using RalmeTec.LocalTemplate;
using RalmeTec.View.Configuration;
using RalmeTec.ViewModel.TemplateManagementViewModel;
using System.ComponentModel;
using System.Windows;

namespace RalmeTec.ViewModel.MyTemplateViewModel
{
    /// <summary>
    /// The Copy &amp; Edit dialog of Template Management: the name of the copy, proposed as
    /// "My_&lt;name&gt;" with a number added while another template already has that name.
    /// </summary>
    public class CopyEditViewModel : INotifyPropertyChanged
    {
        private readonly TemplateFileViewModel _source;
        private readonly TemplateManagement _templateManagement;
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        public CopyEditViewModel(TemplateFileViewModel source, TemplateManagement templateManagement)
        {
            _source = source;
            _templateManagement = templateManagement;
            Name = LocalTemplateManager.GenerateCopyedTemplateName(source.TemplateFile, templateManagement.GetAllTemplateNames());
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name))); }
        }

        /// <summary>
        /// Writes the localized copy into My Templates under a new uid, lists it on the page and
        /// closes the dialog. An empty name is refused and the dialog stays open.
        /// </summary>
        public void Copy(Window owner)
        {
            string name = (Name ?? string.Empty).Trim();
            if (name.Length == 0)
            {
                MessageBox.Show(Properties.MessageBox.content_empty_template_name, OSOT.Common.CAction.StrError, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string path = LocalTemplateManager.Copy2MyTemplate(_source.TemplateFile.Path, name);
            _templateManagement.Copy2MyTemplate(_source, name, path);
            owner.Close();
        }
    }
}
