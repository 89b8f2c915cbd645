using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// Security features to turn off; Hvci is the exception and means turning HVCI on (the
    /// command line stores "-Firewall Disable" as Firewall = true but "-HVCI Enable" as
    /// Hvci = true). Setting a value marks that one as chosen. JSON fills the fields, not the
    /// properties, so a record read back keeps the marks it was saved with.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Security
    {
        [JsonProperty(nameof(Firewall))]
        private bool _firewall;

        [JsonProperty(nameof(Antivirus))]
        private bool _antivirus;

        [JsonProperty(nameof(SecurityCenter))]
        private bool _securityCenter;

        [JsonProperty(nameof(Smartscreen))]
        private bool _smartscreen;

        [JsonProperty(nameof(Hvci))]
        private bool _hvci;

        [JsonProperty(nameof(OneDrive))]
        private bool _oneDrive;

        [JsonProperty(nameof(DeviceEncryption))]
        private bool _deviceEncryption;

        [JsonProperty(nameof(Bitlocker))]
        private bool _bitlocker;

        /// <summary>
        /// The names of the values chosen.
        /// </summary>
        [JsonProperty("UpdatedSettings", NullValueHandling = NullValueHandling.Ignore)]
        private HashSet<string> _updatedSettings = new HashSet<string>();

        public bool Firewall { get => _firewall; set => Set(ref _firewall, value); }
        public bool Antivirus { get => _antivirus; set => Set(ref _antivirus, value); }
        public bool SecurityCenter { get => _securityCenter; set => Set(ref _securityCenter, value); }
        public bool Smartscreen { get => _smartscreen; set => Set(ref _smartscreen, value); }
        public bool Hvci { get => _hvci; set => Set(ref _hvci, value); }
        public bool OneDrive { get => _oneDrive; set => Set(ref _oneDrive, value); }
        public bool DeviceEncryption { get => _deviceEncryption; set => Set(ref _deviceEncryption, value); }
        public bool Bitlocker { get => _bitlocker; set => Set(ref _bitlocker, value); }

        public bool ValueUpdated => _updatedSettings.Count > 0;

        /// <summary>
        /// Each Find*Diff gives "Disable&lt;Name&gt;" or "Enable&lt;Name&gt;" (for example
        /// "DisableFirewall", "EnableHvci") when that value was chosen and previous did not choose
        /// the same; null otherwise.
        /// </summary>
        public string FindFirewallDiff(Security previous) => FindDiff(nameof(Firewall), Firewall, previous?.Firewall, previous);
        public string FindAntivirusDiff(Security previous) => FindDiff(nameof(Antivirus), Antivirus, previous?.Antivirus, previous);
        public string FindSecurityCenterDiff(Security previous) => FindDiff(nameof(SecurityCenter), SecurityCenter, previous?.SecurityCenter, previous);
        public string FindSmartscreenDiff(Security previous) => FindDiff(nameof(Smartscreen), Smartscreen, previous?.Smartscreen, previous);
        public string FindHvciDiff(Security previous) => FindDiff(nameof(Hvci), Hvci, previous?.Hvci, previous);

        private string FindDiff(string name, bool value, bool? previousValue, Security previous)
        {
            if (!_updatedSettings.Contains(name) || (previous != null && previous._updatedSettings.Contains(name) && previousValue == value))
            {
                return null;
            }
            bool turnOff = name == nameof(Hvci) ? !value : value;
            return (turnOff ? "Disable" : "Enable") + name;
        }

        private void Set(ref bool field, bool value, [CallerMemberName] string name = null)
        {
            field = value;
            _updatedSettings.Add(name);
        }
    }
}
