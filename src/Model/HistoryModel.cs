namespace RalmeTec.Model
{
    /// <summary>
    /// A row of the History page: one archived optimization or rollback, as text to show, and the
    /// archive file it was read from.
    /// </summary>
    public class HistoryModel
    {
        private bool _isRollbackEnabled;

        public string Date { get; set; }
        public string Time { get; set; }

        /// <summary>"Optimization" or "Rollback".</summary>
        public string Type { get; set; }

        public string MachineName { get; set; }
        public string Description { get; set; }

        /// <summary>The template's name, without the archive's timestamp.</summary>
        public string TemplateName { get; set; }

        /// <summary>The name of the archive file the row was read from, without folder and extension.</summary>
        public string ArchiveName { get; set; }

        /// <summary>
        /// Copied from HistoryDetails.IsTemplateRollback: true for an optimization that has been
        /// rolled back already, which the row template selector shows with its alternate template.
        /// </summary>
        public bool IsRollbackEnabled
        {
            get { return _isRollbackEnabled; }
            set { _isRollbackEnabled = value; }
        }
    }
}
