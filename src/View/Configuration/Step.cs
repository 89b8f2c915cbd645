using System.ComponentModel;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// A step in the Template Management step tree. Id matches the step element's Id attribute in
    /// the page's template xml; IsChanged marks an edit not yet written back into that xml.
    /// </summary>
    public class Step : INotifyPropertyChanged
    {
        private string _name;
        private bool _isSelected;
        private bool _isCondition;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }

        public Group Parent { get; set; }

        public bool IsChanged { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        /// <summary>
        /// True when the step runs only under a condition.
        /// </summary>
        public bool IsCondition
        {
            get { return _isCondition; }
            set { _isCondition = value; OnPropertyChanged(nameof(IsCondition)); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
