/*
 * Dialog that lets the user move release versions from an all-versions list into either an include
 * list or an exclude list. Its view model is built from an XmlAttribute. Selection handlers enable
 * the add buttons when the left list changes selection and the remove buttons when a right list
 * does. They also set the include/exclude radio buttons, so each move targets the list in use.
 * ReleaseVersionSelectionModel performs the moves, and any exception closes the window as a
 * cancel. Callers call ShowDialog for the WindowAction and then GetResult for the string to store.
 */
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for ReleaseVersionSelection.xaml
    /// </summary>
    public partial class ReleaseVersionSelection : Window
    {
        /// <summary>
        /// A window closed without a button click, for example from its title bar, counts as a
        /// cancel.
        /// </summary>
        public enum WindowAction { OSSELECTION_OK = 1, OSSELECTION_CANCEL = 2 };
        /// <summary>
        /// Set only by the XmlAttribute constructor.
        /// </summary>
        private ReleaseVersionSelectionModel viewModel;
        /// <summary>
        /// Only btnOk_Click sets OK. Error handlers and the cancel button reset this to cancel, and
        /// every other close leaves it unchanged.
        /// </summary>
        private WindowAction _userAction = WindowAction.OSSELECTION_CANCEL;

        public ReleaseVersionSelection()
        {
            InitializeComponent();
        }

        public ReleaseVersionSelection(XmlAttribute runOnReleaseVerAttribute)
        {
            InitializeComponent();

            viewModel = new ReleaseVersionSelectionModel(runOnReleaseVerAttribute);
            this.DataContext = viewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the first item raises lstAllOS_SelectionChanged, so the add buttons start
            // enabled.
            lstAllOS.SelectedIndex = 0;
        }

        private void lstAllOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection on the left enables both radio buttons, so the user picks which list to
            // add to.
            rbExclude.IsEnabled = true;
            rbInclude.IsEnabled = true;
            btnAddLHS.IsEnabled = true;
            btnAddAllLHS.IsEnabled = true;

            btnRemoveRHS.IsEnabled = false;
            btnRemoveAllRHS.IsEnabled = false;
        }

        private void lstIncludeOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            rbInclude.IsEnabled = true;
            // Locking the radio to Include means btnRemoveRHS_Click reads the include list for the
            // item to remove.
            rbInclude.IsChecked = true;
            rbExclude.IsEnabled = false;
            btnAddLHS.IsEnabled = false;
            btnAddAllLHS.IsEnabled = false;

            btnRemoveRHS.IsEnabled = true;
            btnRemoveAllRHS.IsEnabled = true;
        }

        private void lstExcludeOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            rbExclude.IsEnabled = true;
            // Locking the radio to Exclude means the remove handlers act on the exclude list.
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
                // When neither radio button is checked, GetValueOrDefault yields false and the
                // item goes to the exclude list.
                if (rbInclude.IsChecked.GetValueOrDefault())
                {
                    viewModel.MoveToIncludeList(lstAllOS.SelectedItem as ReleaseVersionInfo);
                }
                else
                {
                    viewModel.MoveToExcludeList(lstAllOS.SelectedItem as ReleaseVersionInfo);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to perform the required action. Please try again.");
                // Marking the session as cancelled makes GetResult return the original value,
                // discarding all moves made so far.
                _userAction = WindowAction.OSSELECTION_CANCEL;
                this.Close();
            }
        }

        private void btnAddAllLHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbInclude.IsChecked.GetValueOrDefault())
                {
                    viewModel.MoveAllToIncludeList();
                }
                else
                {
                    viewModel.MoveAllToExcludeList();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                this.Close();
            }
        }

        private void btnRemoveRHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Relies on the radio state set by the right-list selection handlers to choose
                // which list to remove from.
                if (rbInclude.IsChecked.GetValueOrDefault())
                {
                    viewModel.MoveToOSListFromInclude(lstIncludeOS.SelectedItem as ReleaseVersionInfo);
                }
                else
                {
                    viewModel.MoveToOSListFromExclude(lstExcludeOS.SelectedItem as ReleaseVersionInfo);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                this.Close();
            }
        }

        private void btnRemoveAllRHS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbInclude.IsChecked.GetValueOrDefault())
                {
                    viewModel.MoveAllToOSListFromInclude();
                }
                else
                {
                    viewModel.MoveAllToOSListFromExclude();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to perform the required action. Please try again.");
                _userAction = WindowAction.OSSELECTION_CANCEL;
                this.Close();
            }
        }

        /// <summary>
        /// This hides Window.ShowDialog rather than overriding it, so only a reference typed as
        /// ReleaseVersionSelection gets the WindowAction result. It blocks until Close, then
        /// reports the action recorded by the button handlers.
        /// </summary>
        public WindowAction ShowDialog()
        {
            base.ShowDialog();
            return _userAction;
        }

        /// <summary>
        /// Returns the original value unless the window was closed with OK.
        /// </summary>
        public string GetResult()
        {
            if (_userAction == WindowAction.OSSELECTION_CANCEL)
            {
                return viewModel.OriginalValue;
            }

            // The view model's list string is built only on this OK path.
            return viewModel.GetSelectedReleaseVersionList();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The action is set before Close so that ShowDialog returns OK once the dialog
            // unblocks.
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
