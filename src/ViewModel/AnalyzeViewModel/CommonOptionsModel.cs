namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// The common options chosen for an optimization.
    /// </summary>
    public class CommonOptionsModel
    {
        /// <summary>
        /// When set, current-user registry changes are also made in the Default user's hive.
        /// </summary>
        public static bool SyncToDefaultUser { get; set; }
    }
}
