using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using RalmeTec.BAL;
using RalmeTec.Common;

namespace RalmeTec.Model
{
    /// <summary>
    /// The Windows release ids an osReleaseId attribute selects, such as "2004+", "1809-2004" or
    /// either with exclusions ("1809+, !(1903, 1909)"), or a list of ids ("1909,2004"), as the
    /// release-version dialog edits them: every known release id, and the two lists an id is
    /// moved to or back from.
    /// </summary>
    public class ReleaseVersionSelectionModel
    {
        /// <summary>The release ids Windows 10 and later record (ReleaseId), oldest first.</summary>
        private static readonly string[] ReleaseIds = { "1507", "1511", "1607", "1703", "1709", "1803", "1809", "1903", "1909", "2004", "2009" };

        private const char TagSeparator = '\u0004';

        public ObservableCollection<ReleaseVersionInfo> AllReleaseVersionCollection { get; } = new ObservableCollection<ReleaseVersionInfo>();

        public ObservableCollection<ReleaseVersionInfo> IncludeReleaseVersionCollection { get; } = new ObservableCollection<ReleaseVersionInfo>();

        public ObservableCollection<ReleaseVersionInfo> ExcludeReleaseVersionCollection { get; } = new ObservableCollection<ReleaseVersionInfo>();

        /// <summary>The attribute's value as it was given, for a cancelled dialog.</summary>
        public string OriginalValue { get; }

        /// <summary>
        /// Throws CustomException when the value is neither a release-id rule OSFilterBAL reads
        /// nor a list of known release ids.
        /// </summary>
        public ReleaseVersionSelectionModel(XmlAttribute osReleaseId)
        {
            OriginalValue = osReleaseId?.Value ?? string.Empty;
            foreach (string id in ReleaseIds)
            {
                AllReleaseVersionCollection.Add(new ReleaseVersionInfo(id));
            }

            string value = OriginalValue.Trim();
            if (value.Length == 0)
            {
                return;
            }
            if (OSFilterBAL.ValidateAttributeSyntax(value))
            {
                foreach (ReleaseVersionInfo release in AllReleaseVersionCollection.ToList())
                {
                    if (OSFilterBAL.ValidateOSReleaseIdWithTargetConfiguration(value, int.Parse(release.ReleaseVersionId)))
                    {
                        MoveToIncludeList(release);
                    }
                }
                if (value.Contains("!"))
                {
                    foreach (int id in OSFilterBAL.GetExcludedReleaseIds(value.Split('!')[1]))
                    {
                        MoveToExcludeList(Find(id.ToString()));
                    }
                }
                return;
            }

            foreach (string id in value.Split(',').Select(id => id.Trim()))
            {
                ReleaseVersionInfo release = Find(id);
                if (release == null)
                {
                    throw new CustomException("\"" + OriginalValue + "\" is not a release version rule, such as \"1809+\", \"1809-2004\" or \"1809+, !(1903)\", nor a list of release versions.");
                }
                MoveToIncludeList(release);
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
            IncludeReleaseVersionCollection.Remove(release);
        }

        public void MoveToOSListFromExclude(ReleaseVersionInfo release)
        {
            ExcludeReleaseVersionCollection.Remove(release);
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
        /// The chosen release versions as one osReleaseId rule, given as the step editor's combo
        /// takes an entry: the rule and its caption, both the rule, separated by U+0004. The rule
        /// runs from the oldest to the newest included id, open ("1809+") when that is the newest
        /// known one; the excluded ids and the ids inside that range not included are excluded:
        /// "1809+, !(1903, 1909)". Nothing included gives an empty string.
        /// </summary>
        public string GetSelectedReleaseVersionList()
        {
            if (IncludeReleaseVersionCollection.Count == 0)
            {
                return string.Empty;
            }
            int first = AllReleaseVersionCollection.IndexOf(IncludeReleaseVersionCollection.First());
            int last = AllReleaseVersionCollection.IndexOf(IncludeReleaseVersionCollection.Last());
            string rule = AllReleaseVersionCollection[first].ReleaseVersionId
                          + (last == AllReleaseVersionCollection.Count - 1 ? "+" : "-" + AllReleaseVersionCollection[last].ReleaseVersionId);
            List<string> excluded = AllReleaseVersionCollection
                .Where((release, index) => ExcludeReleaseVersionCollection.Contains(release)
                                           || index > first && index < last && !IncludeReleaseVersionCollection.Contains(release))
                .Select(release => release.ReleaseVersionId).ToList();
            if (excluded.Count > 0)
            {
                rule += ", !(" + string.Join(", ", excluded) + ")";
            }
            return rule + TagSeparator + rule;
        }

        private ReleaseVersionInfo Find(string id)
        {
            return AllReleaseVersionCollection.FirstOrDefault(release => release.ReleaseVersionId == id);
        }

        /// <summary>
        /// Takes the release out of the other list and puts it in the target list, oldest first;
        /// no release given does nothing.
        /// </summary>
        private void Move(ReleaseVersionInfo release, ObservableCollection<ReleaseVersionInfo> from, ObservableCollection<ReleaseVersionInfo> to)
        {
            if (release == null || to.Contains(release))
            {
                return;
            }
            from.Remove(release);
            int position = AllReleaseVersionCollection.IndexOf(release);
            int index = 0;
            while (index < to.Count && AllReleaseVersionCollection.IndexOf(to[index]) < position)
            {
                index++;
            }
            to.Insert(index, release);
        }
    }
}
