using _Logger;
using OSOT.Common;
using RalmeTec.BAL;
using RalmeTec.DAL;
using System;
using System.Windows;
using System.Windows.Forms;
using System.Xml;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for Update.xaml: turns Windows Update back on with the chosen deferrals,
    /// puts back the settings found before, and opens Windows Update in Settings.
    /// </summary>
    public partial class Update : System.Windows.Controls.Page
    {
        private readonly IWindowsUpdateBal _bal = new WindowsUpdateBal(new WindowsUpdateDal());

        public Update()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The current state is backed up before anything changes, the Office policy included, and
        /// only when no backup exists yet, so a restore returns to the settings found the first time.
        /// </summary>
        private void btnEnableWindowsUpdate_Click(object sender, RoutedEventArgs e)
        {
            Logger.SetExecutionContext("WindowsUpdate");
            try
            {
                XmlDocument stepXmlDoc = _bal.EnableWindowsUpdateConfig(DeferFeatureUpdates.IsChecked == true, DeferQualityUpdates.IsChecked == true);
                _bal.BackupWindowsUpdateRelatedStep(stepXmlDoc);
                _bal.UpdateOfficeUpdateConfig(SkipOfficeUpdates.IsChecked != true);
                _bal.AnalyzeAndExecuteStep(stepXmlDoc);
                System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_enable_wu_suc, CAction.StrInformation, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, CAction.StrError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            Logger.SetExecutionContext("WindowsUpdate");
            try
            {
                XmlDocument recoverXmlDoc = _bal.RecoverWindowsUpdateConfig();
                if (recoverXmlDoc == null)
                {
                    System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_not_found + " " + CAction.RecoverWindowsUpdateConfig, CAction.StrNotFound, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                _bal.AnalyzeAndExecuteStep(recoverXmlDoc);
                System.Windows.Forms.MessageBox.Show(Properties.MessageBox.content_restore_wu_suc, CAction.StrInformation, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, CAction.StrError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnRunWindowsUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _bal.OpenOsWindowsUpdateSetting();
            }
            catch (Exception ex)
            {
                Logger.Write(LogLevel.Error, ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, CAction.StrError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
