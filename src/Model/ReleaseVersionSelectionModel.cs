using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace RalmeTec.Model
{
    /// <summary>
    /// The Windows release ids an osReleaseId attribute selects, such as "2004+", "1809-1909" or
    /// "1803+, !(1809,1903)": the ids of the range are included, those in "!(...)" excluded.
    /// </summary>
    public class ReleaseVersionSelectionModel
    {
        private static readonly string[] ReleaseIds = { "1507", "1511", "1607", "1703", "1709", "1803", "1809", "1903", "1909", "2004", "2009" };

        public ObservableCollection<ReleaseVersionInfo> AllReleaseVersionCollection { get; } = new ObservableCollection<ReleaseVersionInfo>();
        public ObservableCollection<ReleaseVersionInfo> IncludeReleaseVersionCollection { get; } = new ObservableCollection<ReleaseVersionInfo>();
        public ObservableCollection<ReleaseVersionInfo> ExcludeReleaseVersionCollection { get; } = new ObservableCollection<ReleaseVersionInfo>();

        public string OriginalValue { get; }

        public ReleaseVersionSelectionModel(XmlAttribute osReleaseId)
        {
            OriginalValue = osReleaseId?.Value ?? string.Empty;
            Match range = Regex.Match(OriginalValue, @"^\s*(\d{4})\s*(\+|-\s*(\d{4}))");
            string[] excluded = Regex.Match(OriginalValue, @"!\(([^)]*)\)").Groups[1].Value.Split(',').Select(id => id.Trim()).ToArray();
            foreach (string id in ReleaseIds)
            {
                AllReleaseVersionCollection.Add(new ReleaseVersionInfo(id));
                bool inRange = range.Success && string.CompareOrdinal(id, range.Groups[1].Value) >= 0
                    && (range.Groups[3].Success ? string.CompareOrdinal(id, range.Groups[3].Value) <= 0 : true);
                if (excluded.Contains(id))
                {
                    ExcludeReleaseVersionCollection.Add(new ReleaseVersionInfo(id));
                }
                else if (inRange)
                {
                    IncludeReleaseVersionCollection.Add(new ReleaseVersionInfo(id));
                }
            }
        }

        public void MoveToIncludeList(ReleaseVersionInfo release)
        {
            Move(release, ExcludeReleaseVersionCollection, IncludeReleaseVersionCollection);
        }

        public void MoveToExcludeList(ReleaseVersionInfo release)
        {
            Move(release, IncludeReleaseVersionCollection, ExcludeReleaseVersionCollection);
        }

        public void MoveAllToIncludeList()
        {
            AllReleaseVersionCollection.ToList().ForEach(MoveToIncludeList);
        }

        public void MoveAllToExcludeList()
        {
            AllReleaseVersionCollection.ToList().ForEach(MoveToExcludeList);
        }

        public void MoveToOSListFromInclude(ReleaseVersionInfo release)
        {
            Remove(release, IncludeReleaseVersionCollection);
        }

        public void MoveToOSListFromExclude(ReleaseVersionInfo release)
        {
            Remove(release, ExcludeReleaseVersionCollection);
        }

        public void MoveAllToOSListFromInclude()
        {
            IncludeReleaseVersionCollection.Clear();
        }

        public void MoveAllToOSListFromExclude()
        {
            ExcludeReleaseVersionCollection.Clear();
        }

        /// <summary>
        /// The chosen ids as entries "id\u0004+id" (included) and "-id\u0004-id" (excluded), joined
        /// by U+0002, as the OS selection gives its result.
        /// </summary>
        public string GetSelectedReleaseVersionList()
        {
            return string.Join("\u0002", IncludeReleaseVersionCollection.Select(r => r.ReleaseVersionId + "\u0004+" + r.ReleaseVersionId)
                .Concat(ExcludeReleaseVersionCollection.Select(r => "-" + r.ReleaseVersionId + "\u0004-" + r.ReleaseVersionId)));
        }

        private static void Move(ReleaseVersionInfo release, ObservableCollection<ReleaseVersionInfo> from, ObservableCollection<ReleaseVersionInfo> to)
        {
            if (release == null)
            {
                return;
            }
            Remove(release, from);
            if (!to.Any(item => item.ReleaseVersionId == release.ReleaseVersionId))
            {
                to.Add(new ReleaseVersionInfo(release.ReleaseVersionId));
            }
        }

        private static void Remove(ReleaseVersionInfo release, ObservableCollection<ReleaseVersionInfo> list)
        {
            ReleaseVersionInfo listed = release == null ? null : list.FirstOrDefault(item => item.ReleaseVersionId == release.ReleaseVersionId);
            if (listed != null)
            {
                list.Remove(listed);
            }
        }
    }
}
