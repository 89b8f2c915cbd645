/*
 * Edits which operating systems a setting runs on, using three lists: every known OS on the left,
 * and the include and exclude lists on the right. The view model is built from the given
 * XmlAttribute and bound as DataContext. The selection handlers switch the radio buttons and the
 * add and remove buttons so that each button acts on the right list. A caller first calls
 * ShowDialog, which reports OK or cancel, and then calls GetResult to get either the edited
 * selection or the original value.
 */
using System.Windows;
using RalmeTec.Model;
using System;
using System.Windows.Controls;
using System.Xml;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for OSSelection.xaml
    /// </summary>
    public partial class OSSelection : Window
    {
        /// <summary>
        /// A window closed without OK, Cancel or an error, for example via the title bar, counts
        /// as a cancel.
        /// </summary>
        public enum WindowAction
        {
            OSSELECTION_OK = 1,
            OSSELECTION_CANCEL = 2
        }

        /// <summary>
        /// Stays null with the parameterless constructor; only the XmlAttribute constructor creates
        /// it, and the move handlers and GetResult read it.
        /// </summary>
        private OSSelectionModel viewModel = null;
        /// <summary>
        /// Only btnOk_Click sets OK; the Cancel button and the error paths set cancel again, so any
        /// other way of closing keeps this default.
        /// </summary>
        private WindowAction _userAction = WindowAction.OSSELECTION_CANCEL;
        
        public OSSelection()
        {
            InitializeComponent();
        }

        public OSSelection(XmlAttribute runOnOsAttribute)
        {
            InitializeComponent();
            viewModel = new OSSelectionModel(runOnOsAttribute);
            // Binding the model lets the XAML lists show its collections, so moves made through
            // the model appear without further code here.
            DataContext = viewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the first item raises lstAllOS_SelectionChanged when the list has items,
            // which sets the buttons to their add state on open.
            lstAllOS.SelectedIndex = 0;
        }

        private void lstAllOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection on the left can go to either list, so both radio buttons are enabled;
            // remove is disabled because it acts only on the right-hand lists.
            rbExclude.IsEnabled = true;
            rbInclude.IsEnabled = true;
            btnAddLHS.IsEnabled = true;
            btnAddAllLHS.IsEnabled = true;
            btnRemoveRHS.IsEnabled = false;
            btnRemoveAllRHS.IsEnabled = false;
        }

        private void lstIncludeOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Checking Include makes the remove handlers, which read this radio button, take items
            // out of the include list; Exclude is disabled so the radio cannot point at the other
            // list while this selection is active.
            rbInclude.IsEnabled = true;
            rbInclude.IsChecked = true;

            rbExclude.IsEnabled = false;
            btnAddLHS.IsEnabled = false;
            btnAddAllLHS.IsEnabled = false;
            btnRemoveRHS.IsEnabled = true;
            btnRemoveAllRHS.IsEnabled = true;
        }

        private void lstExcludeOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirrors the include case: Exclude is checked so a remove acts on the exclude list,
            // and Include is locked.
            rbExclude.IsEnabled = true;
            rbExclude.IsChecked = true;

            rbInclude.IsEnabled = false;
            btnAddLHS.IsEnabled = false;
            btnAddAllLHS.IsEnabled = false;
            btnRemoveRHS.IsEnabled = true;
            btnRemoveAllRHS.IsEnabled = true;
        }

        private void btnAddLHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The radio button chooses the target list; GetValueOrDefault treats an unset
                // radio as false, so the item goes to the exclude list. The as cast passes null
                // when the selection is not an OSInfo.
                if (rbInclude.IsChecked.GetValueOrDefault())
                    viewModel.MoveToIncludeList(lstAllOS.SelectedItem as OSInfo);
                else
                    viewModel.MoveToExcludeList(lstAllOS.SelectedItem as OSInfo);
            }
            catch (Exception)
            {
                // Any failure inside the model ends the dialog as a cancel, so GetResult returns
                // the original value rather than a half-edited one.
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                Close();
            }
        }

        private void btnAddAllLHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbInclude.IsChecked.GetValueOrDefault())
                    viewModel.MoveAllToIncludeList();
                else
                    viewModel.MoveAllToExcludeList();
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                Close();
            }
        }

        private void btnRemoveRHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selection handlers keep this radio button matched to the list whose item was
                // last selected, so the remove uses that list's selection.
                if (rbInclude.IsChecked.GetValueOrDefault())
                    viewModel.MoveToOSListFromInclude(lstIncludeOS.SelectedItem as OSInfo);
                else
                    viewModel.MoveToOSListFromExclude(lstExcludeOS.SelectedItem as OSInfo);
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                Close();
            }
        }

        private void btnRemoveAllRHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbInclude.IsChecked.GetValueOrDefault())
                    viewModel.MoveAllToOSListFromInclude();
                else
                    viewModel.MoveAllToOSListFromExclude();
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                Close();
            }
        }

        /// <summary>
        /// Declared without override, so it hides Window.ShowDialog: callers that hold an
        /// OSSelection reference get the WindowAction, while callers that hold a Window reference
        /// still get bool?.
        /// </summary>
        public WindowAction ShowDialog()
        {
            base.ShowDialog();
            return _userAction;
        }

        /// <summary>
        /// Only OK returns the edited selection; any other close returns the original value.
        /// </summary>
        public string GetResult()
        {
            if (_userAction == WindowAction.OSSELECTION_CANCEL)
            {
                return viewModel.OriginalValue;
            }
            else
            {
                return viewModel.GetSelectedOSList();
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            _userAction = WindowAction.OSSELECTION_OK;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _userAction = WindowAction.OSSELECTION_CANCEL;
            Close();
        }
    }
}
