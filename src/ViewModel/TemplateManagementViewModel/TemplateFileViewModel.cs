using RalmeTec.LocalTemplate;
using System.ComponentModel;

namespace RalmeTec.ViewModel.TemplateManagementViewModel
{
    /// <summary>
    /// A template file in the Template Management file tree. Name is the file's template name;
    /// two view models are equal when their files are (same name and path), so a rebuilt list
    /// finds the previous selection again.
    /// </summary>
    public class TemplateFileViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public TemplateFile TemplateFile { get; set; } = new TemplateFile();

        public string Name
        {
            get { return TemplateFile.Name; }
            set { TemplateFile.Name = value; OnPropertyChanged(nameof(Name)); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public override bool Equals(object obj)
        {
            return obj is TemplateFileViewModel other && Equals(TemplateFile, other.TemplateFile);
        }

        public override int GetHashCode()
        {
            // The path, not the name, so a renamed template keeps its hash.
            return TemplateFile?.Path == null ? 0 : TemplateFile.Path.GetHashCode();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
