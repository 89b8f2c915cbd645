using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using RalmeTec.BAL;
using RalmeTec.CLI;
using RalmeTec.Report;
using RalmeTec.View.Configuration;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// The command line as Launcher.LaunchConsole joins it: CmdOptions.Parse, then the
    /// ConsoleModel it builds and the job method.
    /// </summary>
    [Collection("Command line")]
    public class CliTests
    {
        private const string Desktop = @"HKEY_CURRENT_USER\Control Panel\Desktop";
        private const string Explorer = @"HKEY_CURRENT_USER\Software\Policies\Microsoft\Windows\Explorer";
        private const string Hklm = @"HKEY_LOCAL_MACHINE\";
        private const string Search = @"SOFTWARE\Policies\Microsoft\Windows\Windows Search";
        private const string Restore = @"SOFTWARE\Policies\Microsoft\Windows NT\SystemRestore";
        private const string Power = @"SYSTEM\CurrentControlSet\Control\Power";
        private const string Services = @"SYSTEM\CurrentControlSet\Services\";
        private const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string Tasks = CurrentVersion + @"\Schedule\TaskCache\Tree\";
        private const string Tools = @"SOFTWARE\WindowsHost\";
        private readonly string _key = TestHost.NewKey();

        public CliTests()
        {
            TestHost.Init();
        }

        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int oldFd, int newFd);

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags, int mode);

        [DllImport("libc")]
        private static extern int close(int fd);

        /// <summary>
        /// Runs job and returns what it printed. The help sets Console.OutputEncoding, which
        /// makes Mono write to a new writer on the standard output, so the output is taken from
        /// the standard output file itself.
        /// </summary>
        internal static string Run(Func<bool> job, out bool result)
        {
            string file = Path.Combine(TestHost.ProgramData, Guid.NewGuid().ToString("N"));
            TextWriter console = Console.Out;
            Console.Out.Flush();
            int saved = dup(1);
            int target = open(file, 0x41 /* O_WRONLY | O_CREAT */, 0x180 /* 0600 */);
            dup2(target, 1);
            close(target);
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                result = job();
            }
            finally
            {
                Console.Out.Flush();
                dup2(saved, 1);
                close(saved);
                Console.SetOut(console);
            }
            output.Write(File.ReadAllText(file));
            File.Delete(file);
            return output.ToString();
        }

        [Fact]
        public void HelpPrintsTheOptionsAndTheTemplates()
        {
            string help = Run(() => Parse("-h"), out bool parsed);

            Assert.False(parsed);
            Assert.Contains("-optimize | -o [all-item | no-item]", help);
            Assert.Contains("\t. Renvivan Templates\\Windows 11 and Server 2022, 2025", help);
        }

        [Theory]
        [InlineData("-bogus")]
        [InlineData("-optimize", "fast")]
        [InlineData("-optimize", "-t")]
        [InlineData("-finalize", "12")]
        public void ParseRefusesUnknownOptionsAndValues(params string[] args)
        {
            Run(() => Parse(args), out bool parsed);

            Assert.False(parsed);
        }
    
        private const string Windows11 = @"Renvivan Templates\Windows 11 and Server 2022, 2025";


        /// <summary>
        /// Parses a command line as a new process does: the options CmdOptions keeps in statics
        /// start unset.
        /// </summary>
        internal static bool Parse(params string[] args)
        {
            CmdOptions.Template = null;
            CmdOptions.ReportFile = null;
            CmdOptions.Verbose = false;
            CmdOptions.CommonOptions = null;
            CmdOptions.OptimizationSelectionFilePath = null;
            return CmdOptions.Parse(args);
        }

        /// <summary>
        /// Parses the line and builds the ConsoleModel as LaunchConsole does for -optimize and -r,
        /// with the step loop as the engine.
        /// </summary>
        internal static ConsoleModel OptimizeModel(out LoaderHelper loaderHelper, params string[] args)
        {
            Assert.True(Parse(args));
            loaderHelper = new LoaderHelper(new GeneralizeBal(), new FinalizeBal(), new OptimizationRecord(), CmdOptions.Verbose);
            return new ConsoleModel(new StepLoopLoaderHelper(loaderHelper),
                CmdOptions.Template, CmdOptions.Level, CmdOptions.ReportFile, CmdOptions.CommonOptions, CmdOptions.OptimizationSelectionFilePath);
        }

        internal static XmlDocument Template(ConsoleModel model)
        {
            return (XmlDocument)typeof(ConsoleModel).GetField("_xmlDoc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(model);
        }

        /// <summary>The report's HTML as its Set* methods leave it for WriteTo (which names WPF types).</summary>
        internal static string Html(ReportWriter report)
        {
            return typeof(ReportWriter).GetField("tmpl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(report).ToString();
        }

        [Fact]
        public void OptimizeChangesTheHostArchivesTheResultAndDropsTheRecord()
        {
            // The state the Windows 11 template changes, as it is before optimizing.
            TestHost.Seed(Desktop, "MenuShowDelay", "400");
            TestHost.Seed(Explorer, "DisableNotificationCenter", 0);
            TestHost.Seed(Search, "AllowCortana", 1);
            TestHost.Seed(Desktop + @"\WindowMetrics", "MinAnimate", "1");
            TestHost.Seed(Restore, "DisableSR", 0);
            TestHost.Seed(Power, "HibernateEnabled", 1);
            TestHost.Seed(Services + "WSearch", "Start", 2);
            TestHost.Seed(Services + "SysMain", "Start", 2);
            TestHost.Seed(Tasks + @"Microsoft\Windows\Defrag\ScheduledDefrag", "Enabled", 1);
            TestHost.Seed(Tasks + @"Microsoft\Windows\DiskDiagnostic\Microsoft-Windows-DiskDiagnosticDataCollector", "Enabled", 1);
            ConsoleModel model = OptimizeModel(out LoaderHelper loaderHelper, "-optimize", "-t", Windows11, "-v");
            string archive = HistoryManager.Instance.ArchiveFolder;
            DateTime started = DateTime.Now.AddSeconds(-1);

            string output = Run(() => model.AnalysisAndOptimize(), out _);

            Assert.Contains("[Analyzing]", output);
            Assert.Equal("0", Registry.GetValue(Desktop, "MenuShowDelay", null));
            Assert.Equal("0", Registry.GetValue(Desktop + @"\WindowMetrics", "MinAnimate", null));
            Assert.Equal(1, Registry.GetValue(Hklm + Restore, "DisableSR", null));
            Assert.Equal(4, Registry.GetValue(Hklm + Services + "WSearch", "Start", null));
            Assert.Equal(0, Registry.GetValue(Hklm + Power, "HibernateEnabled", null));
            Assert.False(TestHost.TaskEnabled(@"\Microsoft\Windows\Defrag\ScheduledDefrag"));
            Assert.False(File.Exists(OSOT.Common.CAction.OptimizedTemplateDataFilePath));
            OptimizationRecord record = loaderHelper.GetOptimizationRecord();
            Assert.Equal(@"Renvivan\Windows 11 and Server 2022, 2025", record.TemplateName);
            Assert.Equal(10, record.TemplateItemList.Count(item => item.IsSelected));

            string result = Directory.GetFiles(archive).OrderBy(File.GetLastWriteTime).Last();
            Assert.True(File.GetLastWriteTime(result) >= started);
            Assert.StartsWith("Windows 11 and Server 2022, 2025[", Path.GetFileName(result));
            var doc = new XmlDocument();
            doc.Load(result);
            Assert.Equal(10, doc.SelectNodes("//action/optimization[result='SUCCESS']").Count);
            Assert.NotNull(doc.SelectSingleNode("/sequence/globalVarList/optDetails"));

            var report = new ReportWriter(ReportType.OPTIMIZATION_RESULT);
            report.SetOptimizationResultDetails(doc);
            string html = Html(report);
            Assert.Contains("<td>SUCCESS</td>", html);
            Assert.Contains("Disable Windows Search service", html);
        }

        [Fact]
        public void ReportLocalizesFiltersAndAnalysesTheTemplate()
        {
            string folder = Path.Combine(TestHost.ProgramData, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            try
            {
                ConsoleModel model = OptimizeModel(out _, "-r", folder, "-t", Windows11);

                // Every report value is set before ReportWriter.WriteTo, which names WPF types.
                Record.Exception(() => model.GenerateAnalysisReport());

                XmlDocument doc = Template(model);
                Assert.NotNull(doc.SelectSingleNode("//group[@name='Effets visuels']/step[@name='Désactiver les animations des fenêtres']"));
                Assert.NotNull(doc.SelectSingleNode("//step[@name='Disable menu show delay']"));
                Assert.Equal(32, doc.SelectNodes("//action/collection").Count);
                var report = new ReportWriter(ReportType.REPORTANALYSIS);
                report.SetAnalysisDetails(doc);
                string html = Html(report);
                Assert.Contains("Effets visuels", html);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TemplateIsTheOneForThisWindowsUnlessNamedOrGivenByPath()
        {
            TestHost.Seed(CurrentVersion, "CurrentMajorVersionNumber", 10);
            TestHost.Seed(CurrentVersion, "CurrentBuildNumber", "22631");
            TestHost.Seed(CurrentVersion, "InstallationType", "Client");
            string file = Path.Combine(TestHost.ProgramData, "mine");
            File.WriteAllText(file + ".xml", "<sequence name='Mine' uid='1' supportCommonOptions='false'><group name='g'/></sequence>");

            Assert.Equal("Windows 11 and Server 2022, 2025", Template(OptimizeModel(out _, "-optimize")).DocumentElement.GetAttribute("name"));
            Assert.Equal("Windows 8.1", Template(OptimizeModel(out _, "-optimize", "-t", @"Renvivan Templates\Windows 8.1")).DocumentElement.GetAttribute("name"));
            Assert.Equal("Mine", Template(OptimizeModel(out _, "-optimize", "-t", file)).DocumentElement.GetAttribute("name"));
            Run(() => Template(OptimizeModel(out _, "-optimize", "-t", @"Renvivan Templates\Nothing")) == null, out bool missing);
            Assert.True(missing);
            File.Delete(file + ".xml");
        }

        /// <summary>
        /// Runs job with the stand-ins for SDelete and LGPO shipped next to the program, where
        /// FinalizeBal copies them from. Mono's Environment.SystemDirectory is empty, so the system
        /// folder they are copied to is the current directory: here a folder of the test's own,
        /// given to job.
        /// </summary>
        private static void WithFinalizeTools(Action<string> job)
        {
            string system32 = Path.Combine(TestHost.ProgramData, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(system32);
            string[] shipped = { FinalizeBal.Sdelete, FinalizeBal.LGPO };
            string current = Directory.GetCurrentDirectory();
            foreach (string tool in shipped)
            {
                File.Copy(Path.Combine(TestHost.StandIns, tool), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool), true);
            }
            Directory.SetCurrentDirectory(system32);
            try
            {
                job(Path.Combine(system32, Environment.SystemDirectory));
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
                Directory.Delete(system32, true);
                foreach (string tool in shipped)
                {
                    File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool));
                }
            }
        }

        /// <summary>
        /// -finalize with step numbers, then -finalize all on a Windows host as the steps find it:
        /// SysMain starting automatically, an event log, a Disk Cleanup handler, and the 64-bit .NET
        /// Framework and slmgr.vbs under C:\Windows, which the stand-ins, run in the program's
        /// folder, look up there as "C:/Windows".
        /// </summary>
        [Fact]
        public void FinalizeRunsTheChosenStepsOnTheHost()
        {

            string windows = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "C:", "Windows");
            Directory.CreateDirectory(Path.Combine(windows, "Microsoft.NET", "Framework64"));
            Directory.CreateDirectory(Path.Combine(windows, "System32"));
            File.WriteAllText(Path.Combine(windows, "System32", "slmgr.vbs"), "");
            const string handler = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\VolumeCaches\Temporary Files";
            var requests = new Dictionary<string, string>
            {
                ["Ngen"] = "update /force",
                ["Dism"] = "/online /Cleanup-Image /StartComponentCleanup",
                ["Compact"] = "/CompactOS:always",
                ["Cleanmgr"] = "/sagerun:100",
                ["Wevtutil"] = "cl application",
                ["SDelete"] = "-accepteula -z C:",
                ["LGPO"] = "/b " + TestHost.ProgramData + @"\Renvivan\Renvivan OS Optimization Tool",
                ["CScript"] = @"//nologo C:\Windows\System32\slmgr.vbs /ckms",
                ["IPConfig"] = "/release"
            };
            TestHost.Seed(@"SYSTEM\CurrentControlSet\Services\SysMain", "Start", 2);
            TestHost.Seed(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WINEVT\Channels\Application", "Enabled", 1);
            TestHost.Seed(handler, "StateFlags0100", null);
            Assert.True(CmdOptions.Parse(new[] { "-finalize", "all" }));
            var bal = new FinalizeBal();
            var model = new ConsoleModel(new StepLoopLoaderHelper(new LoaderHelper(null, bal, null, true)), CmdOptions.FinalizeConfig);
            try
            {
                WithFinalizeTools(system32 =>
                {
                    Assert.True(CmdOptions.Parse(new[] { "-finalize", "5", "7", "8" }));
                    XmlDocument chosen = bal.UpdateFinalizeStep(CmdOptions.FinalizeConfig);
                    bal.RemoveUnselectedStep(chosen);
                    Assert.Equal(new[] { "DisableSuperfetch", "Sdelete", "LGPO" }, chosen.SelectNodes("//step").Cast<XmlElement>().Select(step => step.GetAttribute("finalizeType")));

                    Assert.Contains("Finalize is done.", Run(() => model.FinalizeStep(), out _));
                    Assert.True(File.Exists(Path.Combine(system32, FinalizeBal.LGPO)));
                    // SDelete is removed from the system folder once the steps have run.
                    Assert.False(File.Exists(Path.Combine(system32, FinalizeBal.Sdelete)));
                });
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(windows), true);
            }

            XmlElement[] steps = Template(model).SelectNodes("//step").Cast<XmlElement>().ToArray();
            Assert.Equal(13, steps.Length);
            Assert.All(steps, step => Assert.Equal(step.GetAttribute("name") + ": SUCCESS", step.GetAttribute("name") + ": " + step.SelectSingleNode("action/optimization/result")?.InnerText));
            Assert.Equal(4, Registry.GetValue(Hklm + Services + "SysMain", "Start", null));
            Assert.Equal(2, Registry.GetValue(Hklm + handler, "StateFlags0100", null));
            Assert.Equal(requests, requests.ToDictionary(request => request.Key, request => (string)Registry.GetValue(Hklm + Tools + request.Key, "Arguments", null)));
        }

        [Fact]
        public void RollbackRestoresTheNewestArchivedOptimizationAndArchivesTheRollback()
        {
            // The host as an optimization left it, and that optimization as it was archived.
            Registry.SetValue(_key, "v", "1");
            string task = TestHost.NewTask(false);
            var optimized = new XmlDocument();
            optimized.LoadXml("<sequence name='Mine'><group name='g'>"
                + $"<step name='value'><action><type>Registry</type><command>ADD</command><params><keyName>{_key}</keyName><valueName>v</valueName><type>REG_SZ</type><data>1</data></params>"
                + "<collection><actualValue>0</actualValue><expectedValue>1</expectedValue><meetCondition/></collection><optimization><result>SUCCESS</result></optimization></action></step>"
                + $"<step name='task'><action><type>SchTasks</type><params><taskName>{task}</taskName><status>Disabled</status></params>"
                + "<collection><actualValue>Enabled</actualValue><expectedValue>Disabled</expectedValue><meetCondition/></collection><optimization><result>SUCCESS</result></optimization></action></step>"
                + "</group></sequence>");
            HistoryManager.Instance.ArchiveFolder = Path.Combine(OSOT.Common.CAction.ArchiveRootPath, Environment.MachineName);
            Assert.True(HistoryBAL.SaveOptimizeResult("Mine[" + Guid.NewGuid().ToString("N") + "].xml", optimized));

            Assert.True(CmdOptions.Parse(new[] { "-Rollback", "-v" }));
            var model = new ConsoleModel(new StepLoopLoaderHelper(new LoaderHelper(null, null, new OptimizationRecord(), CmdOptions.Verbose)));
            Assert.Contains("Rollback is done.", Run(() => model.Rollback(CmdOptions.RollbackXmlPath), out bool rolledBack));

            Assert.True(rolledBack);
            Assert.Equal("0", Registry.GetValue(_key, "v", null));
            Assert.True(TestHost.TaskEnabled(task));
            var archived = new XmlDocument();
            archived.Load(CmdOptions.RollbackXmlPath);
            Assert.StartsWith("Mine[", Path.GetFileName(CmdOptions.RollbackXmlPath));
            Assert.Equal(2, archived.SelectNodes("//action/rollback[result='SUCCESS']").Count);
            Assert.NotNull(archived.SelectSingleNode("/sequence/globalVarList/rollbackDetails"));
        }

        /// <summary>
        /// The arguments as Launcher.Main hands them over when another copy of the program started
        /// this one with DisableSecurityFunctions: the temporary task to run as SYSTEM (named
        /// apart from the engine's "ElevatedTask"), the task to change and its new state.
        /// </summary>
        [Fact]
        public void SpecialCommandChangesTheTaskThroughATemporaryTaskRunAsSystem()
        {
            string task = TestHost.NewTask(true);
            string elevated = "ElevatedTask" + Guid.NewGuid().ToString("N");

            Assert.True(Common.ExecuteHPrivilegeOperations.ExecuteCommand(new[] { "DisableSecurityFunctions", elevated, task, "Disabled" }));

            Assert.False(TestHost.TaskEnabled(task));
            using (var service = new TaskService())
            {
                Assert.Null(service.GetTask(elevated));
            }
        }

        [Fact]
        public void RollbackRefusesAMissingFileAnotherTypeAndAnEmptyArchive()
        {
            string text = Path.Combine(TestHost.ProgramData, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(text, "<sequence/>");

            Assert.Contains("File does not exist.", Run(() => CmdOptions.Parse(new[] { "-Rollback", text + ".xml" }), out bool missing));
            Assert.Contains("The type of file is not correct.", Run(() => CmdOptions.Parse(new[] { "-Rollback", text }), out bool notXml));
            File.Delete(text);

            // The machine's archive, emptied for a moment.
            string archive = Path.Combine(OSOT.Common.CAction.ArchiveRootPath, Environment.MachineName);
            string aside = archive + "." + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(archive);
            Directory.Move(archive, aside);
            Directory.CreateDirectory(archive);
            try
            {
                Assert.Contains("No rollback XML files found.", Run(() => CmdOptions.Parse(new[] { "-Rollback" }), out bool empty));
                Assert.False(missing || notXml || empty);
            }
            finally
            {
                Directory.Delete(archive);
                Directory.Move(aside, archive);
            }
        }

        [Fact]
        public void NoItemDeselectsEveryStep()
        {
            ConsoleModel model = OptimizeModel(out _, "-optimize", "no-item", "-t", Windows11);
            model.UpdateDefaultSelectAttributeForAllStep(CmdOptions.DefaultSelectAttributeForAllSteps.Value);

            Assert.Equal(0, Template(model).SelectNodes("//step[@defaultSelected='true']").Count);
        }
    }
}
