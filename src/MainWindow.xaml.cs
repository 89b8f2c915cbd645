/*
 * Sets up and runs the application's main window. The constructor loads resources, builds the XAML
 * tree, initializes the repository, fixes the working directory, creates the configuration page
 * and points the shared HistoryManager at a per-machine archive folder. On load it creates the
 * template management page, queues a restore when the command-line option asks for one, and checks
 * for a newer release on a background worker whose result can reveal the new-version button. Tab
 * handlers stop the user from leaving the template tab with unsaved edits and build the optimize
 * results page when needed; the remaining handlers open links and the help menu and show or hide
 * the logo by window width.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RalmeTec.CLI;
using RalmeTec.CloudTemplate;
using RalmeTec.Common;
using RalmeTec.LocalTemplate;
using RalmeTec.RestoreMechanism;
using RalmeTec.View.Configuration;
using WebServices;
using OSOT.Common;
using Control = System.Windows.Controls.Control;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxEx = RalmeTec.BAL.SafeAutoClosingMessageBox;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using TabControl = System.Windows.Controls.TabControl;
using TabItem = System.Windows.Controls.TabItem;
using MenuItem = System.Windows.Controls.MenuItem;
using System.Windows.Controls;


namespace RalmeTec
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Replaced with the frame's current content each time the guarded tab click handler runs.
        /// </summary>
        private TemplateManagement _templateManagement;

        public MainWindow()
        {
            // Runs before InitializeComponent, so the resources are loaded before the XAML markup
            // is parsed.
            UnitTestHelper.LoadResources(this);

            InitializeComponent();

            InitRepository();
            // Relative paths resolve against the executable's folder from here on; InitRepository
            // has already run and sees the directory the process started in.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Created here, before Window_Loaded starts a restore that replays into it.
            frameConfiguration.Content = new Configuration();
            //check for target machine version
            if (CommonHelper.GetCurrentBuildNumber() >= 10240)
            {
                // Below that build number, the tab keeps the visibility set in XAML.
                this.tabUpdate.Visibility = Visibility.Visible;
            }

            // The path is the public template root, then "\Archive\", then the machine name, so
            // each machine writes to its own archive folder.
            HistoryManager.Instance.ArchiveFolder = LocalTemplateManager.GetPublicTemplateRootPath() + "\\Archive\\"
                + Environment.MachineName;
            Window.GetWindow(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _templateManagement = new TemplateManagement();
            frameTemplateManagement.Content = _templateManagement;
            if (CmdOptions.RestoreOptimizeAfterReboot)
            {
                // Background priority lets the restore run after Loaded returns and after the
                // window's pending higher-priority work has been processed.
                Dispatcher.BeginInvoke(new Action(StartRestore), System.Windows.Threading.DispatcherPriority.Background);
            }

            versionLable.Text = GetVersionLabel();
            // Stays hidden unless the completed version check finds a different release.
            btnNewVersion.Visibility = Visibility.Hidden;
            var bwVersionCheck = new BackgroundWorker();
            bwVersionCheck.DoWork += BwVersionCheck_DoWork;
            bwVersionCheck.RunWorkerCompleted += BwVersionCheck_RunWorkerCompleted;
            // DoWork runs on a pool thread, while RunWorkerCompleted is raised back on the UI
            // thread that started the worker, so it can change the button.
            bwVersionCheck.RunWorkerAsync();
        }

        private void BwVersionCheck_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any result other than a string leaves the button hidden.
            if (e.Result == null) { return; }
            if (!(e.Result is string)) { return; }
            var latestGitHubVersion = e.Result as string;
            var assemblyVersion = GetVersion();
            if (string.IsNullOrEmpty(latestGitHubVersion) || string.IsNullOrEmpty(assemblyVersion))
            {
                return;
            }
            // The button is shown whenever the fetched text does not contain the exact
            // "Major.Minor (Build)" string GetVersion builds, so any difference in formatting also
            // counts as a new version.
            if (!latestGitHubVersion.Contains(assemblyVersion))
            {
                btnNewVersion.Visibility = Visibility.Visible;
            }
        }

        private static void BwVersionCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread, so it only sets e.Result and touches no controls.
            var versionJson = VersionManager.GetFlingVersion();
            e.Result = versionJson;
        }

        private static string GetVersionLabel()
        {
            string versioLabel = string.Empty;
            try
            {
                string asmVersion = GetVersion();
                versioLabel += asmVersion;
            }
            catch (Exception)
            {
            }
            // An empty label is shown when reading the version fails.
            return versioLabel;
        }

        private static string GetVersion()
        {
            string asmVersion = string.Empty;
            try
            {
                var lAssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // Only Major, Minor and Build are used; the revision number is left out.
                asmVersion = string.Format("{0}.{1} ({2})", lAssemblyVersion.Major, lAssemblyVersion.Minor,
                    lAssemblyVersion.Build);
                // Called on each GetVersion call, which happens both for the label and again when
                // the version check completes.
                CommonHelper.SaveAssemblyVersionInfoToRegistry(lAssemblyVersion);
            }
            catch (Exception)
            {
            }
            return asmVersion;
        }

        private static void StartRestore()
        {
            if (OptimizeAfterReboot.LoadInstance())
            {
                // The 30000 ms timeout matches the 30 seconds named in the text.
                MessageBoxEx.Show("Waiting 30 seconds for machine cool off...", "Restore Mode", 30000);
                // Runs only when LoadInstance returned true.
                OptimizeAfterReboot.Instance.RestoreState();
            }
        }

        private void TabControlEvteTo_PreLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on a text Run return at once, and a source that is not a DependencyObject
            // becomes null, which skips the loop and returns at the TabItem check.
            DependencyObject dep = e.OriginalSource as DependencyObject;
            if (dep is Run)
                return;

            // Climbs the visual tree from the clicked element to the TabItem that contains it.
            while ((dep != null) && !(dep is TabItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            var tabItem = dep as TabItem;
            if (tabItem == null)
                return;

            // Clicking the template tab itself never needs the save prompt.
            if (tabItem.Name.Equals("tabITemplate"))
                return;

            if (!this.tabITemplate.IsSelected)
                return;

            this._templateManagement = this.frameTemplateManagement.Content as TemplateManagement;
            if (this._templateManagement == null ||
                !(this._templateManagement.bGroupModified || this._templateManagement.bStepModified))
                return;

            // A missing resource string becomes an empty format, which leaves the message text
            // empty.
            DialogResult result =
                MessageBox.Show(string.Format(Properties.MessageBox.content_save_template_before_leave ?? "", _templateManagement.SelectedTemplateFileViewModel.Name),
                    CAction.StrWarning, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (result.Equals(System.Windows.Forms.DialogResult.Cancel))
            {
                // Marking the preview event handled stops the click from reaching the tab, so the
                // template tab stays selected.
                e.Handled = true;
                return;
            }
            // Choosing No switches tabs without saving.
            if (result.Equals(System.Windows.Forms.DialogResult.Yes))
            {
                this._templateManagement.SaveTemplate();
            }

            // The handler is detached while the clicked tab is selected in code and attached again
            // right after.
            this.tabControlEvteTo.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(TabControlEvteTo_PreLeftBtnDown);
            tabItem.IsSelected = true;
            this.tabControlEvteTo.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TabControlEvteTo_PreLeftBtnDown);
        }

        private void TabControlEvteTo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The results page reads the result the Analyze page leaves in the application's
            // properties, so it is created when the tab is first shown after each optimization.
            if (tabOptimize.IsSelected && (frameoptMaster.Content == null || Optimize.FlagIsFirstLoad) && Application.Current.Properties.Contains("OptimizeResult"))
            {
                frameoptMaster.Content = new Optimize();
            }
        }

        private void TMLogo_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(@"https://docs.example/optimizing-images/overview.html");
        }

        private static void InitRepository()
        {
            RepositoryManager.InitRepository();
        }

        private void BtnNewVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(@"https://guides.example/resource/os-optimization-tool-guide");
            }
            catch
            {
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Below a width of 1000 units the logo is hidden; Hidden still keeps its layout space,
            // unlike Collapsed.
            logoPanel.Visibility = (sender as Window)?.ActualWidth < 1000 ? Visibility.Hidden : Visibility.Visible;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HelpMenu.IsOpen = true;
            // Marking the event handled stops it from bubbling up to parent elements.
            e.Handled = true;
        }

        private void UIElement_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right clicks on this element are swallowed so that no parent handles them.
            e.Handled = true;
        }

        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var menuItem = sender as MenuItem;
                // A sender that is not a MenuItem causes a NullReferenceException, which the catch
                // below logs.
                if (menuItem.Tag != null)
                {
                    Process.Start(menuItem.Tag.ToString());
                }
            }
            catch (Exception ex)
            {
                // Both the message and the stack trace are written at error level; the menu click
                // otherwise does nothing.
                _Logger.Logger.Write(_Logger.LogLevel.Error, $"{ex.Message}\r\n{ex.StackTrace}");
            }
        }
    }
}
