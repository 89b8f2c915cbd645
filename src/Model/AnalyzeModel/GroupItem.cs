using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace RalmeTec.Model.AnalyzeModel
{
    /// <summary>
    /// A template group as the optimization tree shows it, read from a &lt;group&gt; element.
    /// </summary>
    [XmlRoot("group")]
    public class GroupItem
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("group")]
        public List<GroupItem> SubGroups { get; set; } = new List<GroupItem>();

        [XmlElement("step")]
        public List<StepItem> Steps { get; set; } = new List<StepItem>();

        /// <summary>True when every step below is selected, false when none is, null otherwise.</summary>
        [XmlIgnore]
        public bool? IsChecked { get; set; }

        [XmlIgnore]
        public bool IsVisibleInResult { get; set; }

        [XmlIgnore]
        public bool ExpandedInResult { get; set; }

        /// <summary>The subgroups, then the steps: the rows below this group in the tree.</summary>
        [XmlIgnore]
        public IEnumerable<object> Children => SubGroups.Cast<object>().Concat(Steps);

        /// <summary>
        /// Drops the steps that only load or unload a registry hive for editing, in the whole
        /// tree: the analysis gives them no row.
        /// </summary>
        public static void ExcludeStepByStepType(GroupItem group)
        {
            group.Steps.RemoveAll(step => step.IsHiveStep);
            group.SubGroups.ForEach(ExcludeStepByStepType);
        }

        public static void InitGroupSelection(GroupItem group)
        {
            group.SubGroups.ForEach(InitGroupSelection);
            var states = group.Steps.Select(step => (bool?)step.IsChecked).Concat(group.SubGroups.Select(sub => sub.IsChecked)).Distinct().ToList();
            group.IsChecked = states.Count == 1 ? states[0] : null;
        }

        /// <summary>
        /// Adds the group and every group below it to groups, and their steps to steps, keyed by
        /// group name and step name joined, as the analysis rows and the optimization results
        /// name a step.
        /// </summary>
        public static void Flatten(GroupItem group, List<GroupItem> groups, Dictionary<string, StepItem> steps)
        {
            groups.Add(group);
            group.Steps.ForEach(step => steps[group.Name + step.Name] = step);
            group.SubGroups.ForEach(sub => Flatten(sub, groups, steps));
        }
    }
}
