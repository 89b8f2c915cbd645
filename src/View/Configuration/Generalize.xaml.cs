/*
 * Drives the generalize page. The constructor loads a built-in answer file XML and adjusts it for
 * the running OS. The page then merges AnswerFileCfg, plus the admin password read straight from
 * the password box, into that same document before previewing or generalizing. The preview window
 * receives the same XmlDocument object, so anything it loads into it remains there when
 * GeneralizeBtn_Click merges the settings again. A TextBox preview, kept in sync through
 * TextChanged, can stand in for the PasswordBox, and LostFocus handlers show validation hints.
 */
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.DAL;
using RalmeTec.ViewModel.GeneralizeModel;
using _Logger;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using MessageBox = System.Windows.MessageBox;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for Generalize.xaml
    /// </summary>
    public partial class Generalize : System.Windows.Controls.Page
    {
        public AnswerFileSetting AnswerFileCfg { get; set; }

        private IGeneralizeBal _bal;

        /// <summary>
        /// Loaded once in the constructor and then changed in place by every settings merge and by
        /// the preview window.
        /// </summary>
        private XmlDocument _answerFileXmlDoc;
        /// <summary>
        /// Rebuilt from the answer file on each generalize click.
        /// </summary>
        private XmlDocument _stepXmlDoc;
        private ViewAnswerFile _answerFileViewer;
        private ICommonOptionsBal _commonOptionsBal;

        public Generalize()
        {
            InitializeComponent();
            // _bal must exist before InitialGeneralizePageData runs. DataContext is set last so
            // bindings see the assigned AnswerFileCfg, because the property raises no change
            // notification.
            _bal = new GeneralizeBal(new GeneralizeDal());
            InitialGeneralizePageData();
            AnswerFileCfg = new AnswerFileSetting().GenerateAnswerFileSetting();
            DataContext = this;
        }

        private void InitialGeneralizePageData()
        {
            _answerFileXmlDoc = _bal.LoadBuildInAnswerFile();
            _bal.UpdateAnswerFileByOsCondition(_answerFileXmlDoc);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The warning is hidden only while the system is in audit mode.
            WarningInfo.Visibility = _bal.IsAuditMode() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }
            
        private void ViewAnswerFile_Click(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be data-bound, so the password is copied into the
            // settings by hand before each merge.
            AnswerFileCfg.AdminPassword = adminPasswordTextBox.Password;
            _bal.UpdateAnswerFileByCfg(_answerFileXmlDoc, AnswerFileCfg);

            _answerFileViewer = new ViewAnswerFile(_answerFileXmlDoc);
            _answerFileViewer.ShowDialog();
        }

        private void GeneralizeBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.SetExecutionContext("Generalize");
            AnswerFileCfg.AdminPassword = adminPasswordTextBox.Password;
            _bal.UpdateAnswerFileByCfg(_answerFileXmlDoc, AnswerFileCfg);

            // The step document is derived from the already-updated answer file, so the settings
            // merge must come first.
            _stepXmlDoc = _bal.UpdateGeneralizeStepByOsCondition(_answerFileXmlDoc);
            string preCheckMessages;
            if (_bal.GetGeneralizePrecheckResult(out preCheckMessages))
            {
                _bal.DoGeneralize(_answerFileXmlDoc, _stepXmlDoc);
                // PostAction treats an unchecked or null auto-restart box as false.
                _bal.PostAction(IsAutoRestart.IsChecked.GetValueOrDefault());
                return;
            }

            // If the precheck fails, its messages are logged and shown in a box that closes itself
            // after 15000 ms (15 seconds).
            Logger.Write(preCheckMessages);
            SafeAutoClosingMessageBox.Show(preCheckMessages,"Error",15000);
        }

        private void pwPreviewBtn_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the visible control. On show, the preview text is seeded from the current
            // password. On hide, the mask character is restored to '•'. Nothing in this class
            // reads the Tag.
            if (passwordPreview.Visibility == Visibility.Hidden)
            {
                this.passwordPreview.Visibility = Visibility.Visible;
                this.adminPasswordTextBox.Visibility = Visibility.Hidden;

                this.passwordPreview.Text = this.adminPasswordTextBox.Password;

                this.adminPasswordTextBox.PasswordChar = '\0';

                this.pwPreviewBtn.Tag = "ShowPd";
            }
            else
            {
                this.passwordPreview.Visibility = Visibility.Hidden;
                this.adminPasswordTextBox.Visibility = Visibility.Visible; ;
                this.pwPreviewBtn.Tag = string.Empty;
                this.adminPasswordTextBox.PasswordChar = '•';
            }
        }

        private void passwordPreview_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing in the preview writes back to the PasswordBox, so code that reads
            // adminPasswordTextBox.Password sees edits made in either control.
            this.adminPasswordTextBox.Password = this.passwordPreview.Text;
        }

        private void tb_username_LostFocus(object sender, RoutedEventArgs e)
        {
            // These checks only toggle error text. They do not stop GeneralizeBtn_Click from using
            // the value.
            var legalUsername = GeneralizeHelper.IsLegalUsername(tb_username.Text);
            tb_unErrInfo.Visibility = legalUsername ? Visibility.Collapsed : Visibility.Visible;
        }

        private void adminPasswordTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var legalPassword = GeneralizeHelper.IsLegalPassword(adminPasswordTextBox.Password);
            tb_pwErrInfo.Visibility = legalPassword ? Visibility.Collapsed : Visibility.Visible;
        }

        private void passwordPreview_LostFocus(object sender, RoutedEventArgs e)
        {
            var legalPassword = GeneralizeHelper.IsLegalPassword(passwordPreview.Text);
            tb_pwErrInfo.Visibility = legalPassword ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
