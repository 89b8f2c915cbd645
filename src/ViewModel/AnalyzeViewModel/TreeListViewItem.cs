using System.Windows;
using System.Windows.Controls;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// A row of a TreeListView; its Level (0 for the top rows) indents the first column.
    /// </summary>
    public class TreeListViewItem : TreeViewItem
    {
        private int _level = -1;

        /// <summary>
        /// The number of rows above this one in the tree.
        /// </summary>
        public int Level
        {
            get
            {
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
