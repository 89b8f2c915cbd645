using Newtonsoft.Json;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// The visual effect profile (one of Balanced, BestPerformance and BestQuality) and whether
    /// hardware acceleration is turned off. Setting a profile flag marks the profile as chosen;
    /// setting DisableHardwareAcceleration marks hardware acceleration. JSON fills the fields, not
    /// the properties, so a record read back keeps the marks it was saved with.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class VisualEffect
    {
        [JsonProperty(nameof(Balanced))]
        private bool _balanced;

        [JsonProperty(nameof(BestPerformance))]
        private bool _bestPerformance;

        [JsonProperty(nameof(BestQuality))]
        private bool _bestQuality;

        [JsonProperty(nameof(DisableHardwareAcceleration))]
        private bool _disableHardwareAcceleration;

        public bool Balanced
        {
            get => _balanced;
            set
            {
                _balanced = value;
                VisualEffectUpdated = true;
            }
        }

        public bool BestPerformance
        {
            get => _bestPerformance;
            set
            {
                _bestPerformance = value;
                VisualEffectUpdated = true;
            }
        }

        public bool BestQuality
        {
            get => _bestQuality;
            set
            {
                _bestQuality = value;
                VisualEffectUpdated = true;
            }
        }

        public bool DisableHardwareAcceleration
        {
            get => _disableHardwareAcceleration;
            set
            {
                _disableHardwareAcceleration = value;
                HardwareAccelerationUpdated = true;
            }
        }

        [JsonProperty]
        public bool VisualEffectUpdated { get; private set; }

        [JsonProperty]
        public bool HardwareAccelerationUpdated { get; private set; }

        public bool ValueUpdated => VisualEffectUpdated || HardwareAccelerationUpdated;

        /// <summary>
        /// "BestPerformance", "Balanced" or "BestQuality" when a profile was chosen and previous
        /// did not choose the same one; null otherwise.
        /// </summary>
        public string FindVisualEffectDiff(VisualEffect previous)
        {
            string profile = GetProfile(this);
            if (profile == null || (previous != null && profile == GetProfile(previous)))
            {
                return null;
            }
            return profile;
        }

        /// <summary>
        /// "Disable" or "Enable" when hardware acceleration was chosen and previous did not choose
        /// the same; null otherwise.
        /// </summary>
        public string FindHardwareAccelerationDiff(VisualEffect previous)
        {
            if (!HardwareAccelerationUpdated ||
                (previous != null && previous.HardwareAccelerationUpdated && previous.DisableHardwareAcceleration == DisableHardwareAcceleration))
            {
                return null;
            }
            return DisableHardwareAcceleration ? "Disable" : "Enable";
        }

        /// <summary>
        /// The chosen profile, in the order the command line applies them; null when none was
        /// chosen.
        /// </summary>
        private static string GetProfile(VisualEffect visualEffect)
        {
            if (!visualEffect.VisualEffectUpdated)
            {
                return null;
            }
            if (visualEffect.BestPerformance)
            {
                return nameof(BestPerformance);
            }
            if (visualEffect.Balanced)
            {
                return nameof(Balanced);
            }
            return visualEffect.BestQuality ? nameof(BestQuality) : null;
        }
    }
}
