using Newtonsoft.Json;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// Which built-in Store apps are kept or removed: keep all, or remove all except the apps
    /// whose flag is set. Setting any value marks the part as chosen. JSON fills the fields, not
    /// the properties, so a record read back keeps the mark it was saved with.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BuildInApp
    {
        [JsonProperty(nameof(KeepAllBuildInApps))]
        private bool _keepAllBuildInApps;

        [JsonProperty(nameof(RemoveAllBuildInApps))]
        private bool _removeAllBuildInApps;

        [JsonProperty(nameof(Cortana))]
        private bool _cortana;

        [JsonProperty(nameof(AlarmsClock))]
        private bool _alarmsClock;

        [JsonProperty(nameof(ScreenSketch))]
        private bool _screenSketch;

        [JsonProperty(nameof(Camera))]
        private bool _camera;

        [JsonProperty(nameof(SoundRecorder))]
        private bool _soundRecorder;

        [JsonProperty(nameof(Calculator))]
        private bool _calculator;

        [JsonProperty(nameof(StickyNotes))]
        private bool _stickyNotes;

        [JsonProperty(nameof(MsPaint))]
        private bool _msPaint;

        [JsonProperty(nameof(WebExtensions))]
        private bool _webExtensions;

        [JsonProperty(nameof(Photos))]
        private bool _photos;

        [JsonProperty(nameof(MSTeams))]
        private bool _msTeams;

        [JsonProperty(nameof(Outlook))]
        private bool _outlook;

        public bool KeepAllBuildInApps { get => _keepAllBuildInApps; set => Set(ref _keepAllBuildInApps, value); }
        public bool RemoveAllBuildInApps { get => _removeAllBuildInApps; set => Set(ref _removeAllBuildInApps, value); }

        /// <summary>
        /// The apps below are kept when all others are removed.
        /// </summary>
        public bool Cortana { get => _cortana; set => Set(ref _cortana, value); }
        public bool AlarmsClock { get => _alarmsClock; set => Set(ref _alarmsClock, value); }
        public bool ScreenSketch { get => _screenSketch; set => Set(ref _screenSketch, value); }
        public bool Camera { get => _camera; set => Set(ref _camera, value); }
        public bool SoundRecorder { get => _soundRecorder; set => Set(ref _soundRecorder, value); }
        public bool Calculator { get => _calculator; set => Set(ref _calculator, value); }
        public bool StickyNotes { get => _stickyNotes; set => Set(ref _stickyNotes, value); }
        public bool MsPaint { get => _msPaint; set => Set(ref _msPaint, value); }
        public bool WebExtensions { get => _webExtensions; set => Set(ref _webExtensions, value); }
        public bool Photos { get => _photos; set => Set(ref _photos, value); }
        public bool MSTeams { get => _msTeams; set => Set(ref _msTeams, value); }
        public bool Outlook { get => _outlook; set => Set(ref _outlook, value); }

        /// <summary>
        /// Also settable: keeping Cortana search marks this part as chosen.
        /// </summary>
        [JsonProperty]
        public bool ValueUpdated { get; set; }

        private void Set(ref bool field, bool value)
        {
            field = value;
            ValueUpdated = true;
        }
    }
}
