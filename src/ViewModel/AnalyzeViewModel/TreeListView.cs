using System.Windows;
using System.Windows.Controls;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// A tree whose rows are laid out in the columns of a GridView: each item is a
    /// TreeListViewItem, which knows its depth for the indent of the first column.
    /// </summary>
    public class TreeListView : TreeView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }
}
