using Newtonsoft.Json;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// Whether Cortana search is kept and whether the taskbar shows search as an icon instead of
    /// an input box. Setting either value marks that one as chosen. JSON fills the fields, not the
    /// properties, so a record read back keeps the marks it was saved with.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class WindowsSearch
    {
        [JsonProperty(nameof(KeepCortanaSearch))]
        private bool _keepCortanaSearch;

        [JsonProperty(nameof(SearchBoxAsIcon))]
        private bool _searchBoxAsIcon;

        public bool KeepCortanaSearch
        {
            get => _keepCortanaSearch;
            set
            {
                _keepCortanaSearch = value;
                CortanaUpdated = true;
            }
        }

        public bool SearchBoxAsIcon
        {
            get => _searchBoxAsIcon;
            set
            {
                _searchBoxAsIcon = value;
                SearchBoxInTaskbarUpdated = true;
            }
        }

        [JsonProperty]
        public bool CortanaUpdated { get; private set; }

        [JsonProperty]
        public bool SearchBoxInTaskbarUpdated { get; private set; }

        public bool ValueUpdated => CortanaUpdated || SearchBoxInTaskbarUpdated;

        /// <summary>
        /// "KeepCortanaSearch" or "DisableCortanaSearch" when Cortana search was chosen and
        /// previous did not choose the same; null otherwise.
        /// </summary>
        public string FindCortanaSearchDiff(WindowsSearch previous)
        {
            if (!CortanaUpdated || (previous != null && previous.CortanaUpdated && previous.KeepCortanaSearch == KeepCortanaSearch))
            {
                return null;
            }
            return KeepCortanaSearch ? "KeepCortanaSearch" : "DisableCortanaSearch";
        }

        /// <summary>
        /// "SearchBoxAsIcon" or "SearchBoxAsInputBox" when the taskbar search form was chosen and
        /// previous did not choose the same; null otherwise.
        /// </summary>
        public string FindSearchBoxAsIconDiff(WindowsSearch previous)
        {
            if (!SearchBoxInTaskbarUpdated ||
                (previous != null && previous.SearchBoxInTaskbarUpdated && previous.SearchBoxAsIcon == SearchBoxAsIcon))
            {
                return null;
            }
            return SearchBoxAsIcon ? "SearchBoxAsIcon" : "SearchBoxAsInputBox";
        }
    }
}
