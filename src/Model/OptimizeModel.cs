namespace RalmeTec.Model
{
    /// <summary>
    /// One step of an optimization result: the analysed state and the optimization's outcome.
    /// </summary>
    public class OptimizeModel : AnalyzeCollectionModel
    {
        public string Result { get; set; }
        public string Opterrorcode { get; set; }
    }
}
