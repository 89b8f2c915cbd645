using System;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using OSOT.Common;
using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;
using RalmeTec.BAL;
using RalmeTec.Common;
using RalmeTec.Report;
using RalmeTec.ViewModel.AnalyzeViewModel;
using Xunit;

namespace RalmeTec.Tests
{
    /// <summary>
    /// Analysis as the program runs it: CollectorXMLParser with WMICollectorFactory writes each
    /// action's collection, AnalyzeCollectionBAL turns the document into rows and chart counts.
    /// </summary>
    public class CollectionTests
    {
        private const string Uninstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string Services = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\";
        private readonly string _key = TestHost.NewKey();
        private readonly string _service = "ralmetec" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public CollectionTests()
        {
            TestHost.Init();
        }

        private static string Step(string name, string action, string category = "recommended", string extra = "")
        {
            return $"<step name='{name}' category='{category}'>{extra}<action>{action}</action></step>";
        }

        private string RegistryAction(string command, string parameters, string key = null)
        {
            return $"<type>Registry</type><command>{command}</command><params><keyName>{key ?? _key}</keyName>{parameters}</params>";
        }

        private static XmlDocument Analyse(string groups)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<sequence name='t'>" + groups + "</sequence>");
            var parser = new CollectorXMLParser(doc, new WMICollectorFactory());
            parser.SetProgressUpdateHandler(ProgressReporterUtil.NullReporter);
            return parser.SetCollectionValues();
        }

        private static string Collected(XmlDocument doc, string step, string element)
        {
            return doc.SelectSingleNode($"//step[@name='{step}']/action/collection/{element}")?.InnerText;
        }

        [Fact]
        public void EveryKindOfStepIsCollectedAndCounted()
        {
            Registry.SetValue(_key, "dword", 1);
            Registry.SetValue(_key, "text", "old");
            Registry.SetValue(_key, "bin", new byte[] { 0x0A, 0xFF });
            Registry.SetValue(_key, "multi", new[] { "a", "b" });
            Registry.SetValue(_key + @"\Present", "x", "1");
            Registry.SetValue(Services + _service, "Start", 4);
            Registry.SetValue(Services + _service, "State", "Running");
            string task = TestHost.NewTask(true);
            string program = "RalmeTec Test " + _service;
            Registry.SetValue(Uninstall + _service, "DisplayName", program);
            Registry.SetValue(Uninstall + _service, "DisplayVersion", "1.2");

            var doc = Analyse("<group name='Registry'>"
                + Step("dword", RegistryAction("ADD", "<valueName>dword</valueName><type>REG_DWORD</type><data>1</data>"))
                + Step("text", RegistryAction("ADD", "<valueName>text</valueName><type>REG_SZ</type><data>new</data>"))
                + Step("bin", RegistryAction("ADD", "<valueName>bin</valueName><type>REG_BINARY</type><data>0AFF</data>"))
                + Step("multi", RegistryAction("ADD", "<valueName>multi</valueName><type>REG_MULTI_SZ</type><data>a b</data>"))
                + Step("missing", RegistryAction("ADD", "<valueName>none</valueName><type>REG_SZ</type><data>x</data>"))
                + Step("delete value", RegistryAction("DELETEVALUE", "<valueName>text</valueName>"))
                + Step("delete absent key", RegistryAction("DELETEKEY", "", _key + @"\Absent"))
                + Step("delete present key", RegistryAction("DELETEKEY", "", _key + @"\Present"))
                + Step("Load HKCU for editing", RegistryAction("LOAD", @"<fileName>C:\Users\Default\NTUSER.DAT</fileName>", @"HKEY_USERS\edit"))
                + "</group><group name='System'>"
                + Step("service", $"<type>Service</type><params><serviceName>{_service}</serviceName><startMode>Disabled</startMode></params>")
                + Step("task", $"<type>SchTasks</type><params><taskName>{task}</taskName><status>Disabled</status></params>")
                + Step("disks", "<type>Custom Check</type><command>Disk Count</command><params><noLess>1</noLess></params>", "optional")
                + Step("space", "<type>Custom Check</type><command>Disk Space</command><params><noLess>0</noLess></params>", "optional")
                + Step("program", $"<type>Custom Check</type><command>Installed Program</command><params><programName>{program}</programName></params>", "optional")
                + "</group>");

            Assert.Equal("1", Collected(doc, "dword", "actualValue"));
            Assert.Equal("old", Collected(doc, "text", "actualValue"));
            Assert.Equal("new", Collected(doc, "text", "expectedValue"));
            Assert.Equal("0AFF", Collected(doc, "bin", "actualValue"));
            Assert.Equal("a b", Collected(doc, "multi", "actualValue"));
            Assert.Equal("N.A", Collected(doc, "missing", "actualValue"));
            Assert.Equal("1", Collected(doc, "missing", "error/errorCode"));
            Assert.Equal("old", Collected(doc, "delete value", "actualValue"));
            Assert.Equal("Registry key not found.", Collected(doc, "delete absent key", "actualValue"));
            Assert.Null(Collected(doc, "delete absent key", "error/errorCode"));
            Assert.Equal("N.A", Collected(doc, "delete present key", "actualValue"));
            Assert.Equal("1", Collected(doc, "delete present key", "error/errorCode"));
            Assert.Equal("N.A", Collected(doc, "Load HKCU for editing", "actualValue"));
            Assert.Equal("Disabled , Running", Collected(doc, "service", "actualValue"));
            Assert.Equal("Enabled", Collected(doc, "task", "actualValue"));
            Assert.Equal("True", Collected(doc, "disks", "pass"));
            Assert.Equal("True", Collected(doc, "space", "pass"));
            Assert.Equal("1.2", Collected(doc, "program", "actualValue"));
            Assert.Equal("True", Collected(doc, "program", "pass"));

            var rows = new AnalyzeCollectionBAL().getAnalyzeCollection(doc);
            Assert.DoesNotContain(rows, row => row.Step == "Load HKCU for editing");
            Assert.Equal(13, rows.Count);
            Assert.Equal(new[] { "dword", "bin", "multi", "service" },
                rows.Where(row => row.Category == "recommended" && !row.IsShouldOptimize).Select(row => row.Step));
            Assert.All(rows.Where(row => row.Entity == "System" && row.Step != "service" && row.Step != "task"), row => Assert.Equal("default", row.Category));
            Assert.Equal(6, CAction.AnalysisGraphData["recommended"].First);
            Assert.Equal(4, CAction.AnalysisGraphData["recommended"].Second);
            Assert.Equal(7, CAction.AnalysisGraphData["Total"].First);
        }

        [Fact]
        public void ReportsShowCollectedValuesAsText()
        {
            Registry.SetValue(_key, "text", "<none>");
            var doc = Analyse("<group name='g'>" + Step("text", RegistryAction("ADD", "<valueName>text</valueName><type>REG_SZ</type><data>x</data>")) + "</group>");

            // The Analyze page's export writes the rows; the command line and the result report
            // write the document.
            var fromRows = new ReportWriter(ReportType.REPORTANALYSIS);
            fromRows.SetAnalysisDetails(new AnalyzeCollectionBAL().getAnalyzeCollection(doc));
            var fromDoc = new ReportWriter(ReportType.REPORTANALYSIS);
            fromDoc.SetAnalysisDetails(doc);
            var result = new ReportWriter(ReportType.OPTIMIZATION_RESULT);
            result.SetOptimizationResultDetails(doc);

            foreach (ReportWriter report in new[] { fromRows, fromDoc, result })
            {
                Assert.Contains("<td>x</td><td>&lt;none&gt;</td>", CliTests.Html(report));
            }
        }

        [Fact]
        public void StepsNotYetCollectedGetRows()
        {
            // The command line's optimize records the selection from the rows before it analyses.
            var doc = new XmlDocument();
            doc.LoadXml("<sequence name='t'><group name='g'>"
                + Step("disks", "<type>Custom Check</type><command>Disk Count</command><params><noLess>1</noLess></params>", "optional")
                + Step("text", RegistryAction("ADD", "<valueName>text</valueName><type>REG_SZ</type><data>x</data>"))
                + "</group></sequence>");

            var rows = new AnalyzeCollectionBAL().getAnalyzeCollection(doc);

            Assert.Equal(new[] { "disks", "text" }, rows.Select(row => row.Step));
            Assert.All(rows, row => Assert.Equal("N.A", row.ActualValue));
        }

        [Fact]
        public void CurrentUserValueFallsBackToTheDefaultUserWhenSynced()
        {
            Registry.SetValue(_key.Replace("HKEY_CURRENT_USER", @"HKEY_USERS\temp"), "v", "default user");
            string step = Step("synced", RegistryAction("ADD", "<valueName>v</valueName><type>REG_SZ</type><data>x</data>"));

            CommonOptionsModel.SyncToDefaultUser = false;
            var unsynced = Analyse("<group name='g'>" + step + "</group>");
            CommonOptionsModel.SyncToDefaultUser = true;
            try
            {
                var synced = Analyse("<group name='g'>" + step + "</group>");
                Assert.Equal("default user", Collected(synced, "synced", "actualValue"));
            }
            finally
            {
                CommonOptionsModel.SyncToDefaultUser = false;
            }
            Assert.Equal("N.A", Collected(unsynced, "synced", "actualValue"));
        }

        [Fact]
        public void MissingServiceOrTaskAndUnmetConditionAreRecorded()
        {
            var doc = Analyse("<group name='g'>"
                + Step("service", "<type>Service</type><params><serviceName>ralmetec-none</serviceName><startMode>Disabled</startMode></params>")
                + Step("task", @"<type>SchTasks</type><params><taskName>RalmeTecTests\none</taskName><status>Disabled</status></params>")
                + Step("condition", RegistryAction("ADD", "<valueName>v</valueName><type>REG_SZ</type><data>x</data>"), "recommended",
                    "<conditions><condition><type>System environment</type><key>RALMETEC_TEST_UNSET</key><operator>Equals</operator><value>1</value></condition></conditions>")
                + "</group>");

            Assert.Equal("N.A", Collected(doc, "service", "actualValue"));
            Assert.Equal("Disabled", Collected(doc, "task", "actualValue"));
            Assert.Equal("condition not met", Collected(doc, "condition", "meetCondition"));

            var rows = new AnalyzeCollectionBAL().getAnalyzeCollection(doc);
            Assert.False(rows.Single(row => row.Step == "condition").IsShouldOptimize);
            Assert.False(rows.Single(row => row.Step == "condition").ValueChildIsChecked);
        }
    }
}
