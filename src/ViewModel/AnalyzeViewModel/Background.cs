using System;
using Newtonsoft.Json;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// The desktop background: a solid colour ("#RRGGBB") or not, and whether users may change
    /// it. Setting AllowSolidBackground or ColorValue marks the solid background as chosen;
    /// setting AllowUserChangeBackground marks that one. Users may change the background unless
    /// told otherwise. JSON fills the fields, not the properties, so a record read back keeps the
    /// marks it was saved with.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Background
    {
        [JsonProperty(nameof(AllowSolidBackground))]
        private bool _allowSolidBackground;

        [JsonProperty(nameof(ColorValue))]
        private string _colorValue;

        [JsonProperty(nameof(AllowUserChangeBackground))]
        private bool _allowUserChangeBackground = true;

        public bool AllowSolidBackground
        {
            get => _allowSolidBackground;
            set
            {
                _allowSolidBackground = value;
                SolidBackgroundUpdated = true;
            }
        }

        public string ColorValue
        {
            get => _colorValue;
            set
            {
                _colorValue = value;
                SolidBackgroundUpdated = true;
            }
        }

        public bool AllowUserChangeBackground
        {
            get => _allowUserChangeBackground;
            set
            {
                _allowUserChangeBackground = value;
                UserChangeBackgroundUpdated = true;
            }
        }

        [JsonProperty]
        public bool SolidBackgroundUpdated { get; private set; }

        [JsonProperty]
        public bool UserChangeBackgroundUpdated { get; private set; }

        public bool ValueUpdated => SolidBackgroundUpdated || UserChangeBackgroundUpdated;

        /// <summary>
        /// "AllowSolidBackground" or "NotAllowSolidBackground" when the solid background was
        /// chosen and previous did not choose the same (for a solid background, the same colour
        /// too); null otherwise.
        /// </summary>
        public string FindSolidBackgroundDiff(Background previous)
        {
            if (!SolidBackgroundUpdated ||
                (previous != null && previous.SolidBackgroundUpdated && previous.AllowSolidBackground == AllowSolidBackground &&
                 (!AllowSolidBackground || string.Equals(previous.ColorValue, ColorValue, StringComparison.OrdinalIgnoreCase))))
            {
                return null;
            }
            return AllowSolidBackground ? "AllowSolidBackground" : "NotAllowSolidBackground";
        }

        /// <summary>
        /// "AllowUserChangeBackground" or "NotAllowUserChangeBackground" when that was chosen and
        /// previous did not choose the same; null otherwise.
        /// </summary>
        public string FindUserChangeBackgroundDiff(Background previous)
        {
            if (!UserChangeBackgroundUpdated ||
                (previous != null && previous.UserChangeBackgroundUpdated && previous.AllowUserChangeBackground == AllowUserChangeBackground))
            {
                return null;
            }
            return AllowUserChangeBackground ? "AllowUserChangeBackground" : "NotAllowUserChangeBackground";
        }
    }
}
