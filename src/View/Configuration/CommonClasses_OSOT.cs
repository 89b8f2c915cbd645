/*
 * Holds the data types for saving and reloading an optimization template selection, plus two WPF
 * helpers for the analysis view. A template is a named list of TemplateItem entries with common
 * options and supported OS entries. Each entry holds an entity, a step and a boolean selection.
 * The edited form keys its entries in a dictionary and keeps the selection as text, and
 * ConvertSelectionRecord turns either JSON shape back into the list form. TemplateSelector picks a
 * row template for each analysis result, and LevelToIndentConverter turns a tree level into a left
 * margin.
 */
namespace RalmeTec.View.Configuration
{ 
    using RalmeTec.Model;
    using RalmeTec.Properties;
    using RalmeTec.ViewModel;
    using AnalyzeViewModel = RalmeTec.ViewModel.AnalyzeViewModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using Newtonsoft.Json;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class TemplateItem
    {
        public string Entity { get; set; }
        public string Step { get; set; }
        public bool IsSelected { get; set; }

        public TemplateItem(string entity, string step, bool isSelected)
        {
            this.Entity = entity;
            this.Step = step;
            this.IsSelected = isSelected;
        }

        /// <summary>
        /// Serializes the three values as a flat JSON object with keys Entity, Step and IsSelected,
        /// with the selection as a JSON boolean; ItemIdentity writes the same keys but with the
        /// selection as a string.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(new Dictionary<string, object>()
            {
                { "Entity", Entity },
                { "Step", Step },
                { "IsSelected", IsSelected }
            });
        }
    }

    /// <summary>
    /// Object representing whole optimization record, Template saved to xml will be from this structure
    /// </summary>
    public class OptimizationRecord
    {
        /// <summary>
        /// This is a public field rather than a property, and Newtonsoft.Json still reads and
        /// writes it. The constructor starts it empty, and ConvertSelectionRecord relies on that to
        /// tell the two JSON shapes apart.
        /// </summary>
        public List<TemplateItem> TemplateItemList;
        public string TemplateName { get; set; }
        public AnalyzeViewModel.CommonOptionsModel CommonOptions { get; set; }
        public List<OSInfo> SupportedOsList { get; set; }

        public OptimizationRecord()
        {
            this.TemplateName = string.Empty;
            this.TemplateItemList = new List<TemplateItem>();
            this.SupportedOsList = new List<OSInfo>();
        }

        /// <summary>
        /// Reads a saved selection record in either form: an OptimizationRecord as it is exported,
        /// or an EditedOptimizationRecord, whose items are keyed and hold their selection as text.
        /// </summary>
        public static OptimizationRecord ConvertSelectionRecord(string json)
        {
            var record = JsonConvert.DeserializeObject<OptimizationRecord>(json);
            // JSON in the edited shape has no TemplateItemList, so the list keeps the empty one
            // the constructor made and the JSON is parsed a second time. A plain record saved with
            // no items also takes this path and comes back with the same name and options.
            if (record.TemplateItemList.Count > 0)
            {
                return record;
            }
            var edited = JsonConvert.DeserializeObject<EditedOptimizationRecord>(json);
            // Only the dictionary values are kept and their keys are dropped. Each text selection
            // goes through bool.Parse, so it must read True or False in any letter case.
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
    
    public class ItemIdentity
    {
        public string Entity { get; set; }
        public string Step { get; set; }
        public string IsSelected { get; set; }

        public ItemIdentity(string entity, string step, string isSelected)
        {
            this.Entity = entity;
            this.Step = step;
            this.IsSelected = isSelected;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(new Dictionary<string, string>()
            {
                { "Entity", Entity },
                { "Step", Step },
                { "IsSelected", IsSelected }
            });
        }
    }

    /// <summary>
    /// Object to hold edited session records later used to create an updated template xml
    /// </summary>
    public class EditedOptimizationRecord
    {
        /// <summary>
        /// ConvertSelectionRecord uses only the values of this dictionary, so nothing here depends
        /// on what the keys hold.
        /// </summary>
        public IDictionary<string, ItemIdentity> EditedItemDic;
        public string TemplateName { get; set; }
        public AnalyzeViewModel.CommonOptionsModel CommonOptions { get; set; }
        public List<OSInfo> SupportedOsList { get; set; }

        public EditedOptimizationRecord()
        {
            this.TemplateName = string.Empty;
            this.EditedItemDic = new Dictionary<string, ItemIdentity>();
            this.SupportedOsList = new List<OSInfo>();
        }
    }

    public class TemplateSelector : DataTemplateSelector
    {
        private DataTemplate _defaultTemplate;
        private DataTemplate _mandatoryTemplate;
        private DataTemplate _optionalTemplate;
        private DataTemplate _errorTemplate;
        private DataTemplate _recommendedTemplate;

        public DataTemplate DefaultTemplate
        {
            get { return _defaultTemplate; }
            set { _defaultTemplate = value; }
        }

        public DataTemplate MandatoryTemplate
        {
            get { return _mandatoryTemplate; }
            set { _mandatoryTemplate = value; }
        }

        public DataTemplate OptionalTemplate
        {
            get { return _optionalTemplate; }
            set { _optionalTemplate = value; }
        }

        public DataTemplate ErrorTemplate
        {
            get { return _errorTemplate; }
            set { _errorTemplate = value; }
        }

        public DataTemplate RecommendedTemplate
        {
            get { return _recommendedTemplate; }
            set { _recommendedTemplate = value; }
        }

        /// <summary>
        /// Results not yet collected get an empty template, and passing results get the default
        /// one. A failed result can match: its actual value equals the expected value, or contains
        /// a non-empty expected value, ignoring case. For a match, the category template is used
        /// only when the error code is COLLECTION_FAIL, and the default template otherwise. For
        /// example, expected "off" and actual "Turned OFF" counts as a match. A failed result that
        /// does not match uses its category template, where "default" is also accepted.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var o = item as AnalyzeCollectionModel;
            if (o == null)
            {
                return DefaultTemplate;
            }
            if (!o.IsCollected)
            {
                return new DataTemplate();
            }
            if (o.Status)
            {
                return DefaultTemplate;
            }
            else
            {
                if (o.ExpectedValue.ToLower().Equals(o.ActualValue.ToLower()) ||
                    !string.IsNullOrEmpty(o.ExpectedValue) && o.ActualValue.ToLower().Contains(o.ExpectedValue.ToLower()))
                {
                    if (Convert.ToInt32(OSOT.CollectorMechanism.CollectionErrorCodes.COLLECTION_FAIL) == o.Errorcode)
                    {
                        switch (o.Category.ToLower())
                        {
                            case "mandatory": return MandatoryTemplate;
                            case "recommended": return RecommendedTemplate;
                            case "optional": return OptionalTemplate;
                            case "error": return ErrorTemplate;
                        }
                    }
                    else
                    {
                        return DefaultTemplate;
                    }
                }
                else
                {
                    switch (o.Category.ToLower())
                    {
                        case "mandatory": return MandatoryTemplate;
                        case "recommended": return RecommendedTemplate;
                        case "optional": return OptionalTemplate;
                        case "error": return ErrorTemplate;
                        case "default": return DefaultTemplate;
                    }
                }
            }
            // Reached by any category outside the cases, including "default" on the
            // COLLECTION_FAIL path; the empty template shows nothing for that row.
            return new DataTemplate();
        }
    }

    public class LevelToIndentConverter : IValueConverter
    {
        private const double c_IndentSize = 19.0;

        /// <summary>
        /// The value must be a boxed int level. Each level adds 19 units of left margin, so level 2
        /// gives Thickness(38, 0, 0, 0).
        /// </summary>
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            return new Thickness((int)o * c_IndentSize, 0, 0, 0);
        }

        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a margin is never turned back into a level.
            throw new NotSupportedException();
        }
    }
}
