using System;
using System.Xml;
using System.Xml.Serialization;

namespace RalmeTec.Model.AnalyzeModel
{
    /// <summary>
    /// A template step as the optimization tree shows it, with its optimization result.
    /// </summary>
    [XmlRoot("step")]
    public class StepItem
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("defaultSelected")]
        public string DefaultSelected { get; set; }

        [XmlAnyElement("action")]
        public XmlElement Action { get; set; }

        [XmlIgnore]
        public bool IsChecked
        {
            get => !"false".Equals(DefaultSelected, StringComparison.OrdinalIgnoreCase);
            set => DefaultSelected = value ? "true" : "false";
        }

        /// <summary>A registry step that loads or unloads a hive.</summary>
        [XmlIgnore]
        public bool IsHiveStep => Action?["type"]?.InnerText == "Registry"
                                  && (Action["command"]?.InnerText == "LOAD" || Action["command"]?.InnerText == "UNLOAD");

        [XmlIgnore]
        public string Result { get; set; }

        [XmlIgnore]
        public string Opterrorcode { get; set; }

        [XmlIgnore]
        public bool IsVisibleInResult { get; set; }

        /// <summary>The analysis row of this step, once the template is analysed.</summary>
        [XmlIgnore]
        public AnalyzeCollectionModel Analysis { get; set; }
    }
}
