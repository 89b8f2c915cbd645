namespace RalmeTec.Model
{
    /// <summary>
    /// One analysed step: its group (Entity), the recommended and the current state, and whether
    /// it should be optimized.
    /// </summary>
    public class AnalyzeCollectionModel
    {
        public string Entity { get; set; } = string.Empty;
        public int EntityIndex { get; set; }
        public string Step { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string UseCaseCategory { get; set; } = string.Empty;
        public string UseCaseLevel { get; set; } = string.Empty;
        public string OsReleaseId { get; set; } = string.Empty;
        public string OsEdition { get; set; } = string.Empty;

        /// <summary>The expected value of the step.</summary>
        public string RecommendedState { get; set; } = string.Empty;

        /// <summary>The value found on the machine.</summary>
        public string CurrentState { get; set; } = string.Empty;

        /// <summary>Empty when the step's condition is met, otherwise why not.</summary>
        public string MeetCondition { get; set; } = string.Empty;

        public int Errorcode { get; set; }
        public string Errorstring { get; set; } = string.Empty;
        public bool IsCollected { get; set; } = true;
        public bool IsShouldOptimize { get; set; }
        public bool Status { get; set; }
        public bool ValueChildIsChecked { get; set; } = true;

        /// <summary>The same value as RecommendedState.</summary>
        public string ExpectedValue => RecommendedState;

        /// <summary>The same value as CurrentState.</summary>
        public string ActualValue => CurrentState;
    }
}
