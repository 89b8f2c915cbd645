using Newtonsoft.Json;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// Whether Windows Update is turned off. Setting DisableWindowsUpdate marks it as chosen. JSON
    /// fills the field, not the property, so a record read back keeps the mark it was saved with.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class WindowsUpdate
    {
        [JsonProperty(nameof(DisableWindowsUpdate))]
        private bool _disableWindowsUpdate;

        public bool DisableWindowsUpdate
        {
            get => _disableWindowsUpdate;
            set
            {
                _disableWindowsUpdate = value;
                ValueUpdated = true;
            }
        }

        [JsonProperty]
        public bool ValueUpdated { get; private set; }

        /// <summary>
        /// "Disable" or "Enable" when DisableWindowsUpdate was chosen and previous did not choose
        /// the same; null otherwise.
        /// </summary>
        public string FindWindowsUpdateDiff(WindowsUpdate previous)
        {
            if (!ValueUpdated || (previous != null && previous.ValueUpdated && previous.DisableWindowsUpdate == DisableWindowsUpdate))
            {
                return null;
            }
            return DisableWindowsUpdate ? "Disable" : "Enable";
        }
    }
}
