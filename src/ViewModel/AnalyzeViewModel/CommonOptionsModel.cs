namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// The common options chosen for an optimization. Each part records which of its values were
    /// chosen (set through a property); a part read back from an optimization record keeps the
    /// marks it was saved with.
    /// </summary>
    public class CommonOptionsModel
    {
        /// <summary>
        /// When set, current-user registry changes are also made in the Default user's hive.
        /// </summary>
        public static bool SyncToDefaultUser { get; set; }

        public VisualEffect VisualEffect { get; set; }
        public Notification Notification { get; set; }
        public WindowsUpdate WindowsUpdate { get; set; }
        public OfficeUpdate OfficeUpdate { get; set; }
        public WindowsSearch WindowsSearch { get; set; }
        public BuildInApp BuildInApp { get; set; }
        public Background Background { get; set; }
        public Security Security { get; set; }

        /// <summary>
        /// Every part starts with nothing chosen, so callers can set values straight away.
        /// </summary>
        public CommonOptionsModel()
        {
            VisualEffect = new VisualEffect();
            Notification = new Notification();
            WindowsUpdate = new WindowsUpdate();
            OfficeUpdate = new OfficeUpdate();
            WindowsSearch = new WindowsSearch();
            BuildInApp = new BuildInApp();
            Background = new Background();
            Security = new Security();
        }
    }
}
