using RalmeTec.LocalTemplate;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RalmeTec.ViewModel.TemplateManagementViewModel
{
    /// <summary>
    /// A template folder (built-in or My Templates) in the Template Management file tree. Setting
    /// TemplateDirectory lists its files in TemplateFiles.
    /// </summary>
    public class TemplateDirectoryViewModel : INotifyPropertyChanged
    {
        private TemplateDirectory _templateDirectory;
        private bool _isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<TemplateFileViewModel> TemplateFiles { get; } = new ObservableCollection<TemplateFileViewModel>();

        public TemplateDirectory TemplateDirectory
        {
            get { return _templateDirectory; }
            set
            {
                _templateDirectory = value;
                TemplateFiles.Clear();
                if (value != null)
                {
                    foreach (TemplateFile templateFile in value.TemplateFiles)
                    {
                        TemplateFiles.Add(new TemplateFileViewModel { TemplateFile = templateFile });
                    }
                }
                OnPropertyChanged(nameof(TemplateDirectory));
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
