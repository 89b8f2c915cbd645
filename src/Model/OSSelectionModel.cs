using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace RalmeTec.Model
{
    /// <summary>
    /// The operating systems a runOnOs attribute includes ("7601,10" or "*" for all).
    /// </summary>
    public class OSSelectionModel
    {
        public ObservableCollection<OSInfo> IncludeOSCollection { get; } = new ObservableCollection<OSInfo>();

        public OSSelectionModel(XmlAttribute runOnOs)
        {
            string[] ids = (runOnOs?.Value ?? string.Empty).Split(',').Select(id => id.Trim()).ToArray();
            foreach (var os in Os.DicOS.Where(os => ids.Contains("*") || ids.Contains(os.Key)))
            {
                IncludeOSCollection.Add(new OSInfo(os.Key, os.Value));
            }
        }
    }
}
