using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;
using OSOT.Common;
using RalmeTec.BAL;
using RalmeTec.ConditionVerify;
using RalmeTec.DataAccess;
using RalmeTec.LocalTemplate;
using RalmeTec.Model.Common;
using RalmeTec.OptimizerMechanism;
using RalmeTec.Report;
using RalmeTec.ViewModel.TemplateManagementViewModel;
using Xunit;
using TreeGroup = RalmeTec.View.Configuration.Group;
using TreeStep = RalmeTec.View.Configuration.Step;

namespace RalmeTec.Tests
{
    /// <summary>
    /// What the Template Management page runs outside WPF: the step editor's StepXMLBAL calls,
    /// the template lists, copies and imports, TemplateDataProvider, the template report and the
    /// step search. The page itself names WPF types, so these take the values the page passes.
    /// </summary>
    public class TemplateManagementTests
    {
        public TemplateManagementTests()
        {
            TestHost.Init();
        }

        /// <summary>The step element SetStep starts a new step with.</summary>
        private static XmlDocument NewStep()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<step name='s' description='' osReleaseId='' category='recommended' defaultSelected='true'/>");
            return doc;
        }

        /// <summary>The entries validateTypeDetails gives FillStepParams, in its order.</summary>
        private static Dictionary<string, string> Entries(params string[] pairs)
        {
            var entries = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                entries.Add(pairs[i], pairs[i + 1]);
            }
            return entries;
        }

        private static XmlDocument InTemplate(XmlDocument step)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<sequence name='t'><group name='g'>" + step.OuterXml + "</group></sequence>");
            return doc;
        }

        [Fact]
        public void RegistryStepBuiltByTheEditorRunsInTheEngine()
        {
            string key = TestHost.NewKey();
            var step = new StepXMLBAL().FillStepParams(NewStep(), Entries(
                "messageOnly", "False", "Registrytype", "Registry", "command", "ADD", "skipForHku", "False", "params", null,
                "keyName", key, "valueName", "v", "type", "REG_SZ", "data", "on"), "Action", "Registry");

            XmlNode action = step.SelectSingleNode("/step/action");
            Assert.Equal("False", action.Attributes["messageOnly"].Value);
            Assert.Equal("False", action.Attributes["skipForHku"].Value);
            Assert.Equal("Registry ADD", action["type"].InnerText + " " + action["command"].InnerText);
            Assert.Equal("v", action.SelectSingleNode("params/valueName").InnerText);

            Assert.Equal("SUCCESS", StepLoop.RunStep(new OptimizerXmlParser(InTemplate(step)), 0, false)["result"]);
            Assert.Equal("on", Registry.GetValue(key, "v", null));
        }

        [Fact]
        public void CustomActionsStayApartFromTheMainAction()
        {
            var bal = new StepXMLBAL();
            var step = bal.FillStepParams(NewStep(), Entries("type", "ShellExecute", "command", "echo one"), "Custom Optimization", "ShellExecute");
            step = bal.FillStepParams(step, Entries("messageOnly", "False", "type", "Service", "params", null, "serviceName", "svc", "startMode", "DISABLED"), "Action", "Service");
            step = bal.FillStepParams(step, Entries("messageOnly", "True", "type", "Service", "params", null, "serviceName", "other"), "Action", "Service");

            Assert.Equal("echo one", step.SelectSingleNode("//customOptimization/command").InnerText);
            Assert.Equal("other", step.SelectSingleNode("/step/action/params/serviceName").InnerText);
            Assert.Equal(1, step.SelectNodes("/step/action/type").Count);
            Assert.Equal("True", step.SelectSingleNode("/step/action/@messageOnly").Value);

            step = bal.RemoveStep(step, "Action");
            Assert.Equal("customOptimization", string.Join(" ", step.SelectSingleNode("/step/action").ChildNodes.Cast<XmlNode>().Select(n => n.Name)));
            step = bal.RemoveStep(step, "Custom Optimization");
            Assert.Null(step.SelectSingleNode("//action"));
        }

        [Fact]
        public void ConditionBuiltByTheEditorIsTheOneTheEngineChecks()
        {
            var bal = new StepXMLBAL();
            var step = bal.FillStepParams(NewStep(), Entries("type", "ShellExecute", "command", "true"), "Action", "ShellExecute");
            Environment.SetEnvironmentVariable("RALMETEC_TEST_EDITOR", "on");
            var checker = new ConditionHelper(new ConditionVerifyFactory());

            step = bal.FillStepCondition(step, Entries("type", "System environment", "key", "RALMETEC_TEST_EDITOR", "operator", "Equals", "value", "off"));
            Assert.False(checker.MeetCondition(step.SelectSingleNode("//action")));
            step = bal.FillStepCondition(step, Entries("type", "System environment", "key", "RALMETEC_TEST_EDITOR", "operator", "Equals", "value", "on"));
            Assert.True(checker.MeetCondition(step.SelectSingleNode("//action")));
            Assert.Equal(1, step.SelectNodes("//condition").Count);

            step = bal.FillStepCondition(step, Entries("type", "WMI query", "operator", "Result is Empty"));
            Assert.Equal("type operator", string.Join(" ", step.SelectSingleNode("//condition").ChildNodes.Cast<XmlNode>().Select(n => n.Name)));
            step = bal.FillStepCondition(step, Entries("type", "Unknown"));
            Assert.NotNull(step.SelectSingleNode("//conditions"));
            step = bal.FillStepCondition(step, Entries("type", "Never"));
            Assert.Null(step.SelectSingleNode("//conditions"));
        }

        [Fact]
        public void BuiltInTemplatesAreListedUnlessAFileReplacesThem()
        {
            string file = Path.Combine(LocalTemplateManager.GetRenvivanTemplatePath(), Guid.NewGuid().ToString("N") + ".xml");
            List<TemplateFile> before = TemplateCollectionManager.GetRenvivanTemplate(out TemplateDirectory builtIn);
            Assert.Equal(TemplateType.Renvivan, builtIn.Type);
            Assert.Equal("Windows 8 (built-in)", before.Single(t => t.Name == "Windows 8").Path);
            try
            {
                File.WriteAllText(file, "<sequence name='Windows 8' uid='88' version='2'><group name='g'/></sequence>");
                TemplateFile replaced = TemplateCollectionManager.GetRenvivanTemplate(out _).Single(t => t.Name == "Windows 8");
                Assert.Equal("88", replaced.TemplateInfo.Id);
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Equal("Windows 8 (built-in)", TemplateCollectionManager.GetRenvivanTemplate(out _).Single(t => t.Name == "Windows 8").Path);

            // The page lists each folder through its view model and finds the previous choice in a
            // fresh listing by equality.
            var listed = new TemplateDirectoryViewModel { TemplateDirectory = builtIn };
            Assert.Equal(before.Count, listed.TemplateFiles.Count);
            TemplateCollectionManager.GetRenvivanTemplate(out TemplateDirectory again);
            Assert.Contains(listed.TemplateFiles.Single(f => f.Name == "Windows 8"), new TemplateDirectoryViewModel { TemplateDirectory = again }.TemplateFiles);
        }

        [Fact]
        public void CopyEditGoesIntoMyTemplatesUnderANewIdentity()
        {
            List<string> names = TemplateCollectionManager.GetAllTemplateFiles().Select(t => t.Name).ToList();
            TemplateFile windows8 = TemplateCollectionManager.GetRenvivanTemplate(out _).Single(t => t.Name == "Windows 8");
            string name = LocalTemplateManager.GenerateCopyedTemplateName(windows8, names);
            Assert.Equal("My_Windows 8", name);

            string path = LocalTemplateManager.Copy2MyTemplate(windows8.Path, name);
            try
            {
                XmlNode copy = TemplateCollectionManager.LoadTemplate(path).SelectSingleNode("sequence");
                Assert.Equal(Path.GetFileNameWithoutExtension(path), copy.Attributes["uid"].Value);
                Assert.NotEqual(windows8.TemplateInfo.Id, copy.Attributes["uid"].Value);
                Assert.Equal(new[] { name, "", "", "1.0", "" }, new[] { "name", "author", "authorEmail", "version", "website" }.Select(a => copy.Attributes[a].Value));

                TemplateFile listed = TemplateCollectionManager.GetMyTemplatesTemplate(out TemplateDirectory myTemplates)
                    .Single(t => t.TemplateInfo.Id == copy.Attributes["uid"].Value);
                Assert.Equal(TemplateType.MyTemplates, myTemplates.Type);
                Assert.Equal(name, listed.Name);

                names.Add(name);
                Assert.Equal("My_Windows 8 (1)", LocalTemplateManager.GenerateCopyedTemplateName(windows8, names));
                names.Add("My_Windows 8 (1)");
                Assert.Equal("My_Windows 8 (2)", LocalTemplateManager.GenerateCopyedTemplateName(windows8, names));
                Assert.Equal("My_Windows 8 (1)", LocalTemplateManager.GenerateCopyedTemplateName(listed, new List<string> { name }));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ImportedTemplateIsReadWithItsSystemsAndChangeLog()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<sequence name='Imported' uid='123456' version='1.1' author='me' runOnOs='10,-7601'>"
                        + "<changeLog><log version='1.1'>second</log><log version='1.0'>first</log></changeLog>"
                        + "<group name='g'><step name='s'/></group></sequence>");

            LocalTemplateInfo info = LocalTemplateManager.GetTemplateInfoFromXML(doc);

            Assert.Equal("Imported 123456 1.1 me", $"{info.Name} {info.Id} {info.Version} {info.Author}");
            Assert.Equal("Windows 10", info.SupportedOSList.Single().OsName);
            Assert.Equal("second", info.CurrentVersionChangeLog.Log);
            Assert.Equal(2, info.ChangeLogs.Count);
            // The template tab shows every system, ticking those the template supports.
            Assert.Equal(Model.Os.DicOS.Count, LocalTemplateManager.GetOSSelection(doc).AllOsCollection.Count);
            // A fresh uid for an import, and the author key a first publish saves in <uid>.key.
            Assert.Matches("^[0-9]{6}$", LocalTemplateManager.GenerateUID());
            Assert.Matches("^[0-9]{18}$", LocalTemplateManager.GenerateKey());
        }

        private static TemplateDataProvider Provider(string groups)
        {
            var provider = new TemplateDataProvider();
            provider.TemplateDoc.LoadXml("<sequence name='t'>" + groups + "</sequence>");
            provider.NodeCount = 1;
            // LoadXmlWithId names a WPF message box, so the numbering it runs is called directly.
            typeof(TemplateDataProvider).GetMethod("AssignIdToXml", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(provider, new object[] { provider.TemplateDoc.SelectNodes("/sequence/group") });
            return provider;
        }

        [Fact]
        public void TemplateDataProviderReadsAndUpdatesSteps()
        {
            var provider = Provider("<group name='a' description='A'>"
                + "<step name='reg'><action><type>Registry</type><command>ADD</command><params><keyName>K</keyName><valueName>V</valueName><type>REG_DWORD</type><data>1</data></params></action></step>"
                + "<group name='inner' description=''/><!-- services -->"
                + "<step name='svc'><action><type>Service</type><params><serviceName>S</serviceName><startMode>DISABLED</startMode></params></action></step>"
                + "<step name='task'><action><type>SchTasks</type><params><taskName>T</taskName><status>DISABLED</status></params></action></step>"
                + "<step name='odd'><action><type>Other</type></action></step>"
                + "<step name='del'><action><type>Registry</type><command>DELETEVALUE</command><params><keyName>K</keyName><valueName>V</valueName></params></action></step>"
                + "<step name='etask'><action><type>SchTasks</type><params><taskName>E</taskName><status>DISABLED</status><elevated>true</elevated></params></action></step>"
                + "<step name='cmd'><action><type>ShellExecute</type><command>echo</command></action></step>"
                + "</group><group name='b' description='B'/>");

            Assert.Equal("1:a 10:b", string.Join(" ", provider.GetFirstLevelGroup().Select(g => g.Id + ":" + g.Name)));
            BaseTemplateEntity[] children = provider.GetChildNodes("1");
            Assert.Equal("2:reg 3:inner 4:svc 5:task 7:del 8:etask 9:cmd", string.Join(" ", children.Select(c => c.Id + ":" + c.Name)));
            var registry = (RegistryAction)((Step)children[0]).ActionParam;
            Assert.Equal("ADD K V REG_DWORD 1", $"{registry.Command} {registry.KeyName} {registry.ValueName} {registry.Type} {registry.Data}");
            var service = (ServiceAction)((Step)children[2]).ActionParam;
            Assert.Equal("S DISABLED", service.ServiceName + " " + service.StartMode);
            Assert.Equal("false", ((ScheduleAction)((Step)children[3]).ActionParam).Elevated);

            var edited = new Step("2", "reg2", "d", "optional", "10", "", "", "", "", new ServiceAction("Service", "S2", "MANUAL"));
            provider.UpdateStep(edited);

            var read = (Step)provider.GetChildNodes("1")[0];
            Assert.Equal("reg2 d optional 10", $"{read.Name} {read.Description} {read.Category} {read.RunonOS}");
            Assert.Equal("S2 MANUAL", ((ServiceAction)read.ActionParam).ServiceName + " " + ((ServiceAction)read.ActionParam).StartMode);
            Assert.Equal(1, provider.TemplateDoc.SelectNodes("//step[@Id=2]/action").Count);

            // Steps edited as read keep their params, and a step without an action its own.
            foreach (Step step in children.Skip(4))
            {
                step.Description = "edited";
                provider.UpdateStep(step);
            }
            BaseTemplateEntity[] again = provider.GetChildNodes("1");
            var deleted = (RegistryAction)((Step)again[4]).ActionParam;
            Assert.Equal("DELETEVALUE K V", $"{deleted.Command} {deleted.KeyName} {deleted.ValueName}");
            Assert.Equal("true", ((ScheduleAction)((Step)again[5]).ActionParam).Elevated);
            Assert.Equal("edited echo", $"{again[6].Description} {provider.TemplateDoc.SelectSingleNode("//step[@Id=9]/action/command").InnerText}");
        }

        [Fact]
        public void TemplateReportHasARowPerStepUnderItsGroup()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<sequence name='t'><group name='Empty'/><group name='Services'>"
                        + "<step name='Load HKCU for editing'/>"
                        + "<step name='Stop it' description='stops' category='recommended'><action><type>Service</type><params><serviceName>S</serviceName><startMode>DISABLED</startMode></params></action></step>"
                        + "<step name='Maybe' category='optional' defaultSelected='false'/>"
                        + "<step name='Quiet' category='mandatory'><action><type>ShellExecute</type><command>cmd.exe /c echo don't &gt; nul</command></action></step></group></sequence>");
            var report = new ReportWriter(ReportType.REPORTTEMPLATE);
            report.Set("template", "t");
            report.Set("author", "me");
            report.Set("version", "1.0");
            report.Set("description", "For VDI & <RDSH> hosts");
            report.SetTemplateDetails(doc);
            string html = CliTests.Html(report);

            Assert.DoesNotContain("Empty</td>", html);
            Assert.Contains("<div class='expand'></div>Services</td>", html);
            Assert.DoesNotContain("Load HKCU", html);
            // The filtered step still counts for the zebra striping.
            Assert.Contains("<tr class='sev2'><td><div title='Recommended'", html);
            Assert.Contains("<tr class='sev1 even'><td><div title='Optional'", html);
            Assert.Contains("<td>Stop it</td><td>stops</td><td>DISABLED</td><td>Yes</td>", html);
            Assert.Contains("<td>Maybe</td><td></td><td></td><td></td>", html);
            Assert.Contains("Operation: Service", html);
            // Template text is shown as text, in cells and in the details tooltip.
            Assert.Contains("<td>For VDI &amp; &lt;RDSH&gt; hosts</td>", html);
            Assert.Contains("title='Operation: ShellExecute\nCommand: cmd.exe /c echo don&#39;t &gt; nul\n'", html);
        }

        [Fact]
        public void SearchKeepsGroupsHoldingAMatchingStepAtAnyDepth()
        {
            var inner = new TreeGroup { Name = "inner" };
            inner.SubNodes.Add(new TreeStep { Name = "Disable Cortana" });
            var outer = new TreeGroup { Name = "outer" };
            outer.SubNodes.Add(inner);
            var other = new TreeGroup { Name = "cortana group" };
            other.SubNodes.Add(new TreeStep { Name = "Something else" });

            var filter = new SearchStepByNameFilter("cortana");
            Assert.True(filter.FilterStep(outer));
            Assert.False(filter.FilterStep(other));
            Assert.True(new SearchStepByNameFilter("").FilterStep(other));
        }
    }
}
