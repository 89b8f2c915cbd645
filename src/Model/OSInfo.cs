using System.ComponentModel;

namespace RalmeTec.Model
{
    /// <summary>
    /// An operating system a template can run on: its runOnOs id and display name. IsSelected
    /// ticks it in a list.
    /// </summary>
    public class OSInfo : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string OSId { get; set; }
        public string OsName { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected))); }
        }

        public OSInfo()
        {
        }

        public OSInfo(string osId, string osName)
        {
            OSId = osId;
            OsName = osName;
        }
    }
}
