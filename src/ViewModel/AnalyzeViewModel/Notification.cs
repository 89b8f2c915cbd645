using Newtonsoft.Json;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// Whether Windows notifications are turned off. Setting Disable marks it as chosen. JSON
    /// fills the field, not the property, so a record read back keeps the mark it was saved with.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Notification
    {
        [JsonProperty(nameof(Disable))]
        private bool _disable;

        public bool Disable
        {
            get => _disable;
            set
            {
                _disable = value;
                ValueUpdated = true;
            }
        }

        [JsonProperty]
        public bool ValueUpdated { get; private set; }

        /// <summary>
        /// "Disable" or "Enable" when Disable was chosen and previous did not choose the same;
        /// null otherwise.
        /// </summary>
        public string FindNotificationDiff(Notification previous)
        {
            if (!ValueUpdated || (previous != null && previous.ValueUpdated && previous.Disable == Disable))
            {
                return null;
            }
            return Disable ? "Disable" : "Enable";
        }
    }
}
