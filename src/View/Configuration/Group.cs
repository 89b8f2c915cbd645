using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// A group in the Template Management step tree. Id is the number the page also writes into
    /// the template xml as the group element's Id attribute; SubNodes holds its child groups and
    /// steps in document order.
    /// </summary>
    public class Group : INotifyPropertyChanged
    {
        private string _name;
        private bool _isExpanded;
        private bool _isSelected;
        private ObservableCollection<object> _subNodes = new ObservableCollection<object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }

        public Group Parent { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public ObservableCollection<object> SubNodes
        {
            get { return _subNodes; }
            set { _subNodes = value; OnPropertyChanged(nameof(SubNodes)); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
