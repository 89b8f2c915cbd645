using System.Linq;
using Newtonsoft.Json;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// The Analyze page.
    /// </summary>
    public partial class Configuration
    {
        /// <summary>
        /// Set by Template Management when a template was added, saved, imported or deleted, so
        /// the template list is read again.
        /// </summary>
        public static bool FlagNewTemplateAdd { get; set; }

        /// <summary>
        /// Reads a selection record saved in the other form, an EditedOptimizationRecord whose
        /// items are keyed and hold their selection as text, as an OptimizationRecord.
        /// </summary>
        public static OptimizationRecord ConvertSelectionRecord(string json)
        {
            var edited = JsonConvert.DeserializeObject<EditedOptimizationRecord>(json);
            return new OptimizationRecord
            {
                TemplateName = edited.TemplateName,
                CommonOptions = edited.CommonOptions,
                SupportedOsList = edited.SupportedOsList,
                TemplateItemList = edited.EditedItemDic.Values
                    .Select(item => new TemplateItem(item.Entity, item.Step, bool.Parse(item.IsSelected))).ToList()
            };
        }
    }
}
