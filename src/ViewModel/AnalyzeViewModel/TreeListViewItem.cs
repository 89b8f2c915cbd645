using System.Windows;
using System.Windows.Controls;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// A row of a TreeListView. Level is 0 for a top-level row and one more for each row above it.
    /// </summary>
    public class TreeListViewItem : TreeViewItem
    {
        private int _level = -1;

        public int Level
        {
            get
            {
                // Worked out once, when first asked: the container is in the tree by then.
                if (_level == -1)
                {
                    TreeListViewItem parent = ItemsControl.ItemsControlFromItemContainer(this) as TreeListViewItem;
                    _level = parent != null ? parent.Level + 1 : 0;
                }
                return _level;
            }
        }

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
