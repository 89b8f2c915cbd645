using System;

namespace RalmeTec.Model
{
    /// <summary>
    /// One entry of the optimization history: an archived optimization or rollback.
    /// </summary>
    public class HistoryDetails
    {
        public string TemplateName { get; set; }
        public string Description { get; set; }
        public string MachineName { get; set; }
        public string OperationType { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsTemplateRollback { get; set; }
    }
}
