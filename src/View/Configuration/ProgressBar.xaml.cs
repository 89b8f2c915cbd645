/*
 * A modal progress window that runs one action on a template document on a BackgroundWorker. The
 * constructor sets the title from the action and stores the document and the action. The Loaded
 * event starts the worker, whose DoWork chooses the collector for Analyse and the optimization
 * manager for the other actions. Progress reports from the worker update the bar, the step label
 * and the percentage, and completion fills the bar and closes the window. For Analyse, callers
 * read IsAnalysisDone after the window closes to learn whether collection succeeded.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Xml;
using System.Threading;
using OSOT.Common;
using System.Globalization;
using System.Timers;
using _Logger;
using Timer = System.Timers.Timer;
using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;
using RalmeTec.ConditionVerify;
using RalmeTec.Common;
using RalmeTec.OptimizerMechanism;
using ActionName = OSOT.Common.ActionName;
using Logger = _Logger.Logger;
using Environment = System.Environment;

namespace RalmeTec.View.Configuration
{
    /// <summary>
    /// Interaction logic for ProgressBar.xaml
    /// </summary>
    public partial class ProgressBar : Window
    {
        /// <summary>
        /// One worker per window; its handlers are attached and the worker is started in
        /// InitializeBackgroundWorker.
        /// </summary>
        private readonly BackgroundWorker _workerThread = new BackgroundWorker();
        private XmlDocument _templateDocumentNode;
        private string _scriptContent;
        private ActionName _eActionName;

        public ProgressBar(string scriptContent)
        {
            _scriptContent = scriptContent;
        }

        public ProgressBar(XmlDocument templateDoc, ActionName eActionName)
        {
            UnitTestHelper.LoadResources(this);
            InitializeComponent();

            switch (eActionName)
            {
                case ActionName.Analyse:
                    Title = "Analyzing ";
                    // Starts false, so a failed or unfinished analysis reads as not done.
                    IsAnalysisDone = false;
                    break;
                case ActionName.Rollback:
                    Title = ActionName.Rollback + " ";
                    break;
                case ActionName.Optimize:
                    Title = "Optimizing ";
                    break;

                case ActionName.Generalize:
                    Title = "Generalize ";
                    break;

                case ActionName.WindowsUpdate:
                    Title = "WindowsUpdate ";
                    break;

                case ActionName.Finalize:
                    Title = "Finalize ";
                    break;
                default:
                    // Only actions not named above reach this case; it appends the machine name
                    // and the template path to the title set in XAML.
                    Title = Title + Environment.MachineName + " for " + CAction.TemplateFullPath;
                    break;

            }
            _templateDocumentNode = templateDoc;
            _eActionName = eActionName;

            // In unit-test mode no owner is set; otherwise the window belongs to the main window.
            if (!Launcher.UnitTestMode)
            {
                Owner = Application.Current.MainWindow;
            }
        }

        private void InitializeBackgroundWorker()
        {
            try
            {
				_workerThread.WorkerSupportsCancellation = true;
                // Required because the progress wrappers report through the worker; ReportProgress
                // throws when this is false.
                _workerThread.WorkerReportsProgress = true;
                _workerThread.DoWork += new DoWorkEventHandler(WorkerThread_DoWork);
                _workerThread.ProgressChanged += new ProgressChangedEventHandler(WorkerThread_ProgressChanged);
                _workerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerThread_RunWorkerCompleted);
                _workerThread.RunWorkerAsync(this);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        void WorkerThread_RunWorkerCompleted(object sender,RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A failure thrown by the work is shown as the work's own failures are.
                if (e.Error != null)
                {
                    System.Windows.Forms.MessageBox.Show(e.Error.Message, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                // The bar is filled and the window closed whether the work succeeded or not.
                PBar.Value = PBar.Maximum;
                Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        void WorkerThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // When the worker was started from the UI thread, this handler runs on that
                // thread, so the controls can be updated here. For example, a report of 45 shows
                // "45 % ".
                PBar.Value = e.ProgressPercentage;
                lblStepName.Content = e.UserState;
                this.lblper.Content = PBar.Value.ToString(CultureInfo.InvariantCulture) + " % ";
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        public bool IsAnalysisDone { get; set; }

		/// <summary>
		/// Runs on the worker thread; all progress goes through
		/// ProgressReporterUtil.Wrap(_workerThread).
		/// </summary>
		void WorkerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            switch (_eActionName)
            {
                case ActionName.Analyse:
                    try
                    {
                        CollectorXMLParser collectorXMLParser = new CollectorXMLParser(_templateDocumentNode, new WMICollectorFactory());
                        collectorXMLParser.SetProgressUpdateHandler(ProgressReporterUtil.Wrap(_workerThread));
                        // Fills the collection values that the template describes, reporting
                        // progress as it goes.
                        collectorXMLParser.SetCollectionValues();
                    }
                    catch (Exception)
                    {
                        // The exception is handled here, so e.Error stays null and no message
                        // appears; the result is read from IsAnalysisDone.
                        IsAnalysisDone = false;
                        return;
                    }
                    IsAnalysisDone = true;
		            return;

                case ActionName.Optimize:
                case ActionName.Generalize:
                case ActionName.Finalize:
                case ActionName.WindowsUpdate:
                {
                    // These four actions take the same path, calling Optimize with false; Rollback
                    // builds the same manager and passes true.
                    OptimizationManager optimizationManager = new OptimizationManager(
                        new OptimizerXmlParser(_templateDocumentNode),
                        new ConditionHelper(new ConditionVerifyFactory()),
                        ProgressReporterUtil.Wrap(_workerThread)
                    );

                    int iReturnCode;
                    string errorString;
                    if (!optimizationManager.Optimize(false, out iReturnCode, out errorString))
                    {
                        // Puts the code before the text; for example, code 5 with "failed" becomes
                        // "5: failed".
                        errorString = iReturnCode + @": " + errorString;
                        System.Windows.Forms.MessageBox.Show(errorString, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);
                    }

                    break;
                }
                case ActionName.Rollback:
                {
                    // The logger context is set before the rollback starts, so its log entries
                    // carry the "Rollback" context.
                    Logger.SetExecutionContext("Rollback");

                    OptimizationManager optimizationManager = new OptimizationManager(
                        new OptimizerXmlParser(_templateDocumentNode),
                        new ConditionHelper(new ConditionVerifyFactory()),
                        ProgressReporterUtil.Wrap(_workerThread)
                    );

                    int iReturnCode;
                    string errorString;
                    if (!optimizationManager.Optimize(true, out iReturnCode, out errorString))
                    {
                        errorString = iReturnCode + @": " + errorString;
                        System.Windows.Forms.MessageBox.Show(errorString, CAction.StrError,System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }

                    break;
                }
                default:
                    // The action is written to the log and also shown to the user; the window
                    // still closes through the completion handler.
                    string error = _eActionName + " has not implemented.";
                    Logger.Write(LogLevel.Error, error);
                    System.Windows.Forms.MessageBox.Show(error, CAction.StrError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    break;
            }
        }

        private void windowProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
           // The work starts only once the window has loaded, so the progress handlers find their
           // controls already created.
           InitializeBackgroundWorker();
        }
    }
}
