/*
 * Shows the results of the last optimization as a grouped tree and lets the user export them as an
 * HTML report. On the first load after an optimization, Page_Loaded reads the stored results from
 * application scope by key, persists them, builds the grouped rows and binds the tree. Each result
 * row has a hyperlink: a non-success row opens a popup with its error code and text, parsed from
 * the link's Tag, while SUCCESS and SKIPPED rows are drawn as plain text. The static
 * FlagIsFirstLoad is shared across page instances and decides whether a load rebuilds the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.Model.AnalyzeModel;
using OSOT.Common;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.MessageBox;
using GroupItem = RalmeTec.Model.AnalyzeModel.GroupItem;

namespace RalmeTec.View.Configuration
{
    public partial class Optimize : Page
    {
        /// <summary>
        /// One business-layer object serves this page for saving results, filling rows and writing
        /// the report.
        /// </summary>
        readonly OptimizeBAL _optimizeBal = new OptimizeBAL();
        
        /// <summary>
        /// Rebuilt by CreateGridViewColumn on each click of a failing result, and then set as the
        /// popup's child.
        /// </summary>
        private ListView _listError;

        /// <summary>
        /// The tree's item source; Page_Loaded takes it from application scope instead of creating
        /// it.
        /// </summary>
        private ObservableCollection<GroupItem> _optimizationCollection;

        public ObservableCollection<GroupItem> OptimizationCollection
        {
            get => _optimizationCollection;
            set => _optimizationCollection = value;
        }

        /// <summary>
        /// Static, so it is shared by every Optimize page in the process: once a page has loaded,
        /// later loads skip filling the tree, until the Analyze page sets it back for its next
        /// optimization.
        /// </summary>
        public static bool FlagIsFirstLoad = true;

        public Optimize()
        {
            InitializeComponent();
        }
        
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A WinForms dialog in a WPF page; the using block below disposes it after use.
                // FilterIndex 1 selects the only HTML filter.
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = "HTML files (*.html)|*.html";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.FileName = CAction.SuggestReportName();

                using (saveFileDialog)
                {
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The report is written from the same "OptimizeResult" document that
                        // Page_Loaded persisted, so exporting reflects the stored run.
                        XmlDocument optimizationResult = OptimizeBAL.GetPropertyInApplicationScope<XmlDocument>("OptimizeResult");
                        _optimizeBal.WriteReport(saveFileDialog.FileName, optimizationResult);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving file. " + ex.StackTrace);
            }
        }        

        private void CreateGridViewColumn()
        {
            // Builds a fresh two-column grid list for each popup. FindResource throws when
            // "winbrush" is missing, and that exception reaches the catch in Hyperlink_Click.
            _listError = new ListView();

            GridView gridWithColumn = new GridView();
            Style listViewStyle = new Style();
            listViewStyle.Setters.Add(new Setter(BackgroundProperty, this.FindResource("winbrush")));
            gridWithColumn.ColumnHeaderContainerStyle = listViewStyle;

            GridViewColumn gvcErrorCode = new GridViewColumn();
            // The column bindings are resolved by property name against ErrorData items.
            gvcErrorCode.DisplayMemberBinding = new Binding("ErrorCode");
            gvcErrorCode.Header = "Error Code";
            // The code column is fixed at 200; the text column takes its width from the content.
            gvcErrorCode.Width = 200;
            gridWithColumn.Columns.Add(gvcErrorCode);

            GridViewColumn gvcErrorString = new GridViewColumn();
            gvcErrorString.DisplayMemberBinding = new Binding("ErrorString");
            gvcErrorString.Header = "Error String";
            gridWithColumn.Columns.Add(gvcErrorString);            

            _listError.View = gridWithColumn;
        }
        
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink item = sender as Hyperlink;
                // FindName looks up the result text in the hyperlink's name scope, which is the
                // row of this link.
                TextBlock textBlockResult = item.FindName("txtResult") as TextBlock;
                if (textBlockResult == null)
                    return;

                // Successful rows open no popup. This check is case-sensitive, unlike
                // hp_MouseEnter, which upper-cases the text first.
                if (textBlockResult.Text.Equals(ResultValue.SUCCESS.ToString()))
                    return;

                CreateGridViewColumn();
                ConnectPopup = new Popup();
                ConnectPopup.Child = _listError;
                ConnectPopup.Height=65;
                // With StaysOpen false, the popup closes when the user clicks outside it.
                ConnectPopup.StaysOpen = false;
                _listError.ItemsSource = null;

                // The Tag holds "code|text" and is split at the first '|'. For example, "E1|Disk
                // full" gives the code "E1" and the text "Disk full", while "E1" alone gives that
                // code with CAction.StrNotFound. An empty Tag opens no popup, and a null Tag
                // throws into the catch below.
                string strErrorString = item.Tag.ToString().Trim();
                if (strErrorString != "")
                {
                    List<ErrorData> errors = new List<ErrorData>();
                    ErrorData errorData = new ErrorData();
                    int separatorIndex = strErrorString.IndexOf('|');

                    if (separatorIndex != -1)
                    {
                        errorData.ErrorCode = strErrorString.Substring(0, separatorIndex);
                        // The length is the rest of the string: for "E1|Disk full" (12 characters,
                        // separator at index 2) it is 12 - 3 = 9, which gives "Disk full".
                        errorData.ErrorString = strErrorString.Substring(separatorIndex + 1, strErrorString.Length - (separatorIndex + 1));
                    }
                    else
                    {
                        errorData.ErrorCode = strErrorString;
                        errorData.ErrorString = CAction.StrNotFound;
                    }

                    errors.Add(errorData);
                    _listError.ItemsSource = errors;

                    // Opens the popup at the mouse pointer, beside the link that was clicked.
                    ConnectPopup.Placement = PlacementMode.Mouse;
                    ConnectPopup.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, so the leave handler must clear it
            // or the resize cursor stays everywhere.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void OPTHyperlink_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink item = sender as Hyperlink;
                // MouseEnter is hooked as each link loads, so rows created later by the tree get
                // the same behaviour.
                item.MouseEnter += new MouseEventHandler(hp_MouseEnter);
                TextBlock textBlockResult = item.FindName("txtResult") as TextBlock;
                // SUCCESS and SKIPPED rows lose their link colour and underline so they read as
                // plain status text.
                if (textBlockResult.Text.Equals(ResultValue.SUCCESS.ToString()) || textBlockResult.Text.Equals(ResultValue.SKIPPED.ToString()))
                {
                    textBlockResult.Foreground = Brushes.Black;
                    item.TextDecorations = null;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void hp_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Hyperlink item = e.Source as Hyperlink;
                // The null-conditional operator and the null check skip sources that are not a
                // hyperlink with a txtResult in scope.
                TextBlock textBlockResult = item?.FindName("txtResult") as TextBlock;
                if (textBlockResult == null)
                    return;

                // Upper-casing makes the match case-insensitive, so "Success" matches as well.
                if (!textBlockResult.Text.ToUpper().Equals(ResultValue.SUCCESS.ToString()))
                    return;

                item.Cursor = System.Windows.Input.Cursors.Arrow;
                item.Foreground = Brushes.Black;
                // Detaching Click stops success rows from reacting to clicks; removing a handler
                // that is not attached does nothing.
                item.Click -= Hyperlink_Click;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void UIElement_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A wheel notch usually has a Delta of 120, so one notch forward moves the offset by
            // 120 / 3 = 40 pixels up; integer division drops any remainder.
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - e.Delta / 3);
        }

        /// <summary>
        /// Runs only on the first load after each optimization; it persists the result, turns the
        /// flat step results into grouped rows and binds the tree.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is cleared before the work, so a later load does not rebuild the tree
                // even if this attempt throws.
                if (FlagIsFirstLoad)
                {
                    FlagIsFirstLoad = false;
                    XmlDocument optimizationResult =OptimizeBAL.GetPropertyInApplicationScope<XmlDocument>("OptimizeResult");

                    _optimizationCollection = OptimizeBAL.GetPropertyInApplicationScope<ObservableCollection<GroupItem>>("OptimizationTreeListResult");
                    
                    Dictionary<string, StepItem> dicValue = OptimizeBAL.GetPropertyInApplicationScope<Dictionary<string,StepItem>>("OptimizationTreeListFlatResult");
                    List<GroupItem> flatGroupList = OptimizeBAL.GetPropertyInApplicationScope<List<GroupItem>>("FlatGroupList");

                    //	SaveOptimizationResult and get optimization result
                    if (!_optimizeBal.SaveOptimizationResult(optimizationResult))
                        System.Windows.Forms.MessageBox.Show("Optimization Result save failed!");

                    // The document is passed by ref, so the call can replace the local
                    // optimizationResult.
                    List<Model.OptimizeModel> listValue = _optimizeBal.FillOptimizeCollection(ref optimizationResult, dicValue);

                    _optimizeBal.FillGroupedItemTable(listValue, flatGroupList);


                    // Shows and expands the first group so the tree opens with content visible; an
                    // empty collection throws here and the catch reports it.
                    _optimizationCollection[0].IsVisibleInResult = _optimizationCollection[0].ExpandedInResult = true;
                    TreeListViewGrid.ItemsSource = _optimizationCollection;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }
        
    }

    /// <summary>
    /// The row type for the error popup; its property names match the column bindings in
    /// CreateGridViewColumn.
    /// </summary>
    public class ErrorData
    {
        public string ErrorCode { get; set; }
        public string ErrorString { get; set; }
    }
}
