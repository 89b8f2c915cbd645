using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace RalmeTec.Model
{
    /// <summary>
    /// The operating systems a runOnOs attribute includes ("7601,10" or "*" for all) and excludes
    /// ("-7601"). AllOsCollection always lists every known OS; the include and exclude lists hold
    /// the chosen ones, each OS in at most one of them.
    /// </summary>
    public class OSSelectionModel
    {
        public ObservableCollection<OSInfo> AllOsCollection { get; } = new ObservableCollection<OSInfo>();
        public ObservableCollection<OSInfo> IncludeOSCollection { get; } = new ObservableCollection<OSInfo>();
        public ObservableCollection<OSInfo> ExcludeOSCollection { get; } = new ObservableCollection<OSInfo>();

        /// <summary>
        /// The attribute's value as given, for a cancelled selection.
        /// </summary>
        public string OriginalValue { get; }

        public OSSelectionModel(XmlAttribute runOnOs)
        {
            OriginalValue = runOnOs?.Value ?? string.Empty;
            string[] ids = OriginalValue.Split(',').Select(id => id.Trim()).ToArray();
            foreach (var os in Os.DicOS)
            {
                AllOsCollection.Add(new OSInfo(os.Key, os.Value));
                if (ids.Contains("*") || ids.Contains(os.Key))
                {
                    IncludeOSCollection.Add(new OSInfo(os.Key, os.Value));
                }
                else if (ids.Contains("-" + os.Key))
                {
                    ExcludeOSCollection.Add(new OSInfo(os.Key, os.Value));
                }
            }
        }

        public void MoveToIncludeList(OSInfo os)
        {
            Move(os, ExcludeOSCollection, IncludeOSCollection);
        }

        public void MoveToExcludeList(OSInfo os)
        {
            Move(os, IncludeOSCollection, ExcludeOSCollection);
        }

        public void MoveAllToIncludeList()
        {
            AllOsCollection.ToList().ForEach(MoveToIncludeList);
        }

        public void MoveAllToExcludeList()
        {
            AllOsCollection.ToList().ForEach(MoveToExcludeList);
        }

        public void MoveToOSListFromInclude(OSInfo os)
        {
            Remove(os, IncludeOSCollection);
        }

        public void MoveToOSListFromExclude(OSInfo os)
        {
            Remove(os, ExcludeOSCollection);
        }

        public void MoveAllToOSListFromInclude()
        {
            IncludeOSCollection.Clear();
        }

        public void MoveAllToOSListFromExclude()
        {
            ExcludeOSCollection.Clear();
        }

        /// <summary>
        /// The chosen OSes as entries "id\u0004+name" (included) and "-id\u0004-name" (excluded),
        /// joined by U+0002; the id part is the runOnOs token.
        /// </summary>
        public string GetSelectedOSList()
        {
            return string.Join("\u0002", IncludeOSCollection.Select(os => os.OSId + "\u0004+" + os.OsName)
                .Concat(ExcludeOSCollection.Select(os => "-" + os.OSId + "\u0004-" + os.OsName)));
        }

        private static void Move(OSInfo os, ObservableCollection<OSInfo> from, ObservableCollection<OSInfo> to)
        {
            if (os == null)
            {
                return;
            }
            Remove(os, from);
            if (!to.Any(item => item.OSId == os.OSId))
            {
                to.Add(new OSInfo(os.OSId, os.OsName));
            }
        }

        private static void Remove(OSInfo os, ObservableCollection<OSInfo> list)
        {
            OSInfo listed = os == null ? null : list.FirstOrDefault(item => item.OSId == os.OSId);
            if (listed != null)
            {
                list.Remove(listed);
            }
        }
    }
}
