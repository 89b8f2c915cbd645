using System.Windows;
using System.Windows.Controls;

namespace RalmeTec.ViewModel.AnalyzeViewModel
{
    /// <summary>
    /// A tree whose rows are laid out in the columns of a GridView: each row's cells are drawn by
    /// the Columns' cell templates, as a ListView in grid view draws them.
    /// </summary>
    public class TreeListView : TreeView
    {
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            "Columns", typeof(GridViewColumnCollection), typeof(TreeListView), new PropertyMetadata(null));

        public TreeListView()
        {
            Columns = new GridViewColumnCollection();
        }

        /// <summary>
        /// The columns of every row, shared by the header and the rows at all levels.
        /// </summary>
        public GridViewColumnCollection Columns
        {
            get { return (GridViewColumnCollection)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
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
