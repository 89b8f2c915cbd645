using RalmeTec.View.Configuration;
using System.Linq;

namespace RalmeTec.ViewModel.TemplateManagementViewModel
{
    /// <summary>
    /// The step search of the Template Management tree, given the search text in lower case.
    /// </summary>
    public class SearchStepByNameFilter
    {
        private readonly string _lowerText;

        public SearchStepByNameFilter(string lowerText)
        {
            _lowerText = lowerText ?? string.Empty;
        }

        /// <summary>
        /// Everything passes an empty search. Otherwise a step passes when its name contains the
        /// text in any case, and a group when it holds such a step at any depth.
        /// </summary>
        public bool FilterStep(object item)
        {
            if (_lowerText.Length == 0)
            {
                return true;
            }
            if (item is Step step)
            {
                return step.Name != null && step.Name.ToLower().Contains(_lowerText);
            }
            if (item is Group group)
            {
                return group.SubNodes != null && group.SubNodes.Any(FilterStep);
            }
            return false;
        }
    }
}
