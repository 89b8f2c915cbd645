using Newtonsoft.Json;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// Whether automatic updates of Office 2016 and later are turned off. Setting
    /// DisableOffice2016Update marks it as chosen. JSON fills the field, not the property, so a
    /// record read back keeps the mark it was saved with.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class OfficeUpdate
    {
        [JsonProperty(nameof(DisableOffice2016Update))]
        private bool _disableOffice2016Update;

        public bool DisableOffice2016Update
        {
            get => _disableOffice2016Update;
            set
            {
                _disableOffice2016Update = value;
                ValueUpdated = true;
            }
        }

        [JsonProperty]
        public bool ValueUpdated { get; private set; }

        /// <summary>
        /// "Disable" or "Enable" when DisableOffice2016Update was chosen and previous did not
        /// choose the same; null otherwise.
        /// </summary>
        public string FindOfficeUpdateDiff(OfficeUpdate previous)
        {
            if (!ValueUpdated || (previous != null && previous.ValueUpdated && previous.DisableOffice2016Update == DisableOffice2016Update))
            {
                return null;
            }
            return DisableOffice2016Update ? "Disable" : "Enable";
        }
    }
}
