using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace RalmeTec.Model
{
    /// <summary>
    /// The operating systems a runOnOs attribute includes and excludes ("7601,10", "-7601" or "*"
    /// for all), as the OS selection dialog edits them: every known OS, and the two lists an OS is
    /// moved to or back from. Ids the program does not know are left out.
    /// </summary>
    public class OSSelectionModel
    {
        /// <summary>The separator of the entries of the dialog's result.</summary>
        private const char EntrySeparator = '\u0002';

        /// <summary>The separator of an entry's runOnOs token and its caption.</summary>
        private const char TagSeparator = '\u0004';

        public ObservableCollection<OSInfo> AllOsCollection { get; } = new ObservableCollection<OSInfo>();

        public ObservableCollection<OSInfo> IncludeOSCollection { get; } = new ObservableCollection<OSInfo>();

        public ObservableCollection<OSInfo> ExcludeOSCollection { get; } = new ObservableCollection<OSInfo>();

        /// <summary>The attribute's value as it was given, for a cancelled dialog.</summary>
        public string OriginalValue { get; }

        public OSSelectionModel(XmlAttribute runOnOs)
        {
            OriginalValue = runOnOs?.Value ?? string.Empty;
            foreach (var os in Os.DicOS)
            {
                AllOsCollection.Add(new OSInfo(os.Key, os.Value));
            }

            foreach (string id in OriginalValue.Split(',').Select(id => id.Trim()))
            {
                if (id == "*")
                {
                    MoveAllToIncludeList();
                }
                else if (id.StartsWith("-"))
                {
                    MoveToExcludeList(AllOsCollection.FirstOrDefault(os => os.OSId == id.Substring(1)));
                }
                else
                {
                    MoveToIncludeList(AllOsCollection.FirstOrDefault(os => os.OSId == id));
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
            IncludeOSCollection.Remove(os);
        }

        public void MoveToOSListFromExclude(OSInfo os)
        {
            ExcludeOSCollection.Remove(os);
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
        /// The chosen OS filter as the step editor's combo takes it: entries separated by U+0002,
        /// each the runOnOs token and its caption separated by U+0004, for example "10\u0004+Windows
        /// 10\u0002-7601\u0004-Windows 7". Every OS included and none excluded gives "*"; nothing
        /// chosen gives an empty string.
        /// </summary>
        public string GetSelectedOSList()
        {
            var entries = IncludeOSCollection.Count == AllOsCollection.Count
                ? new List<string> { "*" + TagSeparator + "+ Any Operating System" }
                : IncludeOSCollection.Select(os => os.OSId + TagSeparator + "+" + os.OsName).ToList();
            entries.AddRange(ExcludeOSCollection.Select(os => "-" + os.OSId + TagSeparator + "-" + os.OsName));
            return string.Join(EntrySeparator.ToString(), entries);
        }

        /// <summary>
        /// Takes the OS out of the other list and puts it in the target list, in the order of
        /// AllOsCollection; no OS given does nothing.
        /// </summary>
        private void Move(OSInfo os, ObservableCollection<OSInfo> from, ObservableCollection<OSInfo> to)
        {
            if (os == null || to.Contains(os))
            {
                return;
            }
            from.Remove(os);
            int position = AllOsCollection.IndexOf(os);
            int index = 0;
            while (index < to.Count && AllOsCollection.IndexOf(to[index]) < position)
            {
                index++;
            }
            to.Insert(index, os);
        }
    }
}
