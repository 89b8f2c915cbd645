/*
 * Runs the finalize step of a WPF wizard page. On load it checks for LGPO.exe and for the tool
 * named by FinalizeBal.Sdelete, and it disables and clears the matching checkbox when a tool is
 * missing. On the button click it confirms that at least one option is selected and checks the
 * external tools again. It then builds a step XML document from FinalizeModel, removes unselected
 * steps and runs them through the business layer if their conditions pass. FinalizeModel is the
 * page's DataContext and is the object the click handler reads the user's choices from.
 */
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.Model;
using _Logger;
using RalmeTec.Properties;
using OSOT.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for Finalize.xaml
    /// </summary>
    public partial class Finalize : System.Windows.Controls.Page
    {
        public FinalizeModel FinalizeModel { get; set; }
        /// <summary>
        /// One business-layer instance per page, used for every file check, step build and run.
        /// </summary>
        private IFinalizeBal _bal = new FinalizeBal();

        public Finalize()
        {
            InitializeComponent();
            FinalizeModel = new FinalizeModel();
            this.DataContext = FinalizeModel;
        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            bool lgpoExists = _bal.CheckFileInCurrentDirOrSystem32("LGPO.exe");
            this.LGPO_Checkbox.IsEnabled = lgpoExists;
            this.LGPOPrompt.Visibility = lgpoExists ? Visibility.Collapsed : Visibility.Visible;
            // Clearing the checkbox as well as disabling it stops a missing tool from staying
            // selected while the user can no longer untick it.
            if (!lgpoExists)
            {
                this.LGPO_Checkbox.IsChecked = false;
            }

            bool sDeleteExists = _bal.CheckFileInCurrentDirOrSystem32(FinalizeBal.Sdelete);
            this.Sdelete_Checkbox.IsEnabled = sDeleteExists;
            this.SdeletePrompt.Visibility = sDeleteExists ? Visibility.Collapsed : Visibility.Visible;
            if (!sDeleteExists)
            {
                this.Sdelete_Checkbox.IsChecked = false;
            }
        }

        private void btnFinalize_Click(object sender, RoutedEventArgs e)
        {
            Logger.SetExecutionContext("Finalize");
            try
            {
                // The empty branch lets a valid selection fall through. With nothing selected, an
                // OK-only message box is shown, and the handler returns when it reports OK.
                if (!_bal.NoOptionSelected(FinalizeModel))
                {
                    //if user select option, continue to furthe validation and action
                }
                else
                {
                    //not select any option, prompt a message and return
                    DialogResult result = System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_finalize_not_select_option, CAction.StrInformation, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    if (DialogResult.OK == result)
                    {
                        return;
                    }
                }

                // The tools are checked again at click time because the load-time result may be
                // stale. If a selected tool is missing, the user is warned and nothing runs.
                if (!CheckExternalExeDependency())
                {
                    return;
                }

                // The order matters: steps are built from the model, unselected ones are stripped
                // from the same document, and only then are the remaining conditions evaluated. If
                // AnalyzeStepCondition returns false, nothing runs and no message appears.
                XmlDocument stepXmlDoc = _bal.UpdateFinalizeStep(FinalizeModel);
                _bal.RemoveUnselectedStep(stepXmlDoc);

                if (_bal.AnalyzeStepCondition(stepXmlDoc))
                {
                    if (FinalizeModel.DiskCleanUp)
                    {
                        // Whatever TerminateProcessByName returns is started before DoFinalize, so
                        // Disk Cleanup is launched ahead of the other steps.
                        var si = CommonHelper.TerminateProcessByName("cleanmgr");
                        si.Start();
                    }

                    _bal.DoFinalize(stepXmlDoc);
                    System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_finalize_finish_p1 + " \n" +
                        Properties.MessageBox.content_finalize_finish_p2 + " \n" +
                        Properties.MessageBox.content_finalize_finish_p3 + " \n" +
                        Properties.MessageBox.content_finalize_finish_p4, CAction.StrInformation, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the log, and the user sees no error dialog.
                Logger.Write(Properties.MessageBox.content_finalize_fail + " " + ex.Message + " \r\n " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns false once the user acknowledges a warning about a selected but missing tool.
        /// LGPO is checked first, so if both tools are missing only the LGPO warning is shown. If a
        /// dialog result is not OK, checking continues, and the method can still return true.
        /// </summary>
        private bool CheckExternalExeDependency()
        {
            //check LGPO
            if (!_bal.CheckFileInCurrentDirOrSystem32("LGPO.exe") && FinalizeModel.LGPO)
            {
                DialogResult result = System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_finalize_lgpo, CAction.StrInformation);
                if (DialogResult.OK == result)
                {
                    return false;
                }
            }

            //check sysinternal case
            if (!_bal.CheckFileInCurrentDirOrSystem32(FinalizeBal.Sdelete) && FinalizeModel.Sdelete)
            {
                string sDeleteName = FinalizeBal.Sdelete;
                DialogResult result = System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_finalize_sdelete_1 + " " + sDeleteName + " " + Properties.MessageBox.content_finalize_sdelete_2, CAction.StrInformation, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                if (DialogResult.OK == result)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
